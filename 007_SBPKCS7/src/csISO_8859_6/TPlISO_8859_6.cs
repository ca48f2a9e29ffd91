/*
 * Defines an Arabic single-byte charset that takes all conversion logic from TPlASCII and adds
 * only its names and category. The static constructor registers the MetaClass singleton with
 * __Global the first time the type is used. MetaClass then lets the registry create instances
 * without naming the class.
 */
using System;

using SBChSConvBase;

namespace csISO_8859_6
{
  public partial class TPlISO_8859_6 : TPlASCII
  {
    static TPlISO_8859_6()
    {
      __Global.RegisterCharset(TPlISO_8859_6.MetaClass.Instance);
    }

    protected internal override string GetAliases()
    {
      // A comma-separated alias list with no spaces between the entries.
      return "iso-8859-6,arabic,csISOLatinArabic,ECMA-114,ISO_8859-6,ISO_8859-6:1987,iso-ir-127,28596";
    }

    public override string GetCategory()
    {
      return "Arabic";
    }

    public override string GetDescription()
    {
      return "Arabic (ISO-8859-6)";
    }

    public override TPlCharset.MetaClass GetMetaClass()
    {
      return TPlISO_8859_6.MetaClass.instance;
    }

    public TPlISO_8859_6() : base()
    {
    }

    public TPlISO_8859_6(int Shift) : base(Shift)
    {
    }

    public TPlISO_8859_6(bool NoInit) : base(NoInit)
    {
    }
  }

  partial class TPlISO_8859_6
  {
    public partial class MetaClass : TPlASCII.MetaClass
    {
      protected internal MetaClass()
      {
      }

      /// <summary>
      /// Hides the base Instance, so callers get the typed singleton without a cast.
      /// </summary>
      public static new TPlISO_8859_6.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      /// <summary>
      /// Built once by the static initializer, so every call to Instance returns this same object.
      /// </summary>
      internal static readonly TPlISO_8859_6.MetaClass instance = new TPlISO_8859_6.MetaClass();

      public override Type ActualType
      {
        get
        {
          return typeof(TPlISO_8859_6);
        }
      }

      public override object @new(bool NoInit)
      {
        return new TPlISO_8859_6(NoInit);
      }

      /// <summary>
      /// Passes Shift unchanged to the TPlASCII constructor.
      /// </summary>
      public override object @new(int Shift)
      {
        return new TPlISO_8859_6(Shift);
      }

      public override object @new()
      {
        return new TPlISO_8859_6();
      }
    }
  }
}
