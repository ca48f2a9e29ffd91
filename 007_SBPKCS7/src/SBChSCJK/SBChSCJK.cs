/*
 * Defines Japanese charsets built from simpler charsets held in FCharsets. TPlShiftJISCode
 * rearranges JIS X 0208 row/cell byte pairs into Shift-JIS pairs and back, and TPlShiftJIS
 * combines it with two other charsets. TPlCustomEUCCharset encodes each character with the first
 * sub charset that accepts it, marking the third with a 142 prefix and the fourth with 143;
 * TPlEUC_JP supplies the tables. TPlCustomISO_2022Charset keeps designation and shift state across
 * calls and writes or reads escape strings around characters; TPlISO_2022_JP and TPlISO_2022_JP_2
 * supply its tables. TPlShiftJIS, TPlEUC_JP and both ISO-2022 classes pass their MetaClass to
 * RegisterCharset from their static constructors.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime.CompilerServices;
using SBChSConvBase;
using SBUtils;
using csJIS_0201;
using csJIS_0208;
using csKS_X_1001;
using csGB_2312;
using csShiftJIS;
using csJIS_0212;

namespace SBChSCJK
{
	// TPLShiftJIS

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlShiftJISCode : TPlConvertingCharset
	{

		/// <summary>
		/// Maps a JIS row/cell pair, each byte in 33..126, to Shift-JIS. Two JIS rows share one
		/// lead byte, and the odd row takes trail indexes from 94 up. Lead bytes jump from 159 to
		/// 224 at a=31, and trail bytes skip 127. Example: 48,33 gives a=15, b=94, then a=7, so
		/// C1=136 and C2=159.
		/// </summary>
		protected internal override void  ConvertFrom(ref int C1, ref int C2)
		{
			int a = C1 - 33;
			int b = (a & 1) * 94 + (C2 - 33);
			a >>= 1;
			if (a < 31) C1 = a + 129;
			else C1 = a + 193;
			if (b < 63) C2 = b + 64;
			else C2 = b + 65;
		}

		/// <summary>
		/// Inverse of ConvertFrom: removes the lead offset (129 or 193) and the trail offset (64 or
		/// 65), then doubles the lead index. A trail index of 94 or more selects the odd row.
		/// Example: 136,159 gives a=7 and b=94, so C1=48 and C2=33. No range check is made here,
		/// and the caller rejects only negative results.
		/// </summary>
		protected internal override void ConvertTo(ref int C1, ref int C2)
		{
			int a = C1;
			int b = C2;
			if (a < 224) a -= 129;
			else a -= 193;
			if (b < 128) b -= 64;
			else b -= 65;
			C1 = (a << 1) + 33;
			if (b >= 94)
			{
				C1++;
				b -= 94;
			}
			C2 = b + 33;
		}

		/// <summary>
		/// The base charset does the table lookup. This class only rearranges the base charset's
		/// two-byte output and input.
		/// </summary>
		protected internal override TPlCharset.MetaClass GetBaseCharsetClass()
		{
			return TPlJIS_0208.MetaClass.Instance;
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return TPlShiftJISCode.MetaClass.instance;
		}

		public TPlShiftJISCode()
		{
		}
		public TPlShiftJISCode(int Shift) : base (Shift)
		{
		}
		public TPlShiftJISCode(bool NoInit) : base (NoInit)
		{
		}
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TPlConvertingCharset.MetaClass
		{
			protected internal MetaClass()
			{
			}
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			internal static readonly MetaClass instance = new MetaClass();
			public override Type ActualType
			{
				get
				{
					return typeof(TPlShiftJISCode);
				}
			}

			public override object @new(bool NoInit)
			{
				return new TPlShiftJISCode(NoInit);
			}

			public override object @new(int Shift)
			{
				return new TPlShiftJISCode(Shift);
			}

			public override object @new()
			{
				return new TPlShiftJISCode();
			}
		}
		}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlShiftJIS : TPlMixedCharset
	{
		/// <summary>
		/// Sub charset classes by index. The array length must equal GetCharsetsCount, which
		/// returns 3.
		/// </summary>
		private static readonly TPlCharset.MetaClass[] jk;

		/// <summary>
		/// Runs before the first instance or static member use, so jk is filled before any
		/// constructor calls GetCharsetClass.
		/// </summary>
		static TPlShiftJIS()
		{
			jk = new TPlCharset.MetaClass[]{TPlShiftJISData.MetaClass.Instance, TPlShiftJISCode.MetaClass.Instance, TPlISO_8859_1.MetaClass.Instance};
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "shift_jis,csShiftJIS,csWindows31J,ms_Kanji,shift-jis,x-ms-cp932,x-sjis,cp932,932";
		}

		protected internal override TPlCharset.MetaClass GetCharsetClass(int Index)
		{
			return jk[Index];
		}

		protected internal override int GetCharsetsCount()
		{
			return 3;
		}

		protected internal override int GetCharsetShift(int Index)
		{
			return 0;
		}

		public override string GetCategory()
		{
			return "Japanese";
		}

		public override string GetDescription()
		{
			return "Japanese (Shift-JIS)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return TPlShiftJIS.MetaClass.instance;
		}

		public TPlShiftJIS()
		{
		}
		public TPlShiftJIS(int Shift) : base (Shift)
		{
		}
		public TPlShiftJIS(bool NoInit) : base (NoInit)
		{
		}
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TPlMixedCharset.MetaClass
		{
			protected internal MetaClass()
			{
			}
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			internal static readonly MetaClass instance = new MetaClass();
			public override Type ActualType
			{
				get
				{
					return typeof(TPlShiftJIS);
				}
			}

			public override object @new(bool NoInit)
			{
				return new TPlShiftJIS(NoInit);
			}

			public override object @new(int Shift)
			{
				return new TPlShiftJIS(Shift);
			}

			public override object @new()
			{
				return new TPlShiftJIS();
			}
		}
		}

	// TPLEUCCharset

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlCustomEUCCharset : TPlMixedCharset
	{

		/// <summary>
		/// Per-index hooks used by both conversion directions. Subclasses can override them without
		/// touching the prefix logic.
		/// </summary>
		protected internal virtual int ConvertFromUCSBy(int Index, uint Char)
		{
			return FCharsets[Index].ConvertFromUCS(Char);
		}

		protected internal virtual int ConvertToUCSBy(int Index, Stream Stream, out uint Char)
		{
			return FCharsets[Index].ConvertToUCS(Stream, out Char);
		}

		/// <summary>
		/// Default shifts are 0 for the first two sub charsets and 128 for the rest. TPlEUC_JP
		/// overrides this with its own table.
		/// </summary>
		protected internal override int GetCharsetShift(int Index)
		{
			if (Index < 2)
				return 0;
			else
				return 128;
		}
		/// <summary>
		/// Builds each sub charset from its MetaClass with that index's shift. FCharsets is only
		/// assigned by index here, so it must already have FCount slots.
		/// </summary>
		public TPlCustomEUCCharset() 
		{
			FCount = GetCharsetsCount();
			int a;
			int b = FCount - 1;
			a = 0;
			if (a <= b)
				do
				{
					FCharsets[a] = (TPlCharset) GetCharsetClass(a).@new(GetCharsetShift(a));
					a++;
				}
				while (a != b + 1);
		}

		public TPlCustomEUCCharset(bool NoInit) : base (NoInit)
		{
		}
		public TPlCustomEUCCharset(int Shift) : base (Shift)
		{
		}

		/// <summary>
		/// Tries sub charsets in index order and uses the first whose CanConvert accepts the code
		/// point. The result counts the prefix byte too. Returns -1 when no sub charset accepts it.
		/// Example: a match at index 3 whose sub charset writes 2 bytes returns 3.
		/// </summary>
		public override int ConvertFromUCS(uint Char)
		{
			TPlCustomEUCCharset d = this;
			int a;
			byte[] b = new byte[1];
			int c;
			a = 0;
			c = -1;
			while (a < FCount)
			{
				if (FCharsets[a].CanConvert(Char))
				{
					c = 0;
					if (a == 2) b[0] = 142;
					else
					if (a > 2) b[0] = 143;
					else
						b[0] = 0;
					if (b[0] != 0)
					{
						d.Buffer.Put(b, 0, 1);
						c++;
					}
					c += ConvertFromUCSBy(a, Char);
					break;
				}
				a++;
			}
			return c;
		}

		/// <summary>
		/// Dispatches on the first byte. Bytes below 128 go to charset 0. Byte 143 goes to charset
		/// 3 and byte 142 to charset 2, but only when that many sub charsets exist; otherwise they
		/// are treated like any other byte and go to charset 1. For charsets 0 and 1 the byte is
		/// pushed back so the sub charset rereads it. A prefix byte stays consumed and is added to
		/// a positive count, or is pushed back on failure. If no byte can be read, the method
		/// returns 0 with Char set to 0xFFFD.
		/// </summary>
		public override int ConvertToUCS(Stream Stream, out uint Char)
		{
			TPlCustomEUCCharset f = this;
			TSBBoolean a = (TSBBoolean) false;
			int b = f.Buffer.GetByte(Stream, ref a);
			int c;
			if ((bool) a)
				if (b < 128)
				{
					f.Buffer.ReturnByte();
					c = ConvertToUCSBy(0, Stream, out Char);
				}
				else
				if ((FCount > 3) && (b == 143))
				{
					c = ConvertToUCSBy(3, Stream, out Char);
					if (c > 0) c++;
					else
						f.Buffer.ReturnByte();
				}
				else
				if ((FCount > 2) && (b == 142))
				{
					c = ConvertToUCSBy(2, Stream, out Char);
					if (c > 0) c++;
					else
						f.Buffer.ReturnByte();
				}
				else
				{
					f.Buffer.ReturnByte();
					c = ConvertToUCSBy(1, Stream, out Char);
				}
			else
			{
				Char = 0xFFFD;
				c = 0;
			}
			return c;
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return TPlCustomEUCCharset.MetaClass.instance;
		}
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TPlMixedCharset.MetaClass
		{
			protected internal MetaClass()
			{
			}
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			internal static readonly MetaClass instance = new MetaClass();
			public override Type ActualType
			{
				get
				{
					return typeof(TPlCustomEUCCharset);
				}
			}

			public override object @new(int Shift)
			{
				return new TPlCustomEUCCharset(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlCustomEUCCharset(NoInit);
			}

			public override object @new()
			{
				return new TPlCustomEUCCharset();
			}
		}
		}

	// TPLEUCJPCharset

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlEUC_JP : TPlCustomEUCCharset
	{
		/// <summary>
		/// Indexes 0 and 2 are JIS X 0201, index 1 is JIS X 0208 and index 3 is JIS X 0212. Indexes
		/// 2 and 3 are the ones the base class prefixes with 142 and 143.
		/// </summary>
		private static readonly TPlCharset.MetaClass[] jl;
		/// <summary>
		/// Shift passed to each sub charset's constructor. Unlike the base default, index 2 uses 0
		/// rather than 128.
		/// </summary>
		private static readonly int[] jm;

		static TPlEUC_JP()
		{
			jl = new TPlCharset.MetaClass[]{TPlJIS_0201.MetaClass.Instance, TPlJIS_0208.MetaClass.Instance, TPlJIS_0201.MetaClass.Instance, TPlJIS_0212.MetaClass.Instance};
			jm = new int[]{0, 128, 0, 128};
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "euc-jp,csEUCPkdFmtJapanese,Extended_UNIX_Code_Packed_Format_for_Japanese,x-euc,x-euc-jp,51932";
		}

		protected internal override TPlCharset.MetaClass GetCharsetClass(int Index)
		{
			return jl[Index];
		}

		protected internal override int GetCharsetsCount()
		{
			return 4;
		}

		protected internal override int GetCharsetShift(int Index)
		{
			return jm[Index];
		}

		public override string GetCategory()
		{
			return "Japanese";
		}

		public override string GetDescription()
		{
			return "Japanese (EUC)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return TPlEUC_JP.MetaClass.instance;
		}

		public TPlEUC_JP()
		{
		}
		public TPlEUC_JP(bool NoInit) : base (NoInit)
		{
		}
		public TPlEUC_JP(int Shift) : base (Shift)
		{
		}
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TPlCustomEUCCharset.MetaClass
		{
			protected internal MetaClass()
			{
			}
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			internal static readonly MetaClass instance = new MetaClass();
			public override Type ActualType
			{
				get
				{
					return typeof(TPlEUC_JP);
				}
			}

			public override object @new(int Shift)
			{
				return new TPlEUC_JP(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlEUC_JP(NoInit);
			}

			public override object @new()
			{
				return new TPlEUC_JP();
			}
		}
		}

	// TPLISO2022Charset

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlCustomISO_2022Charset : TPlMixedCharset
	{
		/// <summary>
		/// Charset used for the current run and tried first when encoding. WriteLineEnd sets it to
		/// null so the next character searches again.
		/// </summary>
		protected internal TPlCharset FActive;
		/// <summary>
		/// Index of FActive in FCharsets. It is -1 before anything is encoded.
		/// </summary>
		protected internal int FActiveIndex;
		/// <summary>
		/// Group currently invoked in the output. A value of -1 means a charset was designated but
		/// its shift is not yet written.
		/// </summary>
		protected internal int FActiveGroup;
		/// <summary>
		/// Number of FGroups slots in use, taken from GetGroupsCount. It must not exceed 16.
		/// </summary>
		protected internal int FGroupsCount;
		protected internal TPlCharset[] FGroups = new TPlCharset[16];
		/// <summary>
		/// Charset for the next decoded character only. It differs from FActive just after a single
		/// shift.
		/// </summary>
		protected internal TPlCharset FNextActive;

		/// <summary>
		/// An empty designation string makes InitGroups preset the charset in its group.
		/// </summary>
		protected internal virtual string GetCharsetDesignationString(int Index)
		{
			return "";
		}

		protected internal virtual int GetCharsetGroup(int Index)
		{
			SBChSConvBase.__Global.AbstractError(GetType().Name, "GetCharsetGroup");
			return -1;
		}

		protected internal virtual int GetGroupsCount()
		{
			return 0;
		}

		protected internal virtual string GetGroupShiftString(int GroupIndex)
		{
			SBChSConvBase.__Global.AbstractError(GetType().Name, "GetGroupShiftString");
			return "";
		}

		protected internal virtual string GetGroupSingleShiftString(int GroupIndex)
		{
			return "";
		}

		protected internal override void  Reset()
		{
			base.Reset();
			FActive = (TPlCharset) FCharsets[0];
			FNextActive = FActive;
		}

		/// <summary>
		/// Clears the used group slots, then gives each group the first charset, by index, that has
		/// no designation string. Example: in TPlISO_2022_JP every string is empty and the group
		/// equals the index, so FGroups[i] becomes FCharsets[i] for i from 0 to 3.
		/// </summary>
		protected internal void  InitGroups()
		{
			int a, b;
			int c = FGroupsCount - 1;
			b = 0;
			if (b <= c)
				do
				{
					FGroups[b] = null; b++;
				}
				while (b != c + 1);
			int d = FCount - 1;
			a = 0;
			if (a <= d)
				do
				{
					if ((GetCharsetDesignationString(a) == "") && (FGroups[GetCharsetGroup(a)] == null))
						FGroups[GetCharsetGroup(a)] = FCharsets[a];
					a++;
				}
				while (a != d + 1);
		}

		/// <summary>
		/// Restores the preset groups at the start of every written line, so no state from the
		/// previous line is assumed.
		/// </summary>
		protected internal override uint WriteLineBegin()
		{
			TPlCustomISO_2022Charset a = this;
			a.InitGroups();
			return base.WriteLineBegin();
		}

		/// <summary>
		/// A line that ends outside group 0 gets group 0's shift written, for example ESC ( B in
		/// ISO-2022-JP. This returns the output to its start state.
		/// </summary>
		protected internal override uint WriteLineEnd()
		{
			if (FActiveGroup != 0)
			{
				string a = GetGroupShiftString(0);
				WriteString(SBUtils.__Global.BytesOfString(a));
				FActiveGroup = 0;
				FActiveIndex = 0;
				FActive = null;
			}
			return base.WriteLineEnd();
		}

		/// <summary>
		/// FGroupsCount must be set before InitGroups reads it.
		/// </summary>
		public TPlCustomISO_2022Charset()
		{
			TPlCustomISO_2022Charset a = this;
			FGroupsCount = GetGroupsCount();
			a.InitGroups();
			FActiveGroup = 0;
			FActiveIndex = -1;
		}
		public TPlCustomISO_2022Charset(bool NoInit) : base (NoInit)
		{
		}
		public TPlCustomISO_2022Charset(int Shift) : base (Shift)
		{
		}

		/// <summary>
		/// Keeps FActive while it can convert the code point; otherwise picks the first charset by
		/// index that can, along with its group. If that group holds another charset, the
		/// designation string is written. If the group is not the invoked one, its single shift is
		/// written when that is all it has; otherwise its locking shift is written and the state is
		/// updated. Returns the escape bytes plus the sub charset's count, or -1. Example in
		/// TPlISO_2022_JP: from group 0, a character only index 2 accepts writes ESC $ B (3 bytes),
		/// then adds the JIS X 0208 count.
		/// </summary>
		public override int ConvertFromUCS(uint Char)
		{
			string a, b;
			int c = FActiveIndex;
			int d = FActiveGroup;
			int f;

			TPlCharset e;
			if (FActive != null && FActive.CanConvert(Char))
				e = FActive;
			else
			{
				c = 0;
				e = null;
				while (c < FCount)
				{
					if (FCharsets[c].CanConvert(Char))
					{
						d = GetCharsetGroup(c);
						e = (TPlCharset) FCharsets[c];
						break;
					}
					c++;
				}
			}
			if (e != null)
			{
				f = 0;
				if (FGroups[d] != e)
				{
					a = GetCharsetDesignationString(c);
					WriteString(SBUtils.__Global.BytesOfString(a));
					FActive = e;
					// A group with no shift strings is invoked by the designation itself.
					// Otherwise -1 forces the shift below to be written.
					if ((GetGroupShiftString(d) == "") && (GetGroupSingleShiftString(d) == ""))
						FActiveGroup = d;
					else
						FActiveGroup = -1;
					FActiveIndex = c;
					FGroups[d] = e;
					f += a == null ? 0 : a.Length;
				}
				if (d != FActiveGroup)
				{
					b = GetGroupSingleShiftString(d);
					a = GetGroupShiftString(d);
					// A single shift covers one character, so the invoked group is left as it was.
					if ((a == "") && (b != ""))
					{
						WriteString(SBUtils.__Global.BytesOfString(b));
						f += b == null ? 0 : b.Length;
					}
					else
					{
						WriteString(SBUtils.__Global.BytesOfString(a));
						FActive = e;
						FActiveGroup = d;
						FActiveIndex = c;
						FGroups[d] = e;
						f += a == null ? 0 : a.Length;
					}
				}
				f += e.ConvertFromUCS(Char);
			}
			else
				f = -1;
			return f;
		}

		/// <summary>
		/// At the current stream position, checks each designation string in index order, then each
		/// group's locking shift and single shift. On a match it updates the state, sets Char to
		/// 0xFFFF and returns the string's length, so escape bytes produce no character. Otherwise
		/// FNextActive decodes one character and is then reset to FActive, so a single shift lasts
		/// for one character only.
		/// </summary>
		public override int ConvertToUCS(Stream Stream, out uint Char)
		{
			TPlCustomISO_2022Charset k = this;
			int a = 0;
			string b;
			int c = 0;
			Char = 0xFFFD;
			while (a < FCount)
			{
				b = GetCharsetDesignationString(a);
				if (k.Buffer.CheckString(Stream, SBUtils.__Global.BytesOfString(b), 0))
				{
					FGroups[GetCharsetGroup(a)] = (TPlCharset) FCharsets[a];
					FActive = (TPlCharset) FCharsets[a];
					FNextActive = FActive;
					Char = 0xFFFF;
					c = b == null ? 0 : b.Length;
					break;
				}
				a++;
			}
			if (c == 0)
			{
				a = 0;
				while (a < FGroupsCount)
				{
					b = GetGroupShiftString(a);
					if (k.Buffer.CheckString(Stream, SBUtils.__Global.BytesOfString(b), 0))
					{
						Char = 0xFFFF;
						FActive = (TPlCharset) FGroups[a];
						FNextActive = FActive;
						c = b == null ? 0 : b.Length;
						break;
					}
					b = GetGroupSingleShiftString(a);
					if (k.Buffer.CheckString(Stream, SBUtils.__Global.BytesOfString(b), 0))
					{
						Char = 0xFFFF;
						FNextActive = (TPlCharset) FGroups[a];
						c = b == null ? 0 : b.Length;
						break;
					}
					a++;
				}
			}
			if (c == 0)
			{
				c = FNextActive.ConvertToUCS(Stream, out Char);
				if (FNextActive != FActive)
					FNextActive = FActive;
			}
			return c;
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return TPlCustomISO_2022Charset.MetaClass.instance;
		}
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TPlMixedCharset.MetaClass
		{
			protected internal MetaClass()
			{
			}
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			internal static readonly MetaClass instance = new MetaClass();
			public override Type ActualType
			{
				get
				{
					return typeof(TPlCustomISO_2022Charset);
				}
			}

			public override object @new(int Shift)
			{
				return new TPlCustomISO_2022Charset(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlCustomISO_2022Charset(NoInit);
			}

			public override object @new()
			{
				return new TPlCustomISO_2022Charset();
			}
		}
		}

	// TPLISO_2022_JP

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlISO_2022_JP : TPlCustomISO_2022Charset
	{
		/// <summary>
		/// Each sub charset forms its own group. Indexes 2 and 3 share a class, so decoding accepts
		/// both escapes, but encoding's index-order scan reaches index 2 first.
		/// </summary>
		private static readonly TPlCharset.MetaClass[] jn;
		/// <summary>
		/// Locking shift per group. Group 0's string is the one WriteLineEnd writes.
		/// </summary>
		private static readonly string[] jo;

		static TPlISO_2022_JP()
		{
			jn = new TPlCharset.MetaClass[]{TPlASCII.MetaClass.Instance, TPlJIS_0201.MetaClass.Instance, TPlJIS_0208.MetaClass.Instance, TPlJIS_0208.MetaClass.Instance};
			jo = new string[]{"\x1B(B", "\x1B(J", "\x1B$B", "\x1B$@"};
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "iso-2022-jp,csISO2022JP,_iso-2022-jp$SIO,_iso-2022-jp$ESC,50221,50222,50220";
		}

		protected internal override TPlCharset.MetaClass GetCharsetClass(int Index)
		{
			return jn[Index];
		}

		protected internal override int GetCharsetsCount()
		{
			return 4;
		}

		protected internal override int GetCharsetGroup(int Index)
		{
			return Index;
		}

		/// <summary>
		/// Must equal jo's length and stay within the 16 FGroups slots.
		/// </summary>
		protected internal override int GetGroupsCount()
		{
			return 4;
		}

		protected internal override string GetGroupShiftString(int GroupIndex)
		{
			return jo[GroupIndex];
		}

		public override string GetCategory()
		{
			return "Japanese";
		}

		public override string GetDescription()
		{
			return "Japanese (ISO-2022-JP)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return TPlISO_2022_JP.MetaClass.instance;
		}

		public TPlISO_2022_JP()
		{
		}
		public TPlISO_2022_JP(bool NoInit) : base (NoInit)
		{
		}
		public TPlISO_2022_JP(int Shift) : base (Shift)
		{
		}
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TPlCustomISO_2022Charset.MetaClass
		{
			protected internal MetaClass()
			{
			}
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			internal static readonly MetaClass instance = new MetaClass();
			public override Type ActualType
			{
				get
				{
					return typeof(TPlISO_2022_JP);
				}
			}

			public override object @new(int Shift)
			{
				return new TPlISO_2022_JP(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlISO_2022_JP(NoInit);
			}

			public override object @new()
			{
				return new TPlISO_2022_JP();
			}
		}
		}

	// TPLISO_2022_JP_2

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlISO_2022_JP_2 : TPlCustomISO_2022Charset
	{
		private static readonly TPlCharset.MetaClass[] jp;
		/// <summary>
		/// Only index 1, selected by ESC ( I, is built with shift -128. Index 2, the other JIS X
		/// 0201 entry, uses 0.
		/// </summary>
		private static readonly int[] jq;
		/// <summary>
		/// Locking escape for each of the eight groups, with each charset in the group of its own
		/// index.
		/// </summary>
		private static readonly string[] jr;

		static TPlISO_2022_JP_2()
		{
			jp = new TPlCharset.MetaClass[]{TPlASCII.MetaClass.Instance, TPlJIS_0201.MetaClass.Instance, TPlJIS_0201.MetaClass.Instance, TPlJIS_0208.MetaClass.Instance, TPlJIS_0208.MetaClass.Instance, TPlJIS_0212.MetaClass.Instance, TPlGB_2312.MetaClass.Instance, TPlKS_X_1001.MetaClass.Instance};
			jq = new int[]{0, -128, 0, 0, 0, 0, 0, 0};
			jr = new string[]{"\x1B(B", "\x1B(I", "\x1B(J", "\x1B$B", "\x1B$@", "\x1B$(D", "\x1B$A", "\x1B$(C"};
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}

		protected internal override string GetAliases()
		{
			return "iso-2022-jp-2,csISO2022JP_2";
		}

		protected internal override TPlCharset.MetaClass GetCharsetClass(int Index)
		{
			return jp[Index];
		}

		protected internal override int GetCharsetShift(int Index)
		{
			return jq[Index];
		}

		protected internal override int GetCharsetsCount()
		{
			return 8;
		}

		protected internal override int GetCharsetGroup(int Index)
		{
			return Index;
		}

		protected internal override int GetGroupsCount()
		{
			return 8;
		}

		protected internal override string GetGroupShiftString(int GroupIndex)
		{
			return jr[GroupIndex];
		}

		public override string GetCategory()
		{
			return "Japanese";
		}

		public override string GetDescription()
		{
			return "Japanese (ISO-2022-JP-2)";
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return TPlISO_2022_JP_2.MetaClass.instance;
		}

		public TPlISO_2022_JP_2()
		{
		}
		public TPlISO_2022_JP_2(bool NoInit) : base (NoInit)
		{
		}
		public TPlISO_2022_JP_2(int Shift) : base (Shift)
		{
		}
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TPlCustomISO_2022Charset.MetaClass
		{
			protected internal MetaClass()
			{
			}
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			internal static readonly MetaClass instance = new MetaClass();
			public override Type ActualType
			{
				get
				{
					return typeof(TPlISO_2022_JP_2);
				}
			}

			public override object @new(int Shift)
			{
				return new TPlISO_2022_JP_2(Shift);
			}

			public override object @new(bool NoInit)
			{
				return new TPlISO_2022_JP_2(NoInit);
			}

			public override object @new()
			{
				return new TPlISO_2022_JP_2();
			}
		}
		}
}
