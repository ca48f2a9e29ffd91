/*
 * A TPlASCII subclass that overrides only GetMetaClass, so its conversion and naming come from the
 * base class. With no static constructor, nothing here registers it with __Global; instances are
 * made directly or through MetaClass.@new.
 */
using System;

using SBChSConvBase;

namespace csJIS_0201
{
  public partial class TPlJIS_0201 : TPlASCII
  {
    public override TPlCharset.MetaClass GetMetaClass()
    {
      return TPlJIS_0201.MetaClass.instance;
    }

    public TPlJIS_0201() : base()
    {
    }

    public TPlJIS_0201(int Shift) : base(Shift)
    {
    }

    public TPlJIS_0201(bool NoInit) : base(NoInit)
    {
    }
  }

  partial class TPlJIS_0201
  {
    public partial class MetaClass : TPlASCII.MetaClass
    {
      protected internal MetaClass()
      {
      }

      public static new TPlJIS_0201.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      /// <summary>
      /// A shared factory singleton, created when MetaClass is initialised.
      /// </summary>
      internal static readonly TPlJIS_0201.MetaClass instance = new TPlJIS_0201.MetaClass();

      public override Type ActualType
      {
        get
        {
          return typeof(TPlJIS_0201);
        }
      }

      public override object @new(bool NoInit)
      {
        return new TPlJIS_0201(NoInit);
      }

      /// <summary>
      /// Shift is passed to the TPlASCII constructor unchanged.
      /// </summary>
      public override object @new(int Shift)
      {
        return new TPlJIS_0201(Shift);
      }

      public override object @new()
      {
        return new TPlJIS_0201();
      }
    }
  }
}
