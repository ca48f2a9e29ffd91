// Stands in for the library's csHKSCS unit (not shipped): the HKSCS table charset, whose table comes from the charset tables resource.
using SBChSConvBase;

namespace csHKSCS
{
	public class TPlHKSCSData : TPlTableCharset
	{
		public override TPlCharset.MetaClass GetMetaClass()
		{
			return TPlHKSCSData.MetaClass.instance;
		}

		public TPlHKSCSData() : base()
		{
		}

		public TPlHKSCSData(int Shift) : base(Shift)
		{
		}

		public TPlHKSCSData(bool NoInit) : base(NoInit)
		{
		}

		public new class MetaClass : TPlTableCharset.MetaClass
		{
			protected internal MetaClass()
			{
			}

			public static new TPlHKSCSData.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			internal static new readonly TPlHKSCSData.MetaClass instance = new TPlHKSCSData.MetaClass();

			public override object @new(bool NoInit)
			{
				return new TPlHKSCSData(NoInit);
			}

			public override object @new(int Shift)
			{
				return new TPlHKSCSData(Shift);
			}

			public override object @new()
			{
				return new TPlHKSCSData();
			}
		}
	}
}
