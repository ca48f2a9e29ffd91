// Stand-in for the crypto library's SBUtils unit: buffer, string and conversion helpers its callers use.
using System;
using System.Text;
using System.Security.Cryptography;
using SBMath;

namespace SBUtils
{
	/// <summary>The older name of the unit's functions; the files call both.</summary>
	public class Globals : __Global
	{
	}

	public partial class __Global
	{
		public static readonly byte[] EmptyBuffer = new byte[0];
		public static readonly byte[] EmptyArray = new byte[0];
		public static readonly byte[] EmptyByteArray = new byte[0];
		public const string EmptyString = "";

		public static readonly byte[] CRLFByteArray = new byte[] { 13, 10 };
		public static readonly byte[] CRByteArray = new byte[] { 13 };
		public static readonly byte[] LFByteArray = new byte[] { 10 };
		public static readonly byte[] LFLFByteArray = new byte[] { 10, 10 };
		public static readonly byte[] CRLFCRLFByteArray = new byte[] { 13, 10, 13, 10 };
		public static readonly byte[] CRCRLFByteArray = new byte[] { 13, 13, 10 };
		public static readonly byte[] CRCRLFCRCRLFByteArray = new byte[] { 13, 13, 10, 13, 13, 10 };
		public static readonly byte[] SpaceByteArray = new byte[] { 32 };
		public static readonly byte[] ComaByteArray = new byte[] { 44 };
		public static readonly byte[] FiveHyphens = new byte[] { 45, 45, 45, 45, 45 };
		public static readonly string[] BooleanStrings = { "false", "true" };

		// ---- arrays and buffers

		public static void SetLength<T>(ref T[] A, int NewLength)
		{
			if (NewLength <= 0) { A = new T[0]; return; }
			Array.Resize(ref A, NewLength);
		}

		/// <summary>Resizes an array held in an object variable, keeping its element type.</summary>
		public static void SetLength(ref object A, int NewLength)
		{
			Array a = (Array)A;
			Array r = Array.CreateInstance(a.GetType().GetElementType(), Math.Max(0, NewLength));
			Array.Copy(a, r, Math.Min(a.Length, r.Length));
			A = r;
		}

		public static void SetLength(ref string S, int NewLength)
		{
			S = (S ?? "").Length >= NewLength ? (S ?? "").Substring(0, NewLength) : (S ?? "").PadRight(NewLength, '\0');
		}

		public static int Length(Array A) { return A == null ? 0 : A.Length; }

		public static int Length(string S) { return S == null ? 0 : S.Length; }

		public static int GetLength(Array A) { return A == null ? 0 : A.Length; }

		public static int BufferLength(Array A) { return A == null ? 0 : A.Length; }

		public static int Len(Array A) { return A == null ? 0 : A.Length; }

		/// <summary>
		/// Copies Count bytes (Delphi Move). Indexes count elements of each array; between arrays of
		/// different element types the raw bytes are copied.
		/// </summary>
		public static void Move(Array Source, int SourceIndex, Array Dest, int DestIndex, int Count)
		{
			if (Count <= 0) return;
			Type s = Source.GetType().GetElementType(), d = Dest.GetType().GetElementType();
			if (s == d || !s.IsPrimitive || !d.IsPrimitive)
				Array.Copy(Source, SourceIndex, Dest, DestIndex, Count);
			else
				Buffer.BlockCopy(Source, SourceIndex * Buffer.ByteLength(Source) / Source.Length, Dest, DestIndex * Buffer.ByteLength(Dest) / Dest.Length, Count);
		}

		public static void FillChar(Array Dest, int Count, byte Value, int StartIndex)
		{
			byte[] b = (byte[])Dest;
			for (int i = 0; i < Count; i++) b[StartIndex + i] = Value;
		}

		public static void ZeroMemory(Array Dest, int StartIndex, int Count)
		{
			if (Dest != null && Count > 0) Array.Clear(Dest, StartIndex, Count);
		}

		public static byte[] CloneBuffer(byte[] Buffer)
		{
			return Buffer == null ? EmptyBuffer : (byte[])Buffer.Clone();
		}

		public static byte[] CloneBuffer(byte[] Buffer, int StartIndex, int Count)
		{
			return Copy(Buffer, StartIndex, Count);
		}

		public static T[] CloneArray<T>(T[] A)
		{
			return A == null ? new T[0] : (T[])A.Clone();
		}

		/// <summary>Count bytes from StartIndex (0-based), clipped to the buffer.</summary>
		public static byte[] Copy(byte[] A, int StartIndex, int Count)
		{
			int len = A == null ? 0 : A.Length;
			if (StartIndex < 0) StartIndex = 0;
			if (StartIndex >= len || Count <= 0) return new byte[0];
			Count = Math.Min(Count, len - StartIndex);
			byte[] r = new byte[Count];
			Array.Copy(A, StartIndex, r, 0, Count);
			return r;
		}

		/// <summary>Delphi string Copy: Index is 1-based, clipped to the string.</summary>
		public static string Copy(string S, int Index, int Count)
		{
			S = S ?? "";
			if (Index < 1) Index = 1;
			if (Index > S.Length || Count <= 0) return "";
			return S.Substring(Index - 1, Math.Min(Count, S.Length - Index + 1));
		}

		public static byte[] SBCopy(byte[] A, int StartIndex, int Count) { return Copy(A, StartIndex, Count); }

		public static byte[] SubArray(byte[] A, int StartIndex, int Count) { return Copy(A, StartIndex, Count); }

		public static byte[] SBConcatBuffers(byte[] A, byte[] B)
		{
			return (byte[])((TBufferTypeConst)(A ?? EmptyBuffer) + (TBufferTypeConst)(B ?? EmptyBuffer));
		}

		public static byte[] SBConcatBuffers(byte[] A, byte[] B, byte[] C)
		{
			return SBConcatBuffers(SBConcatBuffers(A, B), C);
		}

		public static bool CompareMem(byte[] A, byte[] B)
		{
			return Length(A) == Length(B) && CompareMem(A, 0, B, 0, Length(A));
		}

		public static bool CompareMem(byte[] A, int AIndex, byte[] B, int BIndex, int Count)
		{
			if (Count <= 0) return true;
			if (A == null || B == null || AIndex + Count > A.Length || BIndex + Count > B.Length) return false;
			for (int i = 0; i < Count; i++)
				if (A[AIndex + i] != B[BIndex + i]) return false;
			return true;
		}

		/// <summary>Compares the rest of B from BIndex with A at AIndex.</summary>
		public static bool CompareMem(byte[] A, int AIndex, byte[] B, int BIndex) { return CompareMem(A, AIndex, B, BIndex, Length(B) - BIndex); }

		public static bool CompareContent(byte[] A, byte[] B) { return CompareMem(A, B); }

		public static bool CompareBufferType(byte[] A, byte[] B) { return CompareMem(A, B); }

		public static bool CompareMD128(TMessageDigest128 A, TMessageDigest128 B)
		{
			return A.A == B.A && A.B == B.B && A.C == B.C && A.D == B.D;
		}

		public static bool CompareMD160(TMessageDigest160 A, TMessageDigest160 B)
		{
			return A.A == B.A && A.B == B.B && A.C == B.C && A.D == B.D && A.E == B.E;
		}

		/// <summary>0-based position of Sub in Buffer at or after StartIndex, or -1.</summary>
		public static int SBPos(byte[] Sub, byte[] Buffer, int StartIndex)
		{
			int n = Length(Sub);
			for (int i = StartIndex; n > 0 && i + n <= Length(Buffer); i++)
				if (CompareMem(Sub, 0, Buffer, i, n)) return i;
			return -1;
		}

		public static byte[] TrimLeadingZeros(byte[] A)
		{
			int i = 0;
			while (i < Length(A) - 1 && A[i] == 0) i++;
			return Copy(A, i, Length(A) - i);
		}

		public static byte[] TrimZeros(byte[] A) { return TrimLeadingZeros(A); }

		public static int BufferBitCount(byte[] Buffer, int StartIndex, int Count)
		{
			for (int i = StartIndex; i < StartIndex + Count; i++)
				if (Buffer[i] != 0)
				{
					int bits = 8;
					while ((Buffer[i] & (1 << (bits - 1))) == 0) bits--;
					return (StartIndex + Count - i - 1) * 8 + bits;
				}
			return 0;
		}

		public static void FreeAndNil<T>(ref T Obj) where T : class
		{
			IDisposable d = Obj as IDisposable;
			Obj = null;
			if (d != null) d.Dispose();
		}

		public static long Min(long A, long B) { return A < B ? A : B; }

		public static int Min(int A, int B) { return A < B ? A : B; }

		public static uint Min(uint A, uint B) { return A < B ? A : B; }

		// ---- bytes and integers

		public static byte[] GetByteArrayFromByte(byte Value) { return new byte[] { Value }; }

		public static byte[] GetByteArrayFromWordBE(int Value) { return new byte[] { (byte)(Value >> 8), (byte)Value }; }

		public static byte[] GetByteArrayFromDWordBE(uint Value)
		{
			return new byte[] { (byte)(Value >> 24), (byte)(Value >> 16), (byte)(Value >> 8), (byte)Value };
		}

		public static void GetByteArrayFromDWordLE(uint Value, byte[] Dest, int Position)
		{
			Array.Copy(BitConverter.GetBytes(Value), 0, Dest, Position, 4);
		}

		/// <summary>Places Value little-endian at Index, growing the buffer when needed.</summary>
		public static void PlaceIntToByteArray(ref byte[] Buffer, int Index, uint Value)
		{
			if (Length(Buffer) < Index + 4) SetLength(ref Buffer, Index + 4);
			GetByteArrayFromDWordLE(Value, Buffer, Index);
		}

		public static uint SwapUInt32(uint Value)
		{
			return (Value >> 24) | ((Value >> 8) & 0xFF00) | ((Value << 8) & 0xFF0000) | (Value << 24);
		}

		/// <summary>Reads a big-endian 32-bit value.</summary>
		public static uint SwapUInt32(byte[] Buffer, int Index)
		{
			return ((uint)Buffer[Index] << 24) | ((uint)Buffer[Index + 1] << 16) | ((uint)Buffer[Index + 2] << 8) | Buffer[Index + 3];
		}

		/// <summary>Reads a big-endian 64-bit value.</summary>
		public static long SwapInt64(byte[] Buffer, int Index)
		{
			return (long)(((ulong)SwapUInt32(Buffer, Index) << 32) | SwapUInt32(Buffer, Index + 4));
		}

		/// <summary>The big-endian bytes of Value without leading zero bytes.</summary>
		public static byte[] SwapSomeInt(int Value)
		{
			return TrimLeadingZeros(GetByteArrayFromDWordBE((uint)Value));
		}

		// ---- long integers <-> big-endian buffers

		public static void PointerToLInt(ref TLInt B, byte[] P, int StartIndex, int Size)
		{
			if (B == null) SBMath.__Global.LCreate(out B);
			byte[] be = new byte[Size + 1];
			for (int i = 0; i < Size; i++) be[Size - 1 - i] = P[StartIndex + i];
			B.Set(new System.Numerics.BigInteger(be));
		}

		public static void PointerToLInt(ref TLInt B, byte[] P, int Size) { PointerToLInt(ref B, P, 0, Size); }

		public static void PointerToLInt(ref TLInt B, byte[] P) { PointerToLInt(ref B, P, 0, Length(P)); }

		static byte[] LIntBytes(TLInt A, bool Trunc)
		{
			byte[] r = new byte[A.Length * 4];
			for (int i = 0; i < A.Length; i++)
			{
				uint d = A.Digits[A.Length - 1 - i];
				r[i * 4] = (byte)(d >> 24); r[i * 4 + 1] = (byte)(d >> 16); r[i * 4 + 2] = (byte)(d >> 8); r[i * 4 + 3] = (byte)d;
			}
			return Trunc ? TrimLeadingZeros(r) : r;
		}

		/// <summary>
		/// Writes A big-endian at StartIndex; when Size already holds enough room the value is padded
		/// on the left to Size bytes, otherwise Size becomes the length written. A caller that hands
		/// no buffer gets the value's own bytes, as from LIntToPointerTrunc.
		/// </summary>
		static bool PutLInt(TLInt A, ref byte[] P, int StartIndex, ref int Size, bool Trunc)
		{
			Trunc |= P == null;
			byte[] v = LIntBytes(A, Trunc);
			byte[] t = TrimLeadingZeros(v);
			if (!Trunc && Size >= t.Length && Size < v.Length) v = Copy(v, v.Length - Size, Size);
			if (Size >= v.Length && !Trunc)
			{
				byte[] pad = new byte[Size];
				Array.Copy(v, 0, pad, Size - v.Length, v.Length);
				v = pad;
			}
			if (Length(P) < StartIndex + v.Length) SetLength(ref P, StartIndex + v.Length);
			Array.Copy(v, 0, P, StartIndex, v.Length);
			Size = v.Length;
			return true;
		}

		public static bool LIntToPointer(TLInt A, ref byte[] P, int StartIndex, ref int Size) { return PutLInt(A, ref P, StartIndex, ref Size, false); }

		public static bool LIntToPointer(TLInt A, ref byte[] P, ref int Size) { return PutLInt(A, ref P, 0, ref Size, false); }

		public static bool LIntToPointer(TLInt A, ref byte[] P)
		{
			int Size = A.Length * 4;
			bool r = PutLInt(A, ref P, 0, ref Size, false);
			SetLength(ref P, Size);
			return r;
		}

		public static bool LIntToPointerTrunc(TLInt A, ref byte[] P, ref int Size)
		{
			bool r = PutLInt(A, ref P, 0, ref Size, true);
			SetLength(ref P, Size);
			return r;
		}

		// ---- digests

		static byte[] Words(params uint[] W)
		{
			byte[] r = new byte[W.Length * 4];
			for (int i = 0; i < W.Length; i++) Array.Copy(BitConverter.GetBytes(W[i]), 0, r, i * 4, 4);
			return r;
		}

		static byte[] Words64(params long[] W)
		{
			byte[] r = new byte[W.Length * 8];
			for (int i = 0; i < W.Length; i++)
				Array.Copy(BitConverter.GetBytes(W[i]), 0, r, i * 8, 8);
			return r;
		}

		static uint Word(byte[] B, int I) { return BitConverter.ToUInt32(B, I); }

		public static byte[] DigestToByteArray128(TMessageDigest128 D) { return Words(D.A, D.B, D.C, D.D); }

		public static byte[] DigestToByteArray160(TMessageDigest160 D) { return Words(D.A, D.B, D.C, D.D, D.E); }

		public static byte[] DigestToByteArray224(TMessageDigest224 D) { return Words(D.A1, D.B1, D.C1, D.D1, D.A2, D.B2, D.C2); }

		public static byte[] DigestToByteArray256(TMessageDigest256 D) { return Words(D.A1, D.B1, D.C1, D.D1, D.A2, D.B2, D.C2, D.D2); }

		public static byte[] DigestToByteArray384(TMessageDigest384 D) { return Words64(D.A, D.B, D.C, D.D, D.E, D.F); }

		public static byte[] DigestToByteArray512(TMessageDigest512 D) { return Words64(D.A1, D.B1, D.C1, D.D1, D.A2, D.B2, D.C2, D.D2); }

		public static string DigestToStr128(TMessageDigest128 D, bool LowerCase)
		{
			string s = BinaryToString(DigestToByteArray128(D));
			return LowerCase ? s.ToLowerInvariant() : s;
		}

		public static void ByteArrayToDigest128(byte[] B, int Index, ref TMessageDigest128 D)
		{
			D.A = Word(B, Index); D.B = Word(B, Index + 4); D.C = Word(B, Index + 8); D.D = Word(B, Index + 12);
		}

		public static void ByteArrayToDigest160(byte[] B, int Index, ref TMessageDigest160 D)
		{
			D.A = Word(B, Index); D.B = Word(B, Index + 4); D.C = Word(B, Index + 8); D.D = Word(B, Index + 12); D.E = Word(B, Index + 16);
		}

		// ---- strings

		static TElStringConverter FGlobalConverter = new TElPlatformStringConverter();

		public static void SetGlobalConverter(TElStringConverter Converter) { FGlobalConverter = Converter; }

		/// <summary>One byte per char, keeping the low 8 bits.</summary>
		public static byte[] BytesOfString(string S)
		{
			if (string.IsNullOrEmpty(S)) return EmptyBuffer;
			byte[] r = new byte[S.Length];
			for (int i = 0; i < S.Length; i++) r[i] = (byte)S[i];
			return r;
		}

		public static string StringOfBytes(byte[] B)
		{
			return B == null ? "" : StringOfBytes(B, 0, B.Length);
		}

		public static string StringOfBytes(byte[] B, int StartIndex, int Count)
		{
			if (B == null || Count <= 0) return "";
			char[] c = new char[Count];
			for (int i = 0; i < Count; i++) c[i] = (char)B[StartIndex + i];
			return new string(c);
		}

		public static char[] ByteArrayToCharArray(byte[] B)
		{
			return StringOfBytes(B).ToCharArray();
		}

		public static string WideStringOf(byte[] B) { return WideStrToStr(B); }

		public static byte[] StrToUTF8(string S) { return FGlobalConverter.StrToUtf8(S); }

		public static string UTF8ToStr(byte[] B) { return FGlobalConverter.Utf8ToStr(B); }

		public static byte[] StrToWideStr(string S) { return FGlobalConverter.StrToWideStr(S); }

		public static string WideStrToStr(byte[] B) { return FGlobalConverter.WideStrToStr(B); }

		/// <summary>Swaps each byte pair of a UTF-16 buffer.</summary>
		public static byte[] LittleEndianToBigEndianUnicode(byte[] B)
		{
			byte[] r = CloneBuffer(B);
			for (int i = 0; i + 1 < r.Length; i += 2) { byte t = r[i]; r[i] = r[i + 1]; r[i + 1] = t; }
			return r;
		}

		public static byte[] BigEndianToLittleEndianUnicode(byte[] B) { return LittleEndianToBigEndianUnicode(B); }

		/// <summary>Upper-case hex of the bytes.</summary>
		public static string BinaryToString(byte[] B)
		{
			return B == null ? "" : Convert.ToHexString(B);
		}

		public static string IntToHex(long Value, int Digits) { return Value.ToString("X" + Digits); }

		public static string IntToStr(long Value) { return Value.ToString(); }

		public static int StrToInt(string S) { return int.Parse(S.Trim()); }

		public static int StrToIntDef(string S, int Default)
		{
			int v;
			return int.TryParse((S ?? "").Trim(), out v) ? v : Default;
		}

		public static string LowerCase(string S) { return (S ?? "").ToLowerInvariant(); }

		public static string UpperCase(string S) { return (S ?? "").ToUpperInvariant(); }

		public static int CompareStr(string A, string B) { return string.CompareOrdinal(A ?? "", B ?? ""); }

		/// <summary>Delphi Pos: 1-based index of Sub in S, 0 when absent.</summary>
		public static int Pos(string Sub, string S)
		{
			if (string.IsNullOrEmpty(Sub) || S == null) return 0;
			return S.IndexOf(Sub, StringComparison.Ordinal) + 1;
		}

		public static string[] StringSplit(string S, char Separator)
		{
			return (S ?? "").Split(Separator);
		}

		/// <summary>Wildcard match of a file name against a mask with * and ?.</summary>
		public static bool FilenameMatchesMask(string Name, string Mask, bool CaseSensitive)
		{
			string re = "^" + System.Text.RegularExpressions.Regex.Escape(Mask ?? "").Replace("\\*", ".*").Replace("\\?", ".") + "$";
			return System.Text.RegularExpressions.Regex.IsMatch(Name ?? "", re,
				CaseSensitive ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		}

		/// <summary>Host name match against a certificate name, with a leading "*." wildcard for one label.</summary>
		public static bool DomainNameMatchesCertSN(string DomainName, string Match)
		{
			DomainName = (DomainName ?? "").ToLowerInvariant();
			Match = (Match ?? "").ToLowerInvariant();
			if (Match.StartsWith("*."))
			{
				int dot = DomainName.IndexOf('.');
				return dot > 0 && DomainName.Substring(dot) == Match.Substring(1);
			}
			return DomainName == Match;
		}

		// ---- time

		public static int GetTickCount() { return Environment.TickCount; }

		public static uint TickDiff(uint Previous, uint Current) { return unchecked(Current - Previous); }

		static DateTime ParseTime(string S, string[] Formats)
		{
			S = (S ?? "").Trim();
			bool utc = S.EndsWith("Z");
			if (utc) S = S.Substring(0, S.Length - 1);
			int plus = Math.Max(S.LastIndexOf('+'), S.LastIndexOf('-'));
			TimeSpan offset = TimeSpan.Zero;
			if (plus > 0 && S.Length - plus == 5)
			{
				offset = new TimeSpan(int.Parse(S.Substring(plus + 1, 2)), int.Parse(S.Substring(plus + 3, 2)), 0);
				if (S[plus] == '-') offset = -offset;
				S = S.Substring(0, plus);
			}
			DateTime d = DateTime.ParseExact(S, Formats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
			return d - offset;
		}

		public static DateTime UTCTimeToDateTime(string UTCTime)
		{
			return ParseTime(UTCTime, new[] { "yyMMddHHmmss", "yyMMddHHmm" });
		}

		public static DateTime UTCTimeToDateTime(string UTCTime, bool LocalTime)
		{
			DateTime d = UTCTimeToDateTime(UTCTime);
			return LocalTime ? DateTime.SpecifyKind(d, DateTimeKind.Utc).ToLocalTime() : d;
		}

		public static DateTime GeneralizedTimeToDateTime(string Time)
		{
			string s = (Time ?? "").Trim();
			int dot = s.IndexOfAny(new[] { '.', ',' });
			double frac = 0;
			if (dot > 0)
			{
				int end = dot + 1;
				while (end < s.Length && char.IsDigit(s[end])) end++;
				frac = double.Parse("0." + s.Substring(dot + 1, end - dot - 1), System.Globalization.CultureInfo.InvariantCulture);
				s = s.Substring(0, dot) + s.Substring(end);
			}
			return ParseTime(s, new[] { "yyyyMMddHHmmss", "yyyyMMddHHmm", "yyyyMMddHH" }).AddSeconds(frac);
		}

		public static string DateTimeToUTCTime(DateTime Value, bool ConvertToUTC)
		{
			if (ConvertToUTC) Value = Value.ToUniversalTime();
			return Value.ToString("yyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture) + "Z";
		}

		public static string DateTimeToGeneralizedTime(DateTime Value)
		{
			return Value.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture) + "Z";
		}

		// ---- random

		public static void SBRndSeedTime() { }

		public static void SBRndGenerate(byte[] Buffer, int StartIndex, int Count)
		{
			if (Count > 0) RandomNumberGenerator.Fill(new Span<byte>(Buffer, StartIndex, Count));
		}

		/// <summary>A random value below MaxValue (0 when MaxValue is 0).</summary>
		public static uint SBRndGenerate(uint MaxValue)
		{
			return MaxValue == 0 ? 0 : (uint)RandomNumberGenerator.GetInt32(int.MaxValue) % MaxValue;
		}

		/// <summary>Fills A with Bytes random bytes.</summary>
		public static void SBRndGenerateLInt(TLInt A, int Bytes)
		{
			byte[] b = new byte[Bytes];
			RandomNumberGenerator.Fill(b);
			TLInt t = A;
			PointerToLInt(ref t, b, 0, Bytes);
		}

		// ---- global objects

		static readonly System.Collections.ArrayList FGlobalObjects = new System.Collections.ArrayList();

		/// <summary>Keeps an object the unit owns until the process ends.</summary>
		public static void RegisterGlobalObject(object Obj)
		{
			lock (FGlobalObjects) FGlobalObjects.Add(Obj);
		}
	}
}

namespace SBUtils
{
	public partial class __Global
	{
		/// <summary>Whether two one-byte-per-char strings are equal, ignoring ASCII case.</summary>
		public static bool CompareAnsiStr(byte[] A, byte[] B)
		{
			return string.Equals(StringOfBytes(A), StringOfBytes(B), StringComparison.OrdinalIgnoreCase);
		}
	}
}
