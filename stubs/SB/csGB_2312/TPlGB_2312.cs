// Stands in for the library's csGB_2312 unit (not shipped): the GB 2312 table charset, whose table comes from the charset tables resource.
using SBChSConvBase;

namespace csGB_2312
{
	public class TPlGB_2312 : TPlTableCharset
	{
		public override TPlCharset.MetaClass GetMetaClass()
		{
			return TPlGB_2312.MetaClass.instance;
		}

		public TPlGB_2312() : base()
		{
		}

		public TPlGB_2312(int Shift) : base(Shift)
		{
		}

		public TPlGB_2312(bool NoInit) : base(NoInit)
		{
		}

		public new class MetaClass : TPlTableCharset.MetaClass
		{
			protected internal MetaClass()
			{
			}

			public static new TPlGB_2312.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			internal static new readonly TPlGB_2312.MetaClass instance = new TPlGB_2312.MetaClass();

			public override object @new(bool NoInit)
			{
				return new TPlGB_2312(NoInit);
			}

			public override object @new(int Shift)
			{
				return new TPlGB_2312(Shift);
			}

			public override object @new()
			{
				return new TPlGB_2312();
			}
		}
	}
}
