/*
 * Defines a Hebrew single-byte charset for the Mac that reuses TPlASCII's conversion and overrides
 * only its aliases, category and description. The static constructor registers the MetaClass
 * singleton with __Global the first time the type is used. Through MetaClass, the registry can
 * create instances without referring to this class.
 */
using System;

using SBChSConvBase;

namespace csMacHebrew
{
  public partial class TPlMacHebrew : TPlASCII
  {
    static TPlMacHebrew()
    {
      __Global.RegisterCharset(TPlMacHebrew.MetaClass.Instance);
    }

    protected internal override string GetAliases()
    {
      // The aliases are separated by a comma with no space.
      return "x-mac-hebrew,10005";
    }

    public override string GetCategory()
    {
      return "Hebrew";
    }

    public override string GetDescription()
    {
      return "Hebrew (Mac)";
    }

    public override TPlCharset.MetaClass GetMetaClass()
    {
      return TPlMacHebrew.MetaClass.instance;
    }

    public TPlMacHebrew() : base()
    {
    }

    public TPlMacHebrew(int Shift) : base(Shift)
    {
    }

    public TPlMacHebrew(bool NoInit) : base(NoInit)
    {
    }
  }

  partial class TPlMacHebrew
  {
    public partial class MetaClass : TPlASCII.MetaClass
    {
      protected internal MetaClass()
      {
      }

      /// <summary>
      /// Hides the inherited Instance to give a typed result.
      /// </summary>
      public static new TPlMacHebrew.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      /// <summary>
      /// A single factory object, created during MetaClass type initialisation.
      /// </summary>
      internal static readonly TPlMacHebrew.MetaClass instance = new TPlMacHebrew.MetaClass();

      public override Type ActualType
      {
        get
        {
          return typeof(TPlMacHebrew);
        }
      }

      public override object @new(bool NoInit)
      {
        return new TPlMacHebrew(NoInit);
      }

      /// <summary>
      /// Passes Shift unchanged to TPlASCII.
      /// </summary>
      public override object @new(int Shift)
      {
        return new TPlMacHebrew(Shift);
      }

      public override object @new()
      {
        return new TPlMacHebrew();
      }
    }
  }
}
