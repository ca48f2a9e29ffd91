/*
 * A table-driven charset that takes its conversion and names from TPlTableCharset and has no
 * static registration of its own. Instances come from the constructors or from MetaClass, whose
 * @new(int Shift) fits the part-building call in TPlMixedCharset.
 */
using System;

using SBChSConvBase;

namespace csJIS_0212
{
  public partial class TPlJIS_0212 : TPlTableCharset
  {
    public override TPlCharset.MetaClass GetMetaClass()
    {
      return TPlJIS_0212.MetaClass.instance;
    }

    public TPlJIS_0212() : base()
    {
    }

    public TPlJIS_0212(int Shift) : base(Shift)
    {
    }

    public TPlJIS_0212(bool NoInit) : base(NoInit)
    {
    }
  }

  partial class TPlJIS_0212
  {
    public partial class MetaClass : TPlTableCharset.MetaClass
    {
      protected internal MetaClass()
      {
      }

      /// <summary>
      /// Hides the inherited Instance so no cast is needed.
      /// </summary>
      public static new TPlJIS_0212.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      internal static readonly TPlJIS_0212.MetaClass instance = new TPlJIS_0212.MetaClass();

      public override Type ActualType
      {
        get
        {
          return typeof(TPlJIS_0212);
        }
      }

      public override object @new(bool NoInit)
      {
        return new TPlJIS_0212(NoInit);
      }

      /// <summary>
      /// Shift goes unchanged to TPlTableCharset.
      /// </summary>
      public override object @new(int Shift)
      {
        return new TPlJIS_0212(Shift);
      }

      public override object @new()
      {
        return new TPlJIS_0212();
      }
    }
  }
}
