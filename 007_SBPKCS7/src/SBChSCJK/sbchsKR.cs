/*
 * Defines two Korean charsets over the same KS X 1001 set. EUC-KR pairs ASCII and KS X 1001 with
 * shifts 0 and 128. ISO-2022-KR pairs ISO-8859-1 and KS X 1001, and describes each by a
 * designation string and a group whose shift string selects it. Both classes read parallel tables
 * by member index, so those tables must keep the same order. Each class registers itself in its
 * static constructor.
 */
using SBUtils;
using SBChSConvBase;
using System;
namespace SBChSCJK
{
	[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlEUC_KR : TPlCustomEUCCharset
	{
		private static readonly SBChSConvBase.TPlCharset.MetaClass[] kr = new SBChSConvBase.TPlCharset.MetaClass[] {SBChSConvBase.TPlASCII.MetaClass.Instance, csKS_X_1001.TPlKS_X_1001.MetaClass.Instance};
		/// <summary>
		/// Shift per member of kr, in the same order: 0 for ASCII and 128 for KS X 1001.
		/// </summary>
		private static readonly int[] ks = new int[] {0, 128};
		#region Methods

		#region Protected
		protected internal override string GetAliases()
		{
			return "euc-kr,euc_kr,euckr,csEUCKR,51949";
		}

		protected internal override SBChSConvBase.TPlCharset.MetaClass GetCharsetClass(int Index)
		{
			return kr[Index];
		}

		protected internal override int GetCharsetsCount()
		{
			// Must match the two entries in kr and ks.
			return 2;
		}
		protected internal override int GetCharsetShift(int Index)
		{
			return ks[Index];
		}
		#endregion
		#region Public
		public override string GetCategory()
		{
			return "Korean";
		}

		public override string GetDescription()
		{
			return "Korean (EUC)";
		}

		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlEUC_KR.MetaClass.instance;
		}
		#endregion

		#endregion

		#region Class Methods and Properties

		#region Constructors
		public TPlEUC_KR() : base() { }
		public TPlEUC_KR(bool NoInit) : base(NoInit) { }
		public TPlEUC_KR(int Shift) : base(Shift) { }
		#endregion
		#region Metaclass
		[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass : TPlCustomEUCCharset.MetaClass
		{
			protected internal MetaClass() : base() { }
			internal static readonly TPlEUC_KR.MetaClass instance = new TPlEUC_KR.MetaClass();

			#region MetaClass Creation Methods
			public override object @new(int Shift)
			{
				return new TPlEUC_KR(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlEUC_KR(NoInit);
			}

			public override object @new()
			{
				return new TPlEUC_KR();
			}
			#endregion

			public override Type ActualType
			{
				get { return typeof(TPlEUC_KR); }
			}
			#region MetaClass Class Methods and Properties
			public static TPlEUC_KR.MetaClass Instance
			{
				get { return instance; }
			}
			#endregion
		}
		#endregion
		#endregion
		/// <summary>
		/// Registers EUC-KR globally the first time the type is used.
		/// </summary>
		static TPlEUC_KR()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlEUC_KR.MetaClass.Instance);
		}
	}

	
	[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlISO_2022_KR : TPlCustomISO_2022Charset
	{
		private static readonly SBChSConvBase.TPlCharset.MetaClass[] kt = new SBChSConvBase.TPlCharset.MetaClass[] {SBChSConvBase.TPlISO_8859_1.MetaClass.Instance, csKS_X_1001.TPlKS_X_1001.MetaClass.Instance};
		/// <summary>
		/// Designation strings per member of kt: ISO-8859-1 has an empty one, and KS X 1001 uses
		/// the escape sequence ESC $ ) C.
		/// </summary>
		private static readonly string[] ku = new string[] {"", "\x1B" + "$" + ")" + "C"};
		/// <summary>
		/// Shift strings per group: the SI control character (0x0F) for group 0 and SO (0x0E) for
		/// group 1.
		/// </summary>
		private static readonly string[] kv = new string[] {"\x0F", "\x0E"};
		#region Methods

		#region Protected
		protected internal override string GetAliases()
		{
			return "iso-2022-kr,iso-2022_kr,iso_2022_kr,csISO2022KR,50225";
		}

		protected internal override SBChSConvBase.TPlCharset.MetaClass GetCharsetClass(int Index)
		{
			return kt[Index];
		}

		protected internal override int GetCharsetsCount()
		{
			// Must match kt and ku, which are indexed by the same member index.
			return 2;
		}
		protected internal override string GetCharsetDesignationString(int Index)
		{
			return ku[Index];
		}
		/// <summary>
		/// Each member is its own group, so ISO-8859-1 goes with SI and KS X 1001 goes with SO.
		/// </summary>
		protected internal override int GetCharsetGroup(int Index)
		{
			return Index;
		}

		/// <summary>
		/// Must stay in step with kv, which GetGroupShiftString indexes by group.
		/// </summary>
		protected internal override int GetGroupsCount()
		{
			return 2;
		}
		protected internal override string GetGroupShiftString(int GroupIndex)
		{
			return kv[GroupIndex];
		}
		#endregion
		#region Public
		public override string GetCategory()
		{
			return "Korean";
		}

		public override string GetDescription()
		{
			return "Korean (ISO-2022-KR)";
		}

		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlISO_2022_KR.MetaClass.instance;
		}
		#endregion

		#endregion

		#region Class Methods and Properties

		#region Constructors
		public TPlISO_2022_KR() : base() { }
		public TPlISO_2022_KR(bool NoInit) : base(NoInit) { }
		public TPlISO_2022_KR(int Shift) : base(Shift) { }
		#endregion
		#region Metaclass
		[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass : TPlCustomISO_2022Charset.MetaClass
		{
			protected internal MetaClass() : base() { }
			internal static readonly TPlISO_2022_KR.MetaClass instance = new TPlISO_2022_KR.MetaClass();

			#region MetaClass Creation Methods
			public override object @new(int Shift)
			{
				return new TPlISO_2022_KR(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlISO_2022_KR(NoInit);
			}

			public override object @new()
			{
				return new TPlISO_2022_KR();
			}
			#endregion

			public override Type ActualType
			{
				get { return typeof(TPlISO_2022_KR); }
			}
			#region MetaClass Class Methods and Properties
			public static TPlISO_2022_KR.MetaClass Instance
			{
				get { return instance; }
			}
			#endregion
		}
		#endregion
		#endregion
		/// <summary>
		/// Registers ISO-2022-KR globally the first time the type is used. The static tables above
		/// are initialised before this body runs.
		/// </summary>
		static TPlISO_2022_KR()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlISO_2022_KR.MetaClass.Instance);
		}
	}
}
