// Stands in for the library's csGBK unit (not shipped): the GBK table charset, whose table comes from the charset tables resource.
using SBChSConvBase;

namespace csGBK
{
	public class TPlGBKData : TPlTableCharset
	{
		public override TPlCharset.MetaClass GetMetaClass()
		{
			return TPlGBKData.MetaClass.instance;
		}

		public TPlGBKData() : base()
		{
		}

		public TPlGBKData(int Shift) : base(Shift)
		{
		}

		public TPlGBKData(bool NoInit) : base(NoInit)
		{
		}

		public new class MetaClass : TPlTableCharset.MetaClass
		{
			protected internal MetaClass()
			{
			}

			public static new TPlGBKData.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			internal static new readonly TPlGBKData.MetaClass instance = new TPlGBKData.MetaClass();

			public override object @new(bool NoInit)
			{
				return new TPlGBKData(NoInit);
			}

			public override object @new(int Shift)
			{
				return new TPlGBKData(Shift);
			}

			public override object @new()
			{
				return new TPlGBKData();
			}
		}
	}
}
