/*
 * A table-driven charset that takes its conversion and naming from TPlTableCharset. Nothing in
 * this class registers it with __Global. MetaClass.@new(int Shift) provides the same factory form
 * that TPlMixedCharset calls for its parts.
 */
using System;

using SBChSConvBase;

namespace csKS_X_1001
{
  public partial class TPlKS_X_1001 : TPlTableCharset
  {
    public override TPlCharset.MetaClass GetMetaClass()
    {
      return TPlKS_X_1001.MetaClass.instance;
    }

    public TPlKS_X_1001() : base()
    {
    }

    public TPlKS_X_1001(int Shift) : base(Shift)
    {
    }

    public TPlKS_X_1001(bool NoInit) : base(NoInit)
    {
    }
  }

  partial class TPlKS_X_1001
  {
    public partial class MetaClass : TPlTableCharset.MetaClass
    {
      protected internal MetaClass()
      {
      }

      /// <summary>
      /// Hides the base Instance so the factory comes back already typed.
      /// </summary>
      public static new TPlKS_X_1001.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      internal static readonly TPlKS_X_1001.MetaClass instance = new TPlKS_X_1001.MetaClass();

      public override Type ActualType
      {
        get
        {
          return typeof(TPlKS_X_1001);
        }
      }

      public override object @new(bool NoInit)
      {
        return new TPlKS_X_1001(NoInit);
      }

      /// <summary>
      /// Shift goes straight to the TPlTableCharset constructor.
      /// </summary>
      public override object @new(int Shift)
      {
        return new TPlKS_X_1001(Shift);
      }

      public override object @new()
      {
        return new TPlKS_X_1001();
      }
    }
  }
}
