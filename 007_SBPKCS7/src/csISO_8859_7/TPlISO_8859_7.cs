/*
 * Defines a Greek single-byte charset whose conversion is inherited unchanged from TPlASCII. The
 * class adds only aliases, a category and a description. Its static constructor registers the
 * MetaClass singleton with __Global before the first instance is created or any static member is
 * used, and MetaClass serves as the factory for the registry.
 */
using System;

using SBChSConvBase;

namespace csISO_8859_7
{
  public partial class TPlISO_8859_7 : TPlASCII
  {
    static TPlISO_8859_7()
    {
      __Global.RegisterCharset(TPlISO_8859_7.MetaClass.Instance);
    }

    protected internal override string GetAliases()
    {
      // Aliases are separated by commas only, with no spaces.
      return "iso-8859-7,csISOLatinGreek,ECMA-118,ELOT_928,greek,greek8,ISO_8859-7,ISO_8859-7:1987,iso-ir-126,28597";
    }

    public override string GetCategory()
    {
      return "South European";
    }

    public override string GetDescription()
    {
      return "Greek (ISO-8859-7)";
    }

    public override TPlCharset.MetaClass GetMetaClass()
    {
      return TPlISO_8859_7.MetaClass.instance;
    }

    public TPlISO_8859_7() : base()
    {
    }

    public TPlISO_8859_7(int Shift) : base(Shift)
    {
    }

    public TPlISO_8859_7(bool NoInit) : base(NoInit)
    {
    }
  }

  partial class TPlISO_8859_7
  {
    public partial class MetaClass : TPlASCII.MetaClass
    {
      protected internal MetaClass()
      {
      }

      /// <summary>
      /// Hides the inherited Instance so the result is typed as this MetaClass.
      /// </summary>
      public static new TPlISO_8859_7.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      internal static readonly TPlISO_8859_7.MetaClass instance = new TPlISO_8859_7.MetaClass();

      public override Type ActualType
      {
        get
        {
          return typeof(TPlISO_8859_7);
        }
      }

      public override object @new(bool NoInit)
      {
        return new TPlISO_8859_7(NoInit);
      }

      /// <summary>
      /// Shift goes to the TPlASCII constructor unchanged.
      /// </summary>
      public override object @new(int Shift)
      {
        return new TPlISO_8859_7(Shift);
      }

      public override object @new()
      {
        return new TPlISO_8859_7();
      }
    }
  }
}
