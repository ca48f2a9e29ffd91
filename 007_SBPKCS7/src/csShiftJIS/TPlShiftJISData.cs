/*
 * A table-driven charset whose conversion and names all come from TPlTableCharset. It has no
 * static constructor, so this class never registers itself with __Global. Instances are created
 * directly or through MetaClass, whose @new(int Shift) fits TPlMixedCharset's part-construction
 * call.
 */
using System;

using SBChSConvBase;

namespace csShiftJIS
{
  public partial class TPlShiftJISData : TPlTableCharset
  {
    public override TPlCharset.MetaClass GetMetaClass()
    {
      return TPlShiftJISData.MetaClass.instance;
    }

    public TPlShiftJISData() : base()
    {
    }

    public TPlShiftJISData(int Shift) : base(Shift)
    {
    }

    public TPlShiftJISData(bool NoInit) : base(NoInit)
    {
    }
  }

  partial class TPlShiftJISData
  {
    public partial class MetaClass : TPlTableCharset.MetaClass
    {
      protected internal MetaClass()
      {
      }

      /// <summary>
      /// Hides the base Instance so callers get the typed singleton.
      /// </summary>
      public static new TPlShiftJISData.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      internal static readonly TPlShiftJISData.MetaClass instance = new TPlShiftJISData.MetaClass();

      public override Type ActualType
      {
        get
        {
          return typeof(TPlShiftJISData);
        }
      }

      public override object @new(bool NoInit)
      {
        return new TPlShiftJISData(NoInit);
      }

      /// <summary>
      /// Shift is passed through unchanged to TPlTableCharset.
      /// </summary>
      public override object @new(int Shift)
      {
        return new TPlShiftJISData(Shift);
      }

      public override object @new()
      {
        return new TPlShiftJISData();
      }
    }
  }
}
