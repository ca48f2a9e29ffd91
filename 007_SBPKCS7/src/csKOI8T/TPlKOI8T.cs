/*
 * Defines the Tajik Cyrillic charset, which inherits its conversion from TPlASCII and overrides
 * only its names, category and description. The static constructor puts the MetaClass singleton
 * into the __Global registry on first use of the type, and MetaClass creates instances for that
 * registry.
 */
using System;

using SBChSConvBase;

namespace csKOI8T
{
  public partial class TPlKOI8T : TPlASCII
  {
    static TPlKOI8T()
    {
      __Global.RegisterCharset(TPlKOI8T.MetaClass.Instance);
    }

    protected internal override string GetAliases()
    {
      // This alias list has a single entry, so it contains no commas.
      return "koi8-t";
    }

    public override string GetCategory()
    {
      return "Cyrillic";
    }

    public override string GetDescription()
    {
      return "Cyrillic/Tajik (KOI8-T)";
    }

    public override TPlCharset.MetaClass GetMetaClass()
    {
      return TPlKOI8T.MetaClass.instance;
    }

    public TPlKOI8T() : base()
    {
    }

    public TPlKOI8T(int Shift) : base(Shift)
    {
    }

    public TPlKOI8T(bool NoInit) : base(NoInit)
    {
    }
  }

  partial class TPlKOI8T
  {
    public partial class MetaClass : TPlASCII.MetaClass
    {
      protected internal MetaClass()
      {
      }

      public static new TPlKOI8T.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      /// <summary>
      /// Created once and shared by Instance and GetMetaClass.
      /// </summary>
      internal static readonly TPlKOI8T.MetaClass instance = new TPlKOI8T.MetaClass();

      public override Type ActualType
      {
        get
        {
          return typeof(TPlKOI8T);
        }
      }

      public override object @new(bool NoInit)
      {
        return new TPlKOI8T(NoInit);
      }

      /// <summary>
      /// Passes Shift through to TPlASCII.
      /// </summary>
      public override object @new(int Shift)
      {
        return new TPlKOI8T(Shift);
      }

      public override object @new()
      {
        return new TPlKOI8T();
      }
    }
  }
}
