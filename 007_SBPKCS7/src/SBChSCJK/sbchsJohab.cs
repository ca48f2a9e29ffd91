/*
 * Defines two Korean mixed charsets. CP949 combines KS X 1001, UHC and ISO-8859-1. Johab combines
 * a Hangul part, a non-Hangul part and ISO-8859-1. The Hangul part builds its two-byte code from
 * jamo indices packed into bit fields. The non-Hangul part remaps KS X 1001 row and column bytes
 * into Johab lead and trail ranges. Each top-level charset registers itself in its static
 * constructor.
 */
using SBUtils;
using SBChSConvBase;
using System;
using System.IO;
namespace SBChSCJK
{
	[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlCP949 : SBChSConvBase.TPlMixedCharset
	{
		private static readonly SBChSConvBase.TPlCharset.MetaClass[] ko = new SBChSConvBase.TPlCharset.MetaClass[] {csKS_X_1001.TPlKS_X_1001.MetaClass.Instance, csUHC.TPlUHC.MetaClass.Instance, SBChSConvBase.TPlISO_8859_1.MetaClass.Instance};
		/// <summary>
		/// Shift per member of ko, in the same order: KS X 1001 gets 128, and UHC and ISO-8859-1
		/// get 0.
		/// </summary>
		private static readonly int[] kp = new int[] {128, 0, 0};
		#region Methods

		#region Protected
		protected internal override string GetAliases()
		{
			return "ks_c_5601-1987,csKSC56011987,iso-ir-149korean,ks_c_5601,ks_c_5601_1987,ks_c_5601-1989,KSC_5601,KSC5601,cp949,949";
		}

		protected internal override SBChSConvBase.TPlCharset.MetaClass GetCharsetClass(int Index)
		{
			return ko[Index];
		}

		protected internal override int GetCharsetsCount()
		{
			return 3;
		}
		protected internal override int GetCharsetShift(int Index)
		{
			return kp[Index];
		}
		#endregion
		#region Public
		public override string GetCategory()
		{
			return "Korean";
		}

		public override string GetDescription()
		{
			return "Korean (CP949)";
		}

		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlCP949.MetaClass.instance;
		}
		#endregion

		#endregion

		#region Class Methods and Properties

		#region Constructors
		public TPlCP949() : base() { }
		public TPlCP949(int Shift) : base(Shift) { }
		public TPlCP949(bool NoInit) : base(NoInit) { }
		#endregion
		#region Metaclass
		[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass : SBChSConvBase.TPlMixedCharset.MetaClass
		{
			protected internal MetaClass() : base() { }
			internal static readonly TPlCP949.MetaClass instance = new TPlCP949.MetaClass();

			#region MetaClass Creation Methods
			public override object @new(bool NoInit)
			{
				return new TPlCP949(NoInit);
			}

			public override object @new(int Shift)
			{
				return new TPlCP949(Shift);
			}

			public override object @new()
			{
				return new TPlCP949();
			}
			#endregion

			public override Type ActualType
			{
				get { return typeof(TPlCP949); }
			}
			#region MetaClass Class Methods and Properties
			public static TPlCP949.MetaClass Instance
			{
				get { return instance; }
			}
			#endregion
		}
		#endregion
		#endregion
		static TPlCP949()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlCP949.MetaClass.Instance);
		}
	}

	
	[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlJohabHangul : SBChSConvBase.TPlCharset
	{
		#region Methods

		#region Protected
		#endregion
		#region Public
		/// <summary>
		/// Accepts precomposed syllables U+AC00..U+D7A3 and three conjoining jamo runs: initials
		/// U+1100..U+1112, medials from the filler U+1160 to U+1175, and finals U+11A8..U+11C2.
		/// </summary>
		public override bool CanConvert(uint Char)
		{
			return Char >= 0xAC00 && Char <= 0xD7A3 || Char >= 0x1100 && Char <= 0x1112 || Char >= 0x1160 && Char <= 0x1175 || Char >= 0x11A8 && Char <= 0x11C2;
		}

		public override int ConvertFromUCS(uint Char)
		{
			TPlJohabHangul m = this;

			int a, b, c;
			ushort d;

			byte[] e = new byte[2];

			a = 0;
			b = 0;
			c = 0;

			int f;
			// A syllable splits into final index c (0..27, where 0 means none), vowel b (1..21)
			// and initial a (1..19). Example: U+AC00 gives c = 0, b = 1, a = 1.
			if (Char >= 0xAC00 && Char <= 0xD7A3)
			{
				Char -= 0xAC00;
				c = (int)(Char % 28);
				Char /= 28;
				b = (int)(Char % 21 + 1);
				a = (int)(Char / 21 + 1);
			}
			else if (Char >= 0x1100 && Char <= 0x1112)
				a = (int)(Char - 0x1100 + 1);
			else if (Char >= 0x1160 && Char <= 0x1175)
				b = (int)(Char - 0x1160);
			else if (Char >= 0x11A8 && Char <= 0x11C2)
				c = (int)(Char - 0x11A8 + 1);
			else
			{
				// Outside all four ranges the result is -1, and nothing is written to the buffer.
				f = -1;
				return f;
			}

			// Packs the vowel into a 5-bit field that skips codes whose low three bits are 6 or 7.
			// Values 0..5 stay as they are, 6 becomes 8, and 21 becomes 27.
			b = b / 6 * 8 + b % 6;
			// A missing final (0) becomes 1 and index 16 becomes 17, but index 17 becomes 19, so
			// code 0x12 is never produced.
			if (c > 16)
				c += 2;
			else
				c++;

			// The initial occupies bits 10-14, the vowel bits 5-9 and the final bits 0-4. Adding
			// 0x8440 sets bit 15, adds 1 to the initial field and adds 2 to the vowel field. No
			// field carries, since the largest results are 20 and 29. Example for U+AC00: (0x400 |
			// 0x20 | 1) + 0x8440 = 0x8861.
			d = (ushort)((a << 10 | b << 5 | c) + 0x8440);

			f = 2;
			// The lead (high) byte is put first here.
			e[0] = (byte)(d >> 8 & 0xFF);
			e[1] = (byte)(d & 0xFF);
			m.Buffer.Put(e, 0, 2);

			return f;
		}

		public override int ConvertToUCS(System.IO.Stream Stream, out uint Char)
		{
			TPlJohabHangul r = this;

			TSBBoolean a = false;
			int b, c, d;
			int e = 0;

			// The trail byte is read only if the flag set by the lead read is true. Afterwards the
			// flag is reused to mean that the lead is in 0x84..0xD3 and the trail is in
			// 0x40..0xFD.
			b = r.Buffer.GetByte(Stream, ref a);
			if ((bool)a)
				c = r.Buffer.GetByte(Stream, ref a);
			else
				c = 0;
			if ((bool)a)
				a = b >= 0x84 && b <= 0xD3 && c >= 0x40 && c <= 0xFD;
			else
				r.Buffer.ReturnByte();
			if ((bool)a)
			{
				e = 2;
				// Subtracting 0x84 and 0x40 undoes the 0x8440 added on encoding, and no borrow
				// occurs because the trail is at least 0x40. Example: 0x88 0x61 gives d = 0x421,
				// that is initial 1, vowel 1 and final 1.
				b -= 0x84;
				c -= 0x40;
				d = b << 8 | c;
				b = d >> 10 & 31;
				c = d >> 5 & 31;
				d &= 31;
				// Reverses the vowel packing, so field 8 returns to 6. Fields whose low bits are 6
				// or 7 become 0, the same as no vowel.
				if (c % 8 < 6)
					c = c / 8 * 6 + c % 8;
				else
					c = 0;
				// Final codes 0 and 0x12 are the empty final. This reverses the +1 and +2 offsets
				// used when encoding.
				if (d == 0 || d == 0x12)
					d = 0;
				else if (d > 0x12)
					d -= 2;
				else
					d--;
				// An all-empty code, or an index past 19 initials, 21 vowels or 27 finals, gives
				// U+FFFD but still consumes two bytes. With no initial and no vowel, the final
				// maps to U+11A7 + d. With no initial, the vowel maps to U+1160 + c. With no
				// vowel, the initial maps to U+10FF + b. Otherwise the syllable is U+AC00 + d + 28
				// * (c - 1 + 21 * (b - 1)), so the example gives U+AC00.
				if (b == 0 && c == 0 && d == 0 || b > 0x13 || c > 0x15 || d > 0x1B)
					Char = 0xFFFD;
				else if (b == 0 && c == 0)
					Char = (uint)(0x11A7 + d);
				else if (b == 0)
					Char = (uint)(0x1160 + c);
				else if (c == 0)
					Char = (uint)(0x10FF + b);
				else
					Char = (uint)(0xAC00 + d + 28 * (c - 1 + 21 * (b - 1)));
			}
			else
			{
				// A pair outside the lead or trail range is handed back to the buffer and reported
				// as U+FFFD with 0 bytes consumed.
				r.Buffer.ReturnBytes(2);
				Char = 0xFFFD;
			}
			return e;
		}

		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlJohabHangul.MetaClass.instance;
		}
		#endregion

		#endregion

		#region Class Methods and Properties

		#region Constructors
		public TPlJohabHangul() : base() { }
		public TPlJohabHangul(int Shift) : base(Shift) { }
		public TPlJohabHangul(bool NoInit) : base(NoInit) { }
		#endregion
		#region Metaclass
		[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass : SBChSConvBase.TPlCharset.MetaClass
		{
			protected internal MetaClass() : base() { }
			internal static readonly TPlJohabHangul.MetaClass instance = new TPlJohabHangul.MetaClass();

			#region MetaClass Creation Methods
			public override object @new(bool NoInit)
			{
				return new TPlJohabHangul(NoInit);
			}

			public override object @new(int Shift)
			{
				return new TPlJohabHangul(Shift);
			}

			public override object @new()
			{
				return new TPlJohabHangul();
			}
			#endregion

			public override Type ActualType
			{
				get { return typeof(TPlJohabHangul); }
			}
			#region MetaClass Class Methods and Properties
			public static TPlJohabHangul.MetaClass Instance
			{
				get { return instance; }
			}
			#endregion
		}
		#endregion
		#endregion
	}


	
	[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlJohabNonHangul : SBChSConvBase.TPlConvertingCharset
	{
		#region Methods

		#region Protected
		/// <summary>
		/// Turns a KS X 1001 row C1 and column C2 into Johab lead and trail bytes, or sets C1 to
		/// -1. Two rows share one lead byte: one row takes the low trail range and the other the
		/// high range. Rows 0x21..0x2C go to leads 0xD9..0xDE, rows 0x4A..0x7D go to 0xE0..0xF9,
		/// and rows 0x49 and 0x7E share lead 0xD8. Any other row gives -1. Example: row 0x22,
		/// column 0x21 gives lead 0xD9, trail 0xA1.
		/// </summary>
		protected internal override void ConvertFrom(ref int C1, ref int C2)
		{
			TPlJohabNonHangul d = this;
			if (C2 < 0x21 || C2 > 0x7E)
				C1 = -1;
			else if (C1 == 0x49)
			{
				d.MapFrom(ref C2, false);
				C1 = 0xD8;
			}
			else if (C1 == 0x7E)
			{
				d.MapFrom(ref C2, true);
				C1 = 0xD8;
			}
			else if (C1 >= 0x21 && C1 <= 0x2C)
			{
				d.MapFrom(ref C2, C1 % 2 == 0);
				C1 = (C1 - 0x21) / 2 + 0xD9;
			}
			else if (C1 >= 0x4A && C1 <= 0x7D)
			{
				d.MapFrom(ref C2, (C1 % 2 > 0));
				C1 = (C1 - 0x4A) / 2 + 0xE0;
			}
			else
				C1 = -1;
		}

		/// <summary>
		/// Reverses ConvertFrom. A trail outside 0x31..0x7E and 0x91..0xFE, or a lead outside
		/// 0xD8..0xDE and 0xE0..0xF9, gives -1. Each lead becomes its low row minus 0x20, with the
		/// high row passed as HighC1. Example: lead 0xD9, trail 0xA1 gives C1 = 1 and HighC1 = 2,
		/// and the result is row 0x22, column 0x21.
		/// </summary>
		protected internal override void ConvertTo(ref int C1, ref int C2)
		{
			TPlJohabNonHangul e = this;
			if (C2 < 0x31 || C2 > 0x7E && C2 < 0x91 || C2 > 0xFE)
				C1 = -1;
			else if (C1 == 0xD8)
			{
				// Lead 0xD8 yields row 0x49 for low trails and row 0x7E (0x5E + 0x20) for high
				// trails.
				C1 = 0x29;
				e.MapTo(ref C1, ref C2, 0x5E);
			}
			else if (C1 >= 0xD9 && C1 <= 0xDE)
			{
				C1 = (C1 - 0xD9) * 2 + 0x1;
				e.MapTo(ref C1, ref C2, C1 + 1);
			}
			else if (C1 >= 0xE0 && C1 <= 0xF9)
			{
				C1 = (C1 - 0xE0) * 2 + 0x2A;
				e.MapTo(ref C1, ref C2, C1 + 1);
			}
			else
				C1 = -1;
		}
		protected internal override SBChSConvBase.TPlCharset.MetaClass GetBaseCharsetClass()
		{
			return csKS_X_1001.TPlKS_X_1001.MetaClass.Instance;
		}
		#endregion
		#region Public
		/// <summary>
		/// Maps a column 0x21..0x7E to a trail byte. The high range is 0xA1..0xFE. The low range
		/// fills 0x31..0x7E for columns up to 0x6E, then 0x91..0xA0 for columns 0x6F..0x7E.
		/// Example: low column 0x6F gives 0x91.
		/// </summary>
		protected internal void MapFrom(ref int C2, bool HighC2)
		{
			if (HighC2)
				C2 = C2 - 0x20 + 0xA0;
			else if (C2 > 0x6E)
				C2 = C2 - 0x6E + 0x90;
			else
				C2 = C2 - 0x20 + 0x30;
		}

		/// <summary>
		/// Trails up to 0xA0 keep the low row already in C1, and higher trails switch to HighC1.
		/// Both rows arrive 0x20 below their final value, which the last step adds.
		/// </summary>
		protected internal void MapTo(ref int C1, ref int C2, int HighC1)
		{
			if (C2 <= 0xA0)
				if (C2 <= 0x90)
					C2 = C2 - 0x30 + 0x20;
				else
					C2 = C2 - 0x90 + 0x6E;
			else
			{
				C1 = HighC1;
				C2 = C2 - 0xA0 + 0x20;
			}
			C1 = C1 + 0x20;
		}

		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlJohabNonHangul.MetaClass.instance;
		}
		#endregion

		#endregion

		#region Class Methods and Properties

		#region Constructors
		public TPlJohabNonHangul() : base() { }
		public TPlJohabNonHangul(int Shift) : base(Shift) { }
		public TPlJohabNonHangul(bool NoInit) : base(NoInit) { }
		#endregion
		#region Metaclass
		[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass : SBChSConvBase.TPlConvertingCharset.MetaClass
		{
			protected internal MetaClass() : base() { }
			internal static readonly TPlJohabNonHangul.MetaClass instance = new TPlJohabNonHangul.MetaClass();

			#region MetaClass Creation Methods
			public override object @new(bool NoInit)
			{
				return new TPlJohabNonHangul(NoInit);
			}

			public override object @new(int Shift)
			{
				return new TPlJohabNonHangul(Shift);
			}

			public override object @new()
			{
				return new TPlJohabNonHangul();
			}
			#endregion

			public override Type ActualType
			{
				get { return typeof(TPlJohabNonHangul); }
			}
			#region MetaClass Class Methods and Properties
			public static TPlJohabNonHangul.MetaClass Instance
			{
				get { return instance; }
			}
			#endregion
		}
		#endregion
		#endregion
	}

	
	[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TPlJohab : SBChSConvBase.TPlMixedCharset
	{
		/// <summary>
		/// Only the Hangul and non-Hangul parts are Johab-specific; ISO-8859-1 sits alongside them
		/// as the third member. Hangul comes first: the non-Hangul part's base set also holds the
		/// precomposed syllables, which it cannot write.
		/// </summary>
		private static readonly SBChSConvBase.TPlCharset.MetaClass[] kq = new SBChSConvBase.TPlCharset.MetaClass[] {TPlJohabHangul.MetaClass.Instance, TPlJohabNonHangul.MetaClass.Instance, SBChSConvBase.TPlISO_8859_1.MetaClass.Instance};
		#region Methods

		#region Protected
		protected internal override string GetAliases()
		{
			return "Johab,cp1361,1361";
		}

		protected internal override SBChSConvBase.TPlCharset.MetaClass GetCharsetClass(int Index)
		{
			return kq[Index];
		}

		/// <summary>
		/// Reports the three member charsets listed in kq.
		/// </summary>
		protected internal override int GetCharsetsCount()
		{
			return 3;
		}
		/// <summary>
		/// Every member uses shift 0, unlike CP949, where KS X 1001 gets 128.
		/// </summary>
		protected internal override int GetCharsetShift(int Index)
		{
			return 0;
		}
		#endregion
		#region Public
		public override string GetCategory()
		{
			return "Korean";
		}

		public override string GetDescription()
		{
			return "Korean (Johab)";
		}

		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlJohab.MetaClass.instance;
		}
		#endregion

		#endregion

		#region Class Methods and Properties

		#region Constructors
		public TPlJohab() : base() { }
		public TPlJohab(int Shift) : base(Shift) { }
		public TPlJohab(bool NoInit) : base(NoInit) { }
		#endregion
		#region Metaclass
		[System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass : SBChSConvBase.TPlMixedCharset.MetaClass
		{
			protected internal MetaClass() : base() { }
			internal static readonly TPlJohab.MetaClass instance = new TPlJohab.MetaClass();

			#region MetaClass Creation Methods
			public override object @new(bool NoInit)
			{
				return new TPlJohab(NoInit);
			}

			public override object @new(int Shift)
			{
				return new TPlJohab(Shift);
			}

			public override object @new()
			{
				return new TPlJohab();
			}
			#endregion

			public override Type ActualType
			{
				get { return typeof(TPlJohab); }
			}
			#region MetaClass Class Methods and Properties
			public static TPlJohab.MetaClass Instance
			{
				get { return instance; }
			}
			#endregion
		}
		#endregion
		#endregion
		static TPlJohab()
		{
			SBChSConvBase.__Global.RegisterCharset(TPlJohab.MetaClass.Instance);
		}
	}
}
