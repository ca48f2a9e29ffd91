/*
 * A table-driven charset that inherits all its behaviour from TPlTableCharset and has no
 * self-registration. MetaClass creates instances, and its @new(int Shift) matches the call
 * TPlMixedCharset uses for its parts.
 */
using System;

using SBChSConvBase;

namespace csUHC
{
  public partial class TPlUHC : TPlTableCharset
  {
    public override TPlCharset.MetaClass GetMetaClass()
    {
      return TPlUHC.MetaClass.instance;
    }

    public TPlUHC() : base()
    {
    }

    public TPlUHC(int Shift) : base(Shift)
    {
    }

    public TPlUHC(bool NoInit) : base(NoInit)
    {
    }
  }

  partial class TPlUHC
  {
    public partial class MetaClass : TPlTableCharset.MetaClass
    {
      protected internal MetaClass()
      {
      }

      /// <summary>
      /// Hides the base Instance so the result is typed to this factory.
      /// </summary>
      public static new TPlUHC.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      internal static readonly TPlUHC.MetaClass instance = new TPlUHC.MetaClass();

      public override Type ActualType
      {
        get
        {
          return typeof(TPlUHC);
        }
      }

      public override object @new(bool NoInit)
      {
        return new TPlUHC(NoInit);
      }

      /// <summary>
      /// Shift goes to TPlTableCharset unchanged.
      /// </summary>
      public override object @new(int Shift)
      {
        return new TPlUHC(Shift);
      }

      public override object @new()
      {
        return new TPlUHC();
      }
    }
  }
}
