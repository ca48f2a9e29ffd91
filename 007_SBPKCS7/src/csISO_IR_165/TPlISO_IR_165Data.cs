/*
 * A table-driven charset that takes its conversion, names and category from TPlTableCharset. It
 * has no static constructor, so nothing in this class registers it with __Global. Its MetaClass
 * offers @new(int Shift), which is the form of factory call that TPlMixedCharset's constructor
 * uses to build its parts.
 */
using System;

using SBChSConvBase;

namespace csISO_IR_165
{
  public partial class TPlISO_IR_165Data : TPlTableCharset
  {
    public override TPlCharset.MetaClass GetMetaClass()
    {
      return TPlISO_IR_165Data.MetaClass.instance;
    }

    public TPlISO_IR_165Data() : base()
    {
    }

    public TPlISO_IR_165Data(int Shift) : base(Shift)
    {
    }

    public TPlISO_IR_165Data(bool NoInit) : base(NoInit)
    {
    }
  }

  partial class TPlISO_IR_165Data
  {
    public partial class MetaClass : TPlTableCharset.MetaClass
    {
      protected internal MetaClass()
      {
      }

      /// <summary>
      /// Hides the base Instance so the factory is typed to this class.
      /// </summary>
      public static new TPlISO_IR_165Data.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      internal static readonly TPlISO_IR_165Data.MetaClass instance = new TPlISO_IR_165Data.MetaClass();

      public override Type ActualType
      {
        get
        {
          return typeof(TPlISO_IR_165Data);
        }
      }

      public override object @new(bool NoInit)
      {
        return new TPlISO_IR_165Data(NoInit);
      }

      /// <summary>
      /// Shift is passed through unchanged to TPlTableCharset.
      /// </summary>
      public override object @new(int Shift)
      {
        return new TPlISO_IR_165Data(Shift);
      }

      public override object @new()
      {
        return new TPlISO_IR_165Data();
      }
    }
  }
}
