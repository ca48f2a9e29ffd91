/*
 * Describes EUC-TW for the EUC base class as three member charsets: ASCII, CNS 11643 plane 1, and
 * the multi-plane CNS 11643 set, which writes a prefix byte before the chosen plane's bytes.
 * GetCharsetClass and GetCharsetShift read km and kn by the same index, so the two tables must
 * keep the same order and length. The static constructor adds the charset to the global registry.
 */
using SBUtils;
using SBChSConvBase;
using System;
namespace SBChSCJK
{
	[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlEUC_TW : TPlCustomEUCCharset
	{
		private static readonly SBChSConvBase.TPlCharset.MetaClass[] km = new SBChSConvBase.TPlCharset.MetaClass[] {SBChSConvBase.TPlASCII.MetaClass.Instance, csCNS_11643_1.TPlCNS_11643_1.MetaClass.Instance, TPlCNS_11643.MetaClass.Instance};
		/// <summary>
		/// Shift per member, in the same order as km: plane 1 gets 128, while ASCII and the
		/// multi-plane set get 0. The multi-plane set reports 128 for each of its own planes.
		/// </summary>
		private static readonly int[] kn = new int[] {0, 128, 0};
		#region Methods

		#region Protected
		protected internal override string GetAliases()
		{
			return "euc-tw,euc_tw,euctw,csEUCTW";
		}

		protected internal override SBChSConvBase.TPlCharset.MetaClass GetCharsetClass(int Index)
		{
			return km[Index];
		}

		protected internal override int GetCharsetsCount()
		{
			// Must match the three entries in km and kn; a larger count would index past their
			// ends.
			return 3;
		}
		protected internal override int GetCharsetShift(int Index)
		{
			return kn[Index];
		}
		#endregion
		#region Public
		public override string GetCategory()
		{
			return "Chinese";
		}

		public override string GetDescription()
		{
			return "Chinese Traditional (EUC-TW)";
		}

		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlEUC_TW.MetaClass.instance;
		}
		#endregion

		#endregion

		#region Class Methods and Properties

		#region Constructors
		public TPlEUC_TW() : base() { }
		public TPlEUC_TW(bool NoInit) : base(NoInit) { }
		public TPlEUC_TW(int Shift) : base(Shift) { }
		#endregion
		#region Metaclass
		[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass : TPlCustomEUCCharset.MetaClass
		{
			protected internal MetaClass() : base() { }
			internal static readonly TPlEUC_TW.MetaClass instance = new TPlEUC_TW.MetaClass();

			#region MetaClass Creation Methods
			public override object @new(int Shift)
			{
				return new TPlEUC_TW(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlEUC_TW(NoInit);
			}

			public override object @new()
			{
				return new TPlEUC_TW();
			}
			#endregion

			public override Type ActualType
			{
				get { return typeof(TPlEUC_TW); }
			}
			#region MetaClass Class Methods and Properties
			public static TPlEUC_TW.MetaClass Instance
			{
				get { return instance; }
			}
			#endregion
		}
		#endregion
		#endregion
		/// <summary>
		/// Runs once, before the type is first used. The static initialisers for km and kn have
		/// already run by then.
		/// </summary>
		static TPlEUC_TW()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlEUC_TW.MetaClass.Instance);
		}
	}
}
