/*
 * Defines the logical-order Hebrew charset as a subclass of TPlISO_8859_8, so the byte mapping is
 * inherited and only the aliases and description differ. The static constructor registers this
 * type's own MetaClass with __Global. That MetaClass derives from the ISO-8859-8 MetaClass but
 * overrides ActualType and every @new, so the registry builds this class and not its parent.
 */
using System;

using SBChSConvBase;

namespace csISO_8859_8i
{
  public partial class TPlISO_8859_8i : csISO_8859_8.TPlISO_8859_8
  {
    static TPlISO_8859_8i()
    {
      // Creating the first instance also runs TPlISO_8859_8's static constructor, so both charsets
      // end up registered.
      __Global.RegisterCharset(TPlISO_8859_8i.MetaClass.Instance);
    }

    protected internal override string GetAliases()
    {
      return "iso-8859-8-i,logical,38598";
    }

    public override string GetCategory()
    {
      return "Hebrew";
    }

    public override string GetDescription()
    {
      return "Hebrew-Logical (ISO-8859-8-i)";
    }

    public override TPlCharset.MetaClass GetMetaClass()
    {
      return TPlISO_8859_8i.MetaClass.instance;
    }

    public TPlISO_8859_8i() : base()
    {
    }

    public TPlISO_8859_8i(int Shift) : base(Shift)
    {
    }

    public TPlISO_8859_8i(bool NoInit) : base(NoInit)
    {
    }
  }

  partial class TPlISO_8859_8i
  {
    public partial class MetaClass : csISO_8859_8.TPlISO_8859_8.MetaClass
    {
      /// <summary>
      /// Extends the parent's MetaClass; the overrides below keep the factory from creating the
      /// parent type.
      /// </summary>
      protected internal MetaClass()
      {
      }

      public static new TPlISO_8859_8i.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      internal static readonly TPlISO_8859_8i.MetaClass instance = new TPlISO_8859_8i.MetaClass();

      public override Type ActualType
      {
        get
        {
          return typeof(TPlISO_8859_8i);
        }
      }

      public override object @new(bool NoInit)
      {
        return new TPlISO_8859_8i(NoInit);
      }

      public override object @new(int Shift)
      {
        return new TPlISO_8859_8i(Shift);
      }

      public override object @new()
      {
        return new TPlISO_8859_8i();
      }
    }
  }
}
