/*
 * Buffers bytes between charset converters and streams, gives in-memory streams over byte arrays
 * and strings, and keeps a registry of charset classes with shared conversion constants.
 * TPlConvBuffer sits in front of a Stream. GetByte pulls bytes into fData on demand, so a caller
 * can read ahead, test a byte sequence with CheckString, and step back with ReturnByte or
 * ReturnBytes. On output, Put and PutByte append at the cursor and Flush hands the held bytes to a
 * stream. TPlISO_8859_1's static constructor adds its metaclass to CharsetsList, and
 * SBChSConvCharsets.__Global.Initialize runs such constructors for every TPlCharset subclass in
 * the assembly. RegisterCharsetLibrary then passes each registered class to a callback.
 */
namespace SBChSConv
{
using System;
using System.Net.Sockets;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using SBUtils;


#region TPlConvBuffer

/// <summary>
/// fData holds the bytes, fSize counts how many of them are valid, and fPosition is the shared read
/// and write cursor. Reading and writing both move fPosition.
/// </summary>
public class TPlConvBuffer : SBChSConvBase.IPlConvBuffer {
	private byte[] fData;
	private int fPosition;
	private int fSize;
	/// <summary>
	/// Drops bytes already consumed and keeps the unread tail. For example, with fSize 10 and
	/// fPosition 4, six bytes move to index 0, fSize becomes 6 and the cursor becomes 0.
	/// </summary>
	protected void Clear()
	{
		if (fSize == fPosition) {
			// AllFlushed
			fSize = 0;
			fPosition = 0;
		} else {
			Array.Copy(fData, fPosition, fData, 0, fSize - fPosition);
			fSize = (int)(fSize - fPosition);
			fPosition = 0;
		}
	}
	void SBChSConvBase.IPlConvBuffer.Clear() { Clear(); }
	/// <summary>
	/// Rewinds the cursor but keeps every held byte, so the following GetByte calls replay them
	/// before reading the stream again.
	/// </summary>
	protected void Restart()
	{
		fPosition = 0;
	}
	void SBChSConvBase.IPlConvBuffer.Restart() { Restart(); }
	/// <summary>
	/// Returns false and leaves the cursor where it was when K is zero or less, as for a null or
	/// empty Str or a Shift at or past its length. With Str of length 3 and Shift 1, K is 2: buffer
	/// bytes at SavePos and SavePos+1 are compared with Str[1] and Str[2], and on a match the
	/// cursor advances by 2.
	/// </summary>
	public bool CheckString(System.IO.Stream Stream, byte[] Str, [DefaultParameterValue(0)] int Shift)
	{
		int i, K;
		int SavePos = fPosition;
		byte[] B = Str;
		int A;
		if (Str != null) A = B.Length; else {
			A = 0;
		}
		K = A - Shift;
		TSBBoolean Exists = default(TSBBoolean);
		bool Result = K > 0;
		// Fills the buffer from the stream until at least K bytes are held from SavePos onward.
		while (Result && fSize - SavePos < K) {
			// While the cursor is below fSize this walks over held bytes; only reads past fSize
			// grow the buffer. The cursor it leaves behind is overwritten after the comparison.
			GetByte(Stream, ref Exists);
			Result = (bool)Exists;
		}
		if (Result) {
			i = 0;
			while (Result && i < K) {
				// The byte from the buffer at SavePos+i is compared with the byte from Str at
				// i+Shift. Shift lets a caller match against a later part of Str. The first K
				// buffered bytes are compared, where K is the length of Str less Shift.
				Result = fData[i + SavePos] == Str[i + Shift];
				i++;
			}
		}
		if (Result) fPosition = SavePos + K;
		else fPosition = SavePos;
		return Result;
	}
	/// <summary>
	/// Serves the byte at the cursor when one is held. Otherwise it reads one byte from Stream,
	/// appends it and advances. Storage grows in steps of 8 bytes: when fSize reaches 9, fData is
	/// set to length (9+7)&amp;-8 = 16. At end of stream Exists becomes false, 0 is returned and
	/// nothing changes.
	/// </summary>
	public byte GetByte(System.IO.Stream Stream, ref TSBBoolean Exists)
	{
		byte Result;
		int num;
		if (fSize > 0 && fPosition < fSize) {
			Exists = (TSBBoolean)true;
			Result = fData[fPosition];
			fPosition++;
		} else {
			num = Stream.ReadByte();
			if (num >= 0) {
				Exists = (TSBBoolean)true;
				Result = (byte)num;
				fSize++;
				byte[] A = fData;
				int B;
				if (A != null) B = A.Length; else {
					B = 0;
				}
				if (B < fSize) __Global.SetLength(ref fData, (int)((fSize + 7) & -8));
				fData[fPosition] = Result;
				fPosition++;
			} else {
				Exists = (TSBBoolean)false;
				Result = 0;
			}
		}
		return Result;
	}
	/// <summary>
	/// Reads two bytes low byte first, so 0x34 then 0x12 gives 0x1234. If the second byte is
	/// missing, Exists is false, Result keeps only the first byte, and the cursor steps back so
	/// that byte can be read again.
	/// </summary>
	public ushort GetWide(System.IO.Stream Stream, ref TSBBoolean Exists)
	{
		ushort Result;
		Result = GetByte(Stream, ref Exists);
		if ((bool)Exists) {
			Result = (ushort)((GetByte(Stream, ref Exists) << 8) | Result);
			if (!(bool)Exists) ReturnByte();
		}
		return Result;
	}
	/// <summary>
	/// Combines two GetWide values, low half first, so the bytes 78 56 34 12 give 0x12345678.
	/// </summary>
	public uint GetLong(System.IO.Stream Stream, ref TSBBoolean Exists)
	{
		uint Result;
		Result = GetWide(Stream, ref Exists);
		if ((bool)Exists) {
			Result = (uint)(GetWide(Stream, ref Exists) << 16) | Result;
			// Steps back two bytes when the high half is missing. ReturnBytes clamps at zero, so
			// stepping back too far cannot give a negative position.
			if (!(bool)Exists) ReturnBytes(2);
		}
		return Result;
	}
	/// <summary>
	/// Steps the cursor back one, so the next GetByte returns the same held byte.
	/// </summary>
	public void ReturnByte()
	{
		fPosition--;
	}
	/// <summary>
	/// Steps back and overwrites the held byte, so the next GetByte returns Value instead of what
	/// was read.
	/// </summary>
	public void ReturnByte(byte Value)
	{
		fPosition--;
		fData[fPosition] = Value;
	}
	public void ReturnBytes(int Count)
	{
		fPosition -= Count;
		if (fPosition < 0) fPosition = 0;
	}
	/// <summary>
	/// Writes the first fPosition bytes and then empties the buffer. Nothing is written when fSize
	/// is 0. WriteBuffer throws if the stream takes fewer bytes than requested.
	/// </summary>
	public void Flush(System.IO.Stream Stream)
	{
		if (fSize == 0) return;
		SBChSConvBase.TElNativeStreamHelper.WriteBuffer(Stream, fData, 0, fPosition);
		fPosition = 0;
		fSize = 0;
	}
	/// <summary>
	/// Grows fSize by Count, rounds storage up to a multiple of 8, then copies the data in at the
	/// cursor and advances past it.
	/// </summary>
	public void Put(byte[] Data, int Offset, int Count)
	{
		fSize += Count;
		byte[] A = fData;
		int B;
		if (A != null) B = A.Length; else {
			B = 0;
		}
		if (B < fSize) __Global.SetLength(ref fData, (int)((fSize + 7) & -8));
		Array.Copy(Data, Offset, fData, fPosition, Count);
		fPosition += Count;
	}
	public void PutByte(byte Value)
	{
		byte[] A = new byte[1];
		A[0] = Value;
		Put(A, 0, 1);
	}
	/// <summary>
	/// Takes back the last byte written by Put and returns it, shrinking both fSize and the cursor
	/// by one.
	/// </summary>
	public byte RevokeByte()
	{
		byte Result;
		fSize--;
		fPosition--;
		Result = fData[fPosition];
		return Result;
	}
}

#endregion

#region TPlCustomStringStream

/// <summary>
/// Implements an in-memory Stream over fData. Here fSize is the logical length and fPosition the
/// cursor. This base only tracks sizes; subclasses resize fData in internalSetSize before the base
/// updates fSize. Close and Flush do nothing, so the contents outlive them.
/// </summary>
public class TPlCustomStringStream : Stream {
	internal byte[] fData;
	internal int fPosition;
	internal int fSize;
	/// <summary>
	/// Clamps a negative size to 0 and pulls the cursor back when the stream is shortened.
	/// </summary>
	protected virtual void internalSetSize(long NewSize)
	{
		if (NewSize < 0) NewSize = 0;
		fSize = (int)NewSize;
		if (fPosition > fSize) fPosition = fSize;
	}
	public TPlCustomStringStream() : base()
	{
		Clear();
	}
	/// <summary>
	/// Returns 0 when Count is zero or less, when Buffer is null or empty, or when no array is
	/// held. Otherwise it copies the smaller of the remaining bytes and Count: with fSize 10,
	/// cursor 7 and Count 5, three bytes are copied.
	/// </summary>
	public override int Read(byte[] Buffer, int Offset, int Count)
	{
		int Result;
		int BufLen;
		if (Buffer != null) BufLen = Buffer.Length; else {
			BufLen = 0;
		}
		int DataLen;
		if (fData != null) DataLen = fData.Length; else {
			DataLen = 0;
		}
		if (!(Count <= 0 || BufLen == 0 || DataLen == 0)) {
			// Not Empty
			int rslt = fPosition;
			Result = (int)(fSize - rslt);
			if (Result == 0) return Result;
			if (Result > Count) Result = Count;
			Array.Copy(fData, rslt, Buffer, Offset, Result);
			fPosition = fPosition + Result;
		} else {
			Result = 0;
		}
		return Result;
	}
	/// <summary>
	/// A write that runs past the end first extends the length through the virtual internalSetSize,
	/// so a subclass grows fData before the copy. With cursor 8, size 10 and Count 5, the size
	/// becomes 13.
	/// </summary>
	public override void Write(byte[] Buffer, int Offset, int Count)
	{
		if (Count <= 0) return;
		long Pos = fPosition + Count;
		if ((fSize < Pos)) internalSetSize(Pos);
		System.Array.Copy(Buffer as System.Array, Offset, fData as System.Array, fPosition, Count);
		fPosition = (int)Pos;
	}
	public void Clear()
	{
		fData = null;
		fSize = 0;
		fPosition = 0;
	}
	public override void Close()
	{
	}
	public override void Flush()
	{
	}
	public override bool CanRead { get {
		return true;
	}}
	public override bool CanSeek { get {
		return true;
	}}
	public override bool CanWrite { get {
		return true;
	}}
	public override long Length { get {
		return fSize;
	}}
	public override long Position { get {
		return fPosition;
	} set {
		Seek(value, SeekOrigin.Begin);
	}}
	/// <summary>
	/// Any origin other than Begin or Current counts from the end. Seeking past the end grows the
	/// stream to the new cursor.
	/// </summary>
	public override long Seek(long Offset, SeekOrigin Origin)
	{
		switch (Origin)
		{
			case SeekOrigin.Begin: {
				fPosition = (int)(Offset);
				break;
			}
			case SeekOrigin.Current: {
				fPosition = (int)(fPosition + Offset);
				break;
			}
			default: {
				fPosition = (int)(fSize + Offset);  // SeekEnd
				break;
			}
		}
		if ((fPosition > fSize)) internalSetSize(fPosition);
		return fPosition;
	}
	public override void SetLength(long Value)
	{
		this.internalSetSize(Value);
	}
}

#endregion

#region TPlAnsiStringStream

public class TPlAnsiStringStream : TPlCustomStringStream {
	/// <summary>
	/// Returns the internal array itself, not a copy, so changes made through it show in the
	/// stream.
	/// </summary>
	protected byte[] GetData()
	{
		byte[] Result;
		Result = fData;
		return Result;
	}
	/// <summary>
	/// Adopts Value as the whole content, with the length taken from the array and the cursor set
	/// to 0; null gives an empty stream.
	/// </summary>
	protected void SetData(byte[] Value)
	{
		fData = Value;
		fPosition = 0;
		byte[] A = fData;
		int B;
		if (A != null) B = A.Length; else {
			B = 0;
		}
		this.fSize = B;
	}
	/// <summary>
	/// Resizes fData to exactly NewSize before the base updates fSize. Write depends on this order
	/// to copy into room that already exists.
	/// </summary>
	protected override void internalSetSize(long NewSize)
	{
		if (NewSize < 0) NewSize = 0;
		__Global.SetLength(ref fData, (int)NewSize);
		base.internalSetSize(NewSize);
	}
	public byte[] Data { get {
		return GetData();
	} set {
		SetData(value);
	}}
}

#endregion

#region TPlWideStringStream

public class TPlWideStringStream : TPlCustomStringStream {
	protected string GetData()
	{
		string Result;
		// Converts the whole of fData into a string with WideStringOf.
		Result = __Global.WideStringOf(fData);
		return Result;
	}
	protected void SetData(string Value)
	{
		// Stores Value as the bytes from WideBytesOf and starts reading from the beginning.
		fData = __Global.WideBytesOf(Value);
		fPosition = 0;
		byte[] A = fData;
		int B;
		if (A != null) B = A.Length; else {
			B = 0;
		}
		this.fSize = B;
	}
	protected override void internalSetSize(long NewSize)
	{
		if (NewSize < 0) NewSize = 0;
		// Rounds up to an even byte count, so 5 becomes 6 and 4 stays 4. The length then always
		// covers whole two-byte units.
		NewSize = ((NewSize + 1) / 2) * 2;
		__Global.SetLength(ref fData, (int)NewSize);
		base.internalSetSize(NewSize);
	}
	public string Data { get {
		return GetData();
	} set {
		SetData(value);
	}}
}

#endregion

} // namespace SBChSConv
namespace SBChSConvBase
{

using System;
using System.Net.Sockets;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using SBUtils;

#region SBChSConvBase.Init

public partial class __Global {
	/// <summary>
	/// Holds 256 bits, all false.
	/// </summary>
	public static readonly BitArray cNilPrefixes = new BitArray(256, false);
	/// <summary>
	/// A conversion table with zero counts and no page or byte arrays.
	/// </summary>
	public static readonly TPlConversionTable cNilConvTable = new TPlConversionTable(0, 0, null, 0, null);
	public static TCriticalSection BackGeneratorLock = new TCriticalSection();
	public static readonly byte[] cNilHiBytes = new byte[0];
	internal static SBUtils.ArrayList CharsetsList = new SBUtils.ArrayList();
	/// <summary>
	/// FinalizeCharsets sets this back to null.
	/// </summary>
	internal static HashTable ConversionTablesHashTable;
	internal static TBufferTypeConst ASCIIAdditionalFromUCS = (TBufferTypeConst)"\u00A0\u0000 \u00A1\u0000!\u00A2\u0000c\u00A4\u0000$\u00A5\u0000Y\u00A6\u0000|\u00A9\u0000C\u00AA\u0000a\u00AB\u0000<\u00AD\u0000-\u00AE\u0000R\u00B2\u00002\u00B3\u00003\u00B7\u0000.\u00B8\u0000,\u00B9\u00001\u00BA\u0000o\u00BB\u0000>\u00C0\u0000A\u00C1\u0000A\u00C2\u0000A\u00C3\u0000A\u00C4\u0000A\u00C5\u0000A\u00C6\u0000A\u00C7\u0000C\u00C8\u0000E\u00C9\u0000E\u00CA\u0000E\u00CB\u0000E\u00CC\u0000I\u00CD\u0000I\u00CE\u0000I\u00CF\u0000I\u00D0\u0000D\u00D1\u0000N\u00D2\u0000O\u00D3\u0000O\u00D4\u0000O\u00D5\u0000O\u00D6\u0000O\u00D8\u0000O\u00D9\u0000U\u00DA\u0000U\u00DB\u0000U\u00DC\u0000U\u00DD\u0000Y\u00E0\u0000a\u00E1\u0000a\u00E2\u0000a\u00E3\u0000a\u00E4\u0000a\u00E5\u0000a\u00E6\u0000a\u00E7\u0000c\u00E8\u0000e\u00E9\u0000e\u00EA\u0000e\u00EB\u0000e\u00EC\u0000i\u00ED\u0000i\u00EE\u0000i\u00EF\u0000i\u00F1\u0000n\u00F2\u0000o\u00F3\u0000o\u00F4\u0000o\u00F5\u0000o\u00F6\u0000o\u00F8\u0000o\u00F9\u0000u\u00FA\u0000u\u00FB\u0000u\u00FC\u0000u\u00FD\u0000y\u00FF\u0000y\u0000\u0001A\u0001\u0001a\u0002\u0001A\u0003\u0001a\u0004\u0001A\u0005\u0001a\u0006\u0001C\u0007\u0001c\u0008\u0001C\u0009\u0001c\u000A\u0001C\u000B\u0001c\u000C\u0001C\u000D\u0001c\u000E\u0001D\u000F\u0001d\u0010\u0001D\u0011\u0001d\u0012\u0001E\u0013\u0001e\u0014\u0001E\u0015\u0001e\u0016\u0001E\u0017\u0001e\u0018\u0001E\u0019\u0001e\u001A\u0001E\u001B\u0001e\u001C\u0001G\u001D\u0001g\u001E\u0001G\u001F\u0001g \u0001G!\u0001g\"\u0001G#\u0001g$\u0001H%\u0001h&\u0001H'\u0001h(\u0001I)\u0001i*\u0001I+\u0001i,\u0001I-\u0001i.\u0001I/\u0001i0\u0001I1\u0001i4\u0001J5\u0001j6\u0001K7\u0001k9\u0001L:\u0001l;\u0001L<\u0001l=\u0001L>\u0001lA\u0001LB\u0001lC\u0001ND\u0001nE\u0001NF\u0001nG\u0001NH\u0001nL\u0001OM\u0001oN\u0001OO\u0001oP\u0001OQ\u0001oR\u0001OS\u0001oT\u0001RU\u0001rV\u0001RW\u0001rX\u0001RY\u0001rZ\u0001S[\u0001s\\\u0001S]\u0001s^\u0001S_\u0001s`\u0001Sa\u0001sb\u0001Tc\u0001td\u0001Te\u0001tf\u0001Tg\u0001th\u0001Ui\u0001uj\u0001Uk\u0001ul\u0001Um\u0001un\u0001Uo\u0001up\u0001Uq\u0001ur\u0001Us\u0001ut\u0001Wu\u0001wv\u0001Yw\u0001yx\u0001Yy\u0001Zz\u0001z{\u0001Z|\u0001z}\u0001Z~\u0001z\u0080\u0001b\u0089\u0001D\u0091\u0001F\u0092\u0001f\u0097\u0001I\u009A\u0001l\u009F\u0001O\u00A0\u0001O\u00A1\u0001o\u00AB\u0001t\u00AE\u0001T\u00AF\u0001U\u00B0\u0001u\u00B6\u0001z\u00CD\u0001A\u00CE\u0001a\u00CF\u0001I\u00D0\u0001i\u00D1\u0001O\u00D2\u0001o\u00D3\u0001U\u00D4\u0001u\u00D5\u0001U\u00D6\u0001u\u00D7\u0001U\u00D8\u0001u\u00D9\u0001U\u00DA\u0001u\u00DB\u0001U\u00DC\u0001u\u00DE\u0001A\u00DF\u0001a\u00E4\u0001G\u00E5\u0001g\u00E6\u0001G\u00E7\u0001g\u00E8\u0001K\u00E9\u0001k\u00EA\u0001O\u00EB\u0001o\u00EC\u0001O\u00ED\u0001o\u00F0\u0001ja\u0002g\u00B9\u0002'\u00BA\u0002\"\u00BC\u0002'\u00C4\u0002^\u00C6\u0002^\u00C8\u0002'\u00CB\u0002`\u00CD\u0002_\u00DC\u0002~\u0000\u0003`\u0002\u0003^\u0003\u0003~\u000E\u0003\"1\u0003_2\u0003_\u0000  \u0001  \u0002  \u0003  \u0004  \u0005  \u0006  \u0010 -\u0011 -\u0013 -\u0014 -\u0018 '\u0019 '\u001A ,\u001C \"\u001D \"\u001E \"\" .& .2 '5 `9 <: >\"!T\u0001\u00FF!\u0002\u00FF\"\u0003\u00FF#\u0004\u00FF$\u0005\u00FF%\u0006\u00FF&\u0007\u00FF'\u0008\u00FF(\u0009\u00FF)\u000A\u00FF*\u000B\u00FF+\u000C\u00FF,\u000D\u00FF-\u000E\u00FF.\u000F\u00FF/\u0010\u00FF0\u0011\u00FF1\u0012\u00FF2\u0013\u00FF3\u0014\u00FF4\u0015\u00FF5\u0016\u00FF6\u0017\u00FF7\u0018\u00FF8\u0019\u00FF9\u001A\u00FF:\u001B\u00FF;\u001C\u00FF<\u001D\u00FF=\u001E\u00FF> \u00FF@!\u00FFA\"\u00FFB#\u00FFC$\u00FFD%\u00FFE&\u00FFF'\u00FFG(\u00FFH)\u00FFI*\u00FFJ+\u00FFK,\u00FFL-\u00FFM.\u00FFN/\u00FFO0\u00FFP1\u00FFQ2\u00FFR3\u00FFS4\u00FFT5\u00FFU6\u00FFV7\u00FFW8\u00FFX9\u00FFY:\u00FFZ;\u00FF[<\u00FF\\=\u00FF]>\u00FF^?\u00FF_@\u00FF`A\u00FFaB\u00FFbC\u00FFcD\u00FFdE\u00FFeF\u00FFfG\u00FFgH\u00FFhI\u00FFiJ\u00FFjK\u00FFkL\u00FFlM\u00FFmN\u00FFnO\u00FFoP\u00FFpQ\u00FFqR\u00FFrS\u00FFsT\u00FFtU\u00FFuV\u00FFvW\u00FFwX\u00FFxY\u00FFyZ\u00FFz[\u00FF{\\\u00FF|]\u00FF}^\u00FF~";
	internal static readonly TPlConversionTable ISO_8859_1ConversionTable = new TPlConversionTable(255, 0, null, 0, null);
	/// <summary>
	/// Equals 0x110000, the number of Unicode code points.
	/// </summary>
	public const int UCS_Count = 1114112;
	public const int UCSCharByteOrderLE32 = 0xFEFF;
	/// <summary>
	/// The byte order mark U+FEFF read as a 32-bit value in the opposite byte order.
	/// </summary>
	public const uint UCSCharByteOrderBE32 = 0xFFFE0000;
	public const int UCSCharByteOrderLE16 = 0xFEFF;
	public const int UCSCharByteOrderBE16 = 0xFFFE;
	public const int UCSCharIgnore = 0xFFFF;
	/// <summary>
	/// U+FFFD is the Unicode replacement character.
	/// </summary>
	public const int UCSCharIllegal = 0xFFFD;
	/// <summary>
	/// Each to-multibyte entry is two bytes: the page at offset 0 and the char at offset 1, the
	/// same order as the fields of TPlUCSToMultiByteItem.
	/// </summary>
	internal const int cToMultiByteSize = 2;
	internal const int cToMultiByte_Page_Offset = 0;
	internal const int cToMultiByte_Char_Offset = 1;
}

#region RegisterCharset

public partial class __Global {
	/// <summary>
	/// Registering a class that is already in the list does nothing, so repeated static constructor
	/// runs add no duplicates.
	/// </summary>
	public static void RegisterCharset(TPlCharset.MetaClass CharsetClass)
	{
		if (CharsetsList.IndexOf(CharsetClass) >= 0) return;
		CharsetsList.Add(CharsetClass);
	}
}

#endregion

#region RegisterCharsetLibrary

public partial class __Global {
	/// <summary>
	/// Builds an instance with NoInit true for each registered class only to read its category,
	/// description and aliases. It passes CreateCharset as the factory the callback can use later.
	/// </summary>
	public static void RegisterCharsetLibrary(TCharsetLibraryRegProc RegistrationProc)
	{
		int i;
		TPlCharset CS;
		int stop = CharsetsList.Count - 1;
		for (i = 0; i <= stop; i++) {
			CS = (TPlCharset)((TPlCharset.MetaClass)CharsetsList[i]).@new(true);
			RegistrationProc(CS.GetCategory(), CS.GetDescription(), CS.GetAliases(), (TPlCharset.MetaClass)CharsetsList[i], CreateCharset);
		}
	}
}

#endregion

#region UnregisterCharset

public partial class __Global {
	/// <summary>
	/// Finalizes a fresh instance of the class before removing it. A class that was never
	/// registered is ignored.
	/// </summary>
	public static void UnregisterCharset(TPlCharset.MetaClass CharsetClass)
	{
		int i;
		TPlCharset CS;
		i = CharsetsList.IndexOf(CharsetClass);
		if (i >= 0) {
			CS = (TPlCharset)((TPlCharset.MetaClass)CharsetsList[i]).@new(false);
			CS.FinalizeCharset();
			CharsetsList.RemoveAt(i);
		}
	}
}

#endregion

#region AbstractError

public partial class __Global {
	/// <summary>
	/// Always throws, naming the class and method in the message.
	/// </summary>
	public static void AbstractError(string ClassName, string Method)
	{
		throw new Exception(string.Format("Abstract Error: not implemented method \"{0}.{1}\"", ClassName, Method));
	}
}

#endregion

#region CreateCharset

public partial class __Global {
	/// <summary>
	/// A null handle gives null; otherwise the parameterless constructor runs through the
	/// metaclass.
	/// </summary>
	internal static IPlCharset CreateCharset(TPlCharset.MetaClass Handle)
	{
		IPlCharset Result;
		Result = (Handle != null) ? (TPlCharset)Handle.@new() : null;
		return Result;
	}
}

#endregion

#region FinalizeCharsets

public partial class __Global {
	/// <summary>
	/// Calls FinalizeCharset on an instance of every registered class but leaves the list itself in
	/// place.
	/// </summary>
	internal static void FinalizeCharsets()
	{
		int i;
		TPlCharset CS;
		int stop = CharsetsList.Count - 1;
		for (i = 0; i <= stop; i++) {
			CS = (TPlCharset)((TPlCharset.MetaClass)CharsetsList[i]).@new(false);
			CS.FinalizeCharset();
		}
		if (ConversionTablesHashTable != null) ConversionTablesHashTable = null;
	}
}

#endregion

#region Initialization

public class Unit : __Global {
}

public partial class __Global {
	/// <summary>
	/// Forces the static fields of __Global to be initialized.
	/// </summary>
	public static void Initialize() { RuntimeHelpers.RunClassConstructor(typeof(__Global).TypeHandle); }
}

#endregion

#region Finalization

#endregion

#endregion

#region TPlISO_8859_1

public class TPlISO_8859_1 : TPlASCII {
	/// <summary>
	/// Registers the metaclass the first time the type is initialized, which
	/// SBChSConvCharsets.__Global.Initialize triggers.
	/// </summary>
	static TPlISO_8859_1() { __Global.RegisterCharset(MetaClass.Instance); }
	
	public class MetaClass : TPlASCII.MetaClass {
		protected internal MetaClass() : base() { }
		public static MetaClass Instance { get {
			return instance;
		}}
		internal static readonly MetaClass instance = new MetaClass();
		public override Type ActualType { get {
			return typeof(TPlISO_8859_1);
		}}
		public override object @new(bool NoInit)
		{
			return new TPlISO_8859_1(NoInit);
		}
		public override object @new(int Shift)
		{
			return new TPlISO_8859_1(Shift);
		}
		public override object @new()
		{
			return new TPlISO_8859_1();
		}
	}

	protected internal override string GetAliases()
	{
		// A comma-separated list with no spaces.
		return "iso-8859-1,cp819,ibm819,iso_8859-1,iso_8859-1:1987,iso8859-1,iso-ir-100,iso-ir-6,latin1,l1,csisolatin1,x-ansi,28591";
	}
	public override string GetCategory()
	{
		return "Western European";
	}
	public override string GetDescription()
	{
		return "Western European (ISO-8859-1)";
	}
	public override TPlCharset.MetaClass GetMetaClass()
	{
		return MetaClass.Instance;
	}
	public TPlISO_8859_1() : base() {}
	public TPlISO_8859_1(int Shift) : base(Shift) {}
	public TPlISO_8859_1(bool NoInit) : base(NoInit) {}
}

#endregion

#region TPlConversionPage

public struct TPlConversionPage
{
	public ushort[] Chars;
	public byte[] HiBytes;
	public BitArray Prefixes;
	public byte CharsLoIndex;
	public byte CharsHiIndex;
	public byte PriorPageIndex;
	public byte PriorPageChar;
	public TPlConversionPage(ushort[] aChars, byte[] aHiBytes, BitArray aPrefixes, byte aCharsLoIndex, byte aCharsHiIndex, byte aPriorPageIndex, byte aPriorPageChar) {
		Chars = aChars;
		HiBytes = aHiBytes;
		Prefixes = aPrefixes;
		CharsLoIndex = aCharsLoIndex;
		CharsHiIndex = aCharsHiIndex;
		PriorPageIndex = aPriorPageIndex;
		PriorPageChar = aPriorPageChar;
	}
}

#endregion

#region TPlUCSToMultiByteItem

public struct TPlUCSToMultiByteItem
{
	public byte Page;
	public byte Char;
}

#endregion

#region TPlConversionTable

public struct TPlConversionTable
{
	public int MaxDirectMapped;
	public int PagesCount;
	public TPlConversionPage[] Pages;
	public uint BackItemsCount;
	public byte[] ToSingleByte;
	public TPlConversionTable(int aMaxDirectMapped, int aPagesCount, TPlConversionPage[] aPages, uint aBackItemsCount, byte[] aToSingleByte) {
		MaxDirectMapped = aMaxDirectMapped;
		PagesCount = aPagesCount;
		Pages = aPages;
		BackItemsCount = aBackItemsCount;
		ToSingleByte = aToSingleByte;
	}
}

#endregion

#region TCriticalSection

/// <summary>
/// Locks on the instance itself. Each Enter must be matched by a Leave on the same thread, because
/// Monitor.Exit throws for a thread that does not own the lock.
/// </summary>
public class TCriticalSection
{
	public TCriticalSection() {}
	public void Enter()
	{
		System.Threading.Monitor.Enter(this);
	}
	public void Leave()
	{
		System.Threading.Monitor.Exit(this);
	}
}

#endregion

#region TResourceGarbageCollector

public struct THashItem
{
	public object fDataRef;
	public int fLockCount;
	public DateTime fUnLockedTime;
}
	
/// <summary>
/// Runs a background thread that invokes every attached handler, passing the collector, until
/// Dispose sets fTerminated.
/// </summary>
public class TResourceGarbageCollector : IDisposable
{
	protected DateTime fZeroSystemTime;
	protected TOnResourceGarbageCollector fOnResourceGarbageCollector;
	protected System.Threading.Thread fGarbageThread;
	protected uint fTimeout;
	protected bool fTerminated;
	/// <summary>
	/// Any exception in a pass is swallowed and the loop starts again. That includes the one
	/// GetInvocationList raises when no handler is attached.
	/// </summary>
	protected void ThreadProc()
	{
		int i;
		Delegate[] List;
		while (!fTerminated) {
			try {
				List = fOnResourceGarbageCollector.GetInvocationList();
				int Count;
				if (List != null) Count = List.Length; else {
					Count = 0;
				}
				for (i = 0; i < Count; i++) {
					List[i].DynamicInvoke(new object[] { this });
					if (fTerminated) break;
				}
			} catch {
			}
		}
	}
	public event TOnResourceGarbageCollector OnResourceGarbageCollector {
		add {
			fOnResourceGarbageCollector = (TOnResourceGarbageCollector)Delegate.Combine(fOnResourceGarbageCollector, value);
		}
		remove {
			fOnResourceGarbageCollector = (TOnResourceGarbageCollector)Delegate.Remove(fOnResourceGarbageCollector, value);
		}
	}
	public TResourceGarbageCollector() : base()
	{
		fTimeout = 1020000; // (60 * 1000 * 17)
		fZeroSystemTime = DateTime.Now;
	}
	/// <summary>
	/// Starts the thread only when none exists and the timeout is not zero; fTimeout is unsigned,
	/// so &lt;= 0 only matches 0.
	/// </summary>
	public void Activate()
	{
		if (fTimeout <= 0) return;
		if (fGarbageThread == null) {
			fGarbageThread = new System.Threading.Thread(ThreadProc);
			fGarbageThread.Start();
		}
	}
	/// <summary>
	/// Waits with no time limit for the thread to end, then clears fTerminated so a later Activate
	/// can start a new thread.
	/// </summary>
	public void Dispose()
	{
		object tmp;
		if (fGarbageThread != null) {
			fTerminated = true;
			if (fGarbageThread.IsAlive) fGarbageThread.Join(-1);
			tmp = fGarbageThread;
			SBUtils.__Global.FreeAndNil(ref tmp);
			fGarbageThread = (System.Threading.Thread)tmp;
			fTerminated = false;
		}
	}
	public uint TimeOut {
		get {
			return fTimeout;
		}
		// With a running thread, setting 0 stops it and a smaller value restarts it; a larger
		// value leaves it running.
		set {
			uint prev = fTimeout;
			fTimeout = value;
			if (fGarbageThread != null) if (fTimeout <= 0) {
				Dispose();
			} else if (fTimeout < prev) {
				Dispose();
				Activate();
			}
		}
	}
}

#endregion

#region HashTable

/// <summary>
/// A string list kept sorted from construction.
/// </summary>
public class HashTable : SBStringList.TElStringList {
	public HashTable()
	{
		Sorted = true;
	}
}

#endregion

#region TElNativeStreamHelper

public class TElNativeStreamHelper
{
	protected static long GetSize(System.IO.Stream Stream)
	{
		return Stream.Length;
	}
	protected static void SetSize(System.IO.Stream Stream, long NewSize)
	{
		Stream.SetLength(NewSize);
	}
	/// <summary>
	/// Counts the bytes written from the change in Position, so the stream must report Position.
	/// </summary>
	public static int WriteEx(System.IO.Stream Stream, byte[] Buffer, int Offset, int Count)
	{
		long OldPos = Stream.Position;
		Stream.Write(Buffer, Offset, Count);
		return (int)(Stream.Position - OldPos);
	}
	/// <summary>
	/// Throws when a non-empty write moves Position by anything other than Count.
	/// </summary>
	public static void WriteBuffer(System.IO.Stream Stream, byte[] Buffer, int Offset, int Count)
	{
		if (Count > 0 && WriteEx(Stream, Buffer, Offset, Count) != Count) throw new Exception("Stream write error");
	}
	public static void ReadBuffer(System.IO.Stream Stream, byte[] Buffer, int Offset, int Count)
	{
		// Reads until every requested byte has arrived. The end of the stream before that throws.
		while (Count > 0) {
			int Read = Stream.Read(Buffer, Offset, Count);
			if (Read <= 0) throw new Exception("Stream read error");
			Offset += Read;
			Count -= Read;
		}
	}
	public static void ReadBuffer(System.IO.Stream Stream, byte[] Buffer, int Count)
	{
		ReadBuffer(Stream, Buffer, 0, Count);
	}
}

#endregion

} // SBChSConvBase
namespace SBChSConvCharsets
{

using System;
using System.Net.Sockets;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using SBUtils;

#region Initialization

public class __Global {
	/// <summary>
	/// Runs once per process because of bIsInit. It scans the executing assembly and runs the
	/// static constructor of every TPlCharset subclass, which is where classes such as
	/// TPlISO_8859_1 register themselves.
	/// </summary>
	public static void Initialize()
	{
		if (bIsInit) return;
		bIsInit = true;
		Type[] ts = Assembly.GetExecutingAssembly().GetTypes();
		Type Unit_Type;
		if (ts != null) {
			for (int i = 0; i < ts.Length; i++) {
				Unit_Type = ts[i];
				if (Unit_Type.IsClass && Unit_Type.IsSubclassOf(typeof(SBChSConvBase.TPlCharset))) RuntimeHelpers.RunClassConstructor(Unit_Type.TypeHandle);
			}
		}
	}
	internal static bool bIsInit = false;
}

public class Unit : __Global {
}

#endregion

#region Finalization

#endregion
} // SBChSConvCharsets
namespace SBChSConvConsts
{

using System;
using System.Net.Sockets;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using SBUtils;

#region Initialization

public class __Global {
}

public class Unit : __Global {
}

#endregion

#region Finalization

#endregion
} // SBChSConvConsts
