// Stands in for the library's csGB_18030 unit (not shipped): the GB 18030 table charset, whose table comes from the charset tables resource.
using SBChSConvBase;

namespace csGB_18030
{
	public class TPlGB_18030Data : TPlTableCharset
	{
		public override TPlCharset.MetaClass GetMetaClass()
		{
			return TPlGB_18030Data.MetaClass.instance;
		}

		public TPlGB_18030Data() : base()
		{
		}

		public TPlGB_18030Data(int Shift) : base(Shift)
		{
		}

		public TPlGB_18030Data(bool NoInit) : base(NoInit)
		{
		}

		public new class MetaClass : TPlTableCharset.MetaClass
		{
			protected internal MetaClass()
			{
			}

			public static new TPlGB_18030Data.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			internal static new readonly TPlGB_18030Data.MetaClass instance = new TPlGB_18030Data.MetaClass();

			public override object @new(bool NoInit)
			{
				return new TPlGB_18030Data(NoInit);
			}

			public override object @new(int Shift)
			{
				return new TPlGB_18030Data(Shift);
			}

			public override object @new()
			{
				return new TPlGB_18030Data();
			}
		}
	}
}
