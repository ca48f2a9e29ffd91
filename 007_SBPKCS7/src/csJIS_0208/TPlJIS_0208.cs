/*
 * A table-driven charset that inherits all conversion and naming from TPlTableCharset. Nothing in
 * this class registers it with __Global. It is built through MetaClass, whose @new(int Shift)
 * matches the factory call TPlMixedCharset makes for each of its parts.
 */
using System;

using SBChSConvBase;

namespace csJIS_0208
{
  public partial class TPlJIS_0208 : TPlTableCharset
  {
    public override TPlCharset.MetaClass GetMetaClass()
    {
      return TPlJIS_0208.MetaClass.instance;
    }

    public TPlJIS_0208() : base()
    {
    }

    public TPlJIS_0208(int Shift) : base(Shift)
    {
    }

    public TPlJIS_0208(bool NoInit) : base(NoInit)
    {
    }
  }

  partial class TPlJIS_0208
  {
    public partial class MetaClass : TPlTableCharset.MetaClass
    {
      protected internal MetaClass()
      {
      }

      public static new TPlJIS_0208.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      /// <summary>
      /// Created once by the static initializer and returned by both Instance and GetMetaClass.
      /// </summary>
      internal static readonly TPlJIS_0208.MetaClass instance = new TPlJIS_0208.MetaClass();

      public override Type ActualType
      {
        get
        {
          return typeof(TPlJIS_0208);
        }
      }

      public override object @new(bool NoInit)
      {
        return new TPlJIS_0208(NoInit);
      }

      /// <summary>
      /// Passes Shift through to the TPlTableCharset constructor.
      /// </summary>
      public override object @new(int Shift)
      {
        return new TPlJIS_0208(Shift);
      }

      public override object @new()
      {
        return new TPlJIS_0208();
      }
    }
  }
}
