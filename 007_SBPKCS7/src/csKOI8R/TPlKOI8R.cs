/*
 * Defines a Cyrillic single-byte charset whose conversion comes entirely from TPlASCII. The class
 * supplies only its aliases, category and description. Its static constructor registers the
 * MetaClass singleton with __Global as soon as the type is first used, and the registry creates
 * instances through MetaClass.
 */
using System;

using SBChSConvBase;

namespace csKOI8R
{
  public partial class TPlKOI8R : TPlASCII
  {
    static TPlKOI8R()
    {
      __Global.RegisterCharset(TPlKOI8R.MetaClass.Instance);
    }

    protected internal override string GetAliases()
    {
      // A comma-separated alias list with no spaces.
      return "koi8-r,csKOI8R,koi,koi8,koi8r,20866";
    }

    public override string GetCategory()
    {
      return "Cyrillic";
    }

    public override string GetDescription()
    {
      return "Cyrillic (KOI8-R)";
    }

    public override TPlCharset.MetaClass GetMetaClass()
    {
      return TPlKOI8R.MetaClass.instance;
    }

    public TPlKOI8R() : base()
    {
    }

    public TPlKOI8R(int Shift) : base(Shift)
    {
    }

    public TPlKOI8R(bool NoInit) : base(NoInit)
    {
    }
  }

  partial class TPlKOI8R
  {
    public partial class MetaClass : TPlASCII.MetaClass
    {
      protected internal MetaClass()
      {
      }

      /// <summary>
      /// Hides the base Instance so the typed singleton is returned.
      /// </summary>
      public static new TPlKOI8R.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      internal static readonly TPlKOI8R.MetaClass instance = new TPlKOI8R.MetaClass();

      public override Type ActualType
      {
        get
        {
          return typeof(TPlKOI8R);
        }
      }

      public override object @new(bool NoInit)
      {
        return new TPlKOI8R(NoInit);
      }

      /// <summary>
      /// Shift is handed to TPlASCII unchanged.
      /// </summary>
      public override object @new(int Shift)
      {
        return new TPlKOI8R(Shift);
      }

      public override object @new()
      {
        return new TPlKOI8R();
      }
    }
  }
}
