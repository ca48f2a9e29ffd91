/*
 * Defines a Turkish single-byte charset that keeps TPlASCII's conversion and overrides only its
 * names, category and description. The static constructor registers the MetaClass singleton with
 * __Global the first time the type is touched. MetaClass provides the three @new overloads that
 * match the three constructors below.
 */
using System;

using SBChSConvBase;

namespace csISO_8859_9
{
  public partial class TPlISO_8859_9 : TPlASCII
  {
    static TPlISO_8859_9()
    {
      __Global.RegisterCharset(TPlISO_8859_9.MetaClass.Instance);
    }

    protected internal override string GetAliases()
    {
      // Separate the aliases with commas and no spaces.
      return "iso-8859-9,ISO_8859-9,ISO_8859-9:1989,iso-ir-148,28599";
    }

    public override string GetCategory()
    {
      return "South European";
    }

    public override string GetDescription()
    {
      return "Turkish (ISO-8859-9)";
    }

    public override TPlCharset.MetaClass GetMetaClass()
    {
      return TPlISO_8859_9.MetaClass.instance;
    }

    public TPlISO_8859_9() : base()
    {
    }

    public TPlISO_8859_9(int Shift) : base(Shift)
    {
    }

    public TPlISO_8859_9(bool NoInit) : base(NoInit)
    {
    }
  }

  partial class TPlISO_8859_9
  {
    public partial class MetaClass : TPlASCII.MetaClass
    {
      protected internal MetaClass()
      {
      }

      /// <summary>
      /// Hides the base Instance to return the typed singleton.
      /// </summary>
      public static new TPlISO_8859_9.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      internal static readonly TPlISO_8859_9.MetaClass instance = new TPlISO_8859_9.MetaClass();

      public override Type ActualType
      {
        get
        {
          return typeof(TPlISO_8859_9);
        }
      }

      public override object @new(bool NoInit)
      {
        return new TPlISO_8859_9(NoInit);
      }

      /// <summary>
      /// Passes Shift through to the TPlASCII constructor.
      /// </summary>
      public override object @new(int Shift)
      {
        return new TPlISO_8859_9(Shift);
      }

      public override object @new()
      {
        return new TPlISO_8859_9();
      }
    }
  }
}
