/*
 * Defines the Ukrainian Cyrillic charset, a TPlASCII subclass that adds only its aliases, category
 * and description. On first use of the type, its static constructor registers the MetaClass
 * singleton with __Global. The registry then uses the MetaClass factory overloads to build
 * instances.
 */
using System;

using SBChSConvBase;

namespace csKOI8U
{
  public partial class TPlKOI8U : TPlASCII
  {
    static TPlKOI8U()
    {
      __Global.RegisterCharset(TPlKOI8U.MetaClass.Instance);
    }

    protected internal override string GetAliases()
    {
      // The aliases are separated by commas with no spaces.
      return "koi8-u,csKOI8U,koi8u,koi8-ru,csKOI8RU,koi8ru,21866";
    }

    public override string GetCategory()
    {
      return "Cyrillic";
    }

    public override string GetDescription()
    {
      return "Cyrillic/Ukrainian (KOI8-U)";
    }

    public override TPlCharset.MetaClass GetMetaClass()
    {
      return TPlKOI8U.MetaClass.instance;
    }

    public TPlKOI8U() : base()
    {
    }

    public TPlKOI8U(int Shift) : base(Shift)
    {
    }

    public TPlKOI8U(bool NoInit) : base(NoInit)
    {
    }
  }

  partial class TPlKOI8U
  {
    public partial class MetaClass : TPlASCII.MetaClass
    {
      protected internal MetaClass()
      {
      }

      /// <summary>
      /// Hides the inherited Instance to return the typed singleton.
      /// </summary>
      public static new TPlKOI8U.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      internal static readonly TPlKOI8U.MetaClass instance = new TPlKOI8U.MetaClass();

      public override Type ActualType
      {
        get
        {
          return typeof(TPlKOI8U);
        }
      }

      public override object @new(bool NoInit)
      {
        return new TPlKOI8U(NoInit);
      }

      /// <summary>
      /// Shift is forwarded unchanged to the TPlASCII constructor.
      /// </summary>
      public override object @new(int Shift)
      {
        return new TPlKOI8U(Shift);
      }

      public override object @new()
      {
        return new TPlKOI8U();
      }
    }
  }
}
