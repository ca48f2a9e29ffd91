/*
 * Defines a Vietnamese charset built on TPlTableCharset, so its mapping comes from the table base
 * class. Unlike the other table-based classes here, it has a static constructor that registers its
 * MetaClass singleton with __Global on first use of the type. The class also overrides its
 * aliases, category and description.
 */
using System;

using SBChSConvBase;

namespace csVISCII
{
  public partial class TPlVISCII : TPlTableCharset
  {
    static TPlVISCII()
    {
      __Global.RegisterCharset(TPlVISCII.MetaClass.Instance);
    }

    protected internal override string GetAliases()
    {
      // A comma-separated alias list with no spaces.
      return "viscii,csviscii,viscii1.1-1";
    }

    public override string GetCategory()
    {
      return "South-West Asian";
    }

    public override string GetDescription()
    {
      return "Vietnamese (VISCII)";
    }

    public override TPlCharset.MetaClass GetMetaClass()
    {
      return TPlVISCII.MetaClass.instance;
    }

    public TPlVISCII() : base()
    {
    }

    public TPlVISCII(int Shift) : base(Shift)
    {
    }

    public TPlVISCII(bool NoInit) : base(NoInit)
    {
    }
  }

  partial class TPlVISCII
  {
    public partial class MetaClass : TPlTableCharset.MetaClass
    {
      protected internal MetaClass()
      {
      }

      /// <summary>
      /// Hides the base Instance so the singleton comes back typed.
      /// </summary>
      public static new TPlVISCII.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      /// <summary>
      /// Built once by the static initializer and shared with GetMetaClass.
      /// </summary>
      internal static readonly TPlVISCII.MetaClass instance = new TPlVISCII.MetaClass();

      public override Type ActualType
      {
        get
        {
          return typeof(TPlVISCII);
        }
      }

      public override object @new(bool NoInit)
      {
        return new TPlVISCII(NoInit);
      }

      /// <summary>
      /// Shift is forwarded unchanged to the TPlTableCharset constructor.
      /// </summary>
      public override object @new(int Shift)
      {
        return new TPlVISCII(Shift);
      }

      public override object @new()
      {
        return new TPlVISCII();
      }
    }
  }
}
