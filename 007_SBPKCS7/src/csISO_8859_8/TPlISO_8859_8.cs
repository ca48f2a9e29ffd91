/*
 * Defines a Hebrew visual-order charset that inherits its conversion from TPlASCII and supplies
 * its names, category and description. Its static constructor registers the MetaClass singleton
 * with __Global on first use. TPlISO_8859_8i derives from this class and its MetaClass, so changes
 * here also reach that charset.
 */
using System;

using SBChSConvBase;

namespace csISO_8859_8
{
  public partial class TPlISO_8859_8 : TPlASCII
  {
    /// <summary>
    /// This also runs when a TPlISO_8859_8i is first created, because that class's constructors
    /// chain to the ones here.
    /// </summary>
    static TPlISO_8859_8()
    {
      __Global.RegisterCharset(TPlISO_8859_8.MetaClass.Instance);
    }

    protected internal override string GetAliases()
    {
      // A comma-separated alias list with no spaces.
      return "iso-8859-8,csISOLatinHebrew,hebrew,ISO_8859-8,ISO_8859-8:1988,iso-ir-138,visual,28598";
    }

    public override string GetCategory()
    {
      return "Hebrew";
    }

    public override string GetDescription()
    {
      return "Hebrew-Visual (ISO-8859-8)";
    }

    public override TPlCharset.MetaClass GetMetaClass()
    {
      return TPlISO_8859_8.MetaClass.instance;
    }

    public TPlISO_8859_8() : base()
    {
    }

    public TPlISO_8859_8(int Shift) : base(Shift)
    {
    }

    public TPlISO_8859_8(bool NoInit) : base(NoInit)
    {
    }
  }

  partial class TPlISO_8859_8
  {
    public partial class MetaClass : TPlASCII.MetaClass
    {
      protected internal MetaClass()
      {
      }

      public static new TPlISO_8859_8.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      /// <summary>
      /// A single shared factory object, created when MetaClass is initialised.
      /// </summary>
      internal static readonly TPlISO_8859_8.MetaClass instance = new TPlISO_8859_8.MetaClass();

      public override Type ActualType
      {
        get
        {
          return typeof(TPlISO_8859_8);
        }
      }

      public override object @new(bool NoInit)
      {
        return new TPlISO_8859_8(NoInit);
      }

      public override object @new(int Shift)
      {
        return new TPlISO_8859_8(Shift);
      }

      public override object @new()
      {
        return new TPlISO_8859_8();
      }
    }
  }
}
