/*
 * Parses BER-encoded ASN.1 into a tree of child tags and writes the tree back out, either to a
 * byte array or to a stream. A load creates a TElASN1Parser and hooks the read, skip, tag-header
 * and tag handlers to it, then lets the parser drive them. The header handler records the header
 * length, the tag handler builds a child under the current parent, and the read and skip handlers
 * feed bytes while advancing FCurrBufferIndex. A definite-length constructed child is filled by a
 * nested load over its own contents, while an indefinite-length one is pushed on FStack until
 * end-of-contents pops it. Saving measures the children first, then writes the header, the
 * children and any terminator.
 */
namespace SBASN1Tree
{

/// <summary>
/// Represents a constrained ASN.1 tag
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class TElASN1ConstrainedTag
    : TElASN1CustomTag
{
/// <summary>
/// Child tags in encoding order; each entry is a TElASN1ConstrainedTag or a TElASN1SimpleTag
/// created by AddField.
/// </summary>
protected internal SBUtils.ArrayList FList;
/// <summary>
/// Open indefinite-length constructed tags during a parse. The last entry is the parent for new
/// tags, and an end-of-contents event pops it.
/// </summary>
protected internal SBUtils.ArrayList FStack;
    
 /// <summary>
 /// Private copy of the input for buffer loads. It is replaced by SBUtils.__Global.EmptyBuffer once
 /// parsing ends.
 /// </summary>
 protected internal byte[] FBuffer;
 /// <summary>
 /// Read position. For buffer loads it is an index into FBuffer; for stream loads it is an absolute
 /// stream position that starts at the stream's Position.
 /// </summary>
 protected internal long FCurrBufferIndex;
 /// <summary>
 /// Single-load mode. FDataProcessed turns true once the first top-level element is complete, and
 /// FSizeLeft then counts the bytes the parser may still read or skip before the read and skip
 /// handlers start returning 0.
 /// </summary>
 protected internal bool FSingleLoad;
 protected internal bool FDataProcessed;
 protected internal long FSizeLeft;
 /// <summary>
 /// Header length of the most recent tag, set by HandleASN1TagHeader just before the parser raises
 /// the tag event that uses it.
 /// </summary>
 protected internal int FLastHeaderLen;
 protected internal System.IO.Stream FInputStream;
 /// <summary>
 /// Absolute stream position that reads and skips may not pass.
 /// </summary>
 protected internal long FMaxStreamPos;
 protected internal int FMaxSimpleTagLength;
 protected internal TSBASN1StreamAccess FStreamAccess;
 protected internal void ClearList()
 {
 
FList.Clear();
 }
     
 /// <summary>
 /// Supplies buffer bytes to the parser: at most the requested Size, cut to what is left in
 /// FBuffer. Size is set to the number of bytes actually copied.
 /// </summary>
 protected internal void HandleASN1Read(object Sender, byte[] Buffer, ref int Size)
 {
// Once the single top-level element has been consumed, reporting 0 bytes ends the parse without
// reading past it.
if (((FSingleLoad && FDataProcessed) && (FSizeLeft <= 0)))
{
Size = 0;
return;
}



// Equal sizes go to the else branch, which yields the same count; Size becomes 0 when the buffer
// is exhausted.
if (((long) (Size)) < ((System.Array)FBuffer).Length - (long)(FCurrBufferIndex))
{
SBUtils.__Global.Move(FBuffer, (int) (FCurrBufferIndex), Buffer, 0, Size);
FCurrBufferIndex += Size;
}
else
{
Size = (int) (((System.Array)FBuffer).Length - (long)(FCurrBufferIndex));
SBUtils.__Global.Move(FBuffer, (int) (FCurrBufferIndex), Buffer, 0, Size);
FCurrBufferIndex += Size;
}

// Counts down the content bytes of a single-loaded element that the parser still consumes after
// the tag event.
if (FSingleLoad && FDataProcessed && (FSizeLeft > 0))
FSizeLeft -= Size;
 }

 /// <summary>
 /// Stream counterpart of HandleASN1Read.
 /// </summary>
 protected internal void HandleASN1ReadStream(object Sender, byte[] Buffer, ref int Size)
 {
if (((FSingleLoad && FDataProcessed) && (FSizeLeft <= 0)))
{
Size = 0;
return;
}



// The position is set on every call because nested loads and GetByteFromStream move the shared
// stream.
FInputStream.Position = FCurrBufferIndex;

// Cuts the request at FMaxStreamPos; Stream.Read may still return fewer bytes, and Size reports
// the real count.
Size = (int) (SBUtils.__Global.Min(FMaxStreamPos - FCurrBufferIndex, Size));

Size = FInputStream.Read(Buffer, 0, Size);

FCurrBufferIndex += Size;

if (FSingleLoad && FDataProcessed && (FSizeLeft > 0))
FSizeLeft -= Size;
 }

 /// <summary>
 /// Builds one child for each tag event under the innermost open indefinite-length tag, or under
 /// this tag when FStack is empty. Offsets are derived from FCurrBufferIndex, which at this point
 /// sits just past the header of a constructed tag and just past the contents of a primitive one.
 /// </summary>
 protected internal void HandleASN1Tag(object Sender, short TagType, bool TagConstrained, byte[] Tag, int TagSize, long Size, byte[] Data, int BitRest, ref SBUtils.TSBBoolean Valid)
 {
TElASN1CustomTag NewTag;
TElASN1ConstrainedTag ParentTag;
int I;
byte[] TagValue;
byte LastByte;
byte[] buf;

try
{
	// Type 4 is the parser's end-of-contents signal, raised because RaiseOnEOC is set. Closing the
	// outermost open tag in single mode finishes the element, with nothing left to read.
	if (TagType == 4) /* end of contents */
	{
		if (FStack.Count > 0)
		{
			FStack.RemoveAt(FStack.Count - 1);

			if ((this.FStack.Count == 0) && (this.FSingleLoad))
			{
				this.FDataProcessed = true;
				this.FSizeLeft = 0;
			}
		}
	
		return;
	}

	if (FStack.Count > 0)
	{
		ParentTag = (TElASN1ConstrainedTag) FStack[FStack.Count - 1];
	}
	else
	{
		ParentTag = this;
	}

	if (TagConstrained) /* Constructed tag */
	{
		// Exceeding the depth limit throws; the Load methods catch the exception and report
		// failure.
		if (FDepth >= __Global.G_MaxASN1TreeDepth)
			throw new SBASN1.EElASN1Error("Max ASN.1 tree depth exceeded");

		// Every new child is created at the parent's FDepth plus one, so the limit holds across
		// nested loads.
		NewTag = ParentTag.GetField(ParentTag.AddField(true));
		NewTag.FDepth = FDepth + 1;
		((TElASN1ConstrainedTag) NewTag).FMaxSimpleTagLength = FMaxSimpleTagLength;
		// The class goes in bits 7-6, the constructed flag in bit 5 and the tag number in the low
		// bits. For example, class 2, constructed, number 0 gives 0x80 | 0x20 | 0 = 0xA0.
		NewTag.TagId = (byte)((uint) TagType << 6 | (TagConstrained ? 1U : 0U) << 5 |(uint) (Tag[0]));

		// At this point the contents have not been consumed, so the header starts FLastHeaderLen
		// bytes back.
		NewTag.FTagOffset = FCurrBufferIndex - FLastHeaderLen;

		NewTag.FTagSize = Size + (long)(FLastHeaderLen);
		NewTag.FTagHeaderSize = FLastHeaderLen;
		NewTag.FTagContentSize = Size;

		// In a nested buffer load, offsets are relative to the copied contents. They are made
		// absolute by adding the parent's offset and header size, or the outermost stack entry's
		// offset when the parent has undefined length and shares this parser. Stream offsets are
		// already absolute.
		if (ParentTag != null && FInputStream == null) 
			if (ParentTag.UndefSize) 
				NewTag.FTagOffset = (FStack[0] as TElASN1ConstrainedTag).FTagOffset + NewTag.FTagOffset;
			else
				NewTag.FTagOffset = ParentTag.FTagOffset + ParentTag.FTagHeaderSize + NewTag.FTagOffset;

		// The byte just before FCurrBufferIndex is the last header byte.
		if (FInputStream != null)
			LastByte = GetByteFromStream(FInputStream, FCurrBufferIndex - 1);
		else
			LastByte = FBuffer[(int) (FCurrBufferIndex - 1)];

		// A length octet of 0x80 with Size 0 marks indefinite length, while a definite empty tag
		// ends in 0x00. Such a tag is not loaded here; its contents arrive as further events under
		// it via FStack.
		if (Size == 0 && LastByte == 0x80) /* indefinite length */
		{
			NewTag.FUndefSize = true;
			FStack.Add(NewTag);
		}
		else
			if (FInputStream == null)
			{
                // The contents are copied out and parsed by a nested load into NewTag. NewTag's
                // offset is set first, so its own children can add it.
                buf = new byte[(long) (Size)];
				SBUtils.__Global.Move(FBuffer, (int) (FCurrBufferIndex), buf, 0, (int) (Size));
				NewTag.LoadFromBuffer(buf);
				SBUtils.__Global.Move(buf, 0, FBuffer, (int) (FCurrBufferIndex), (int) (Size));

				// For a top-level tag in single mode, FSizeLeft is the content length. For
				// example, with a 2-byte header and 10 content bytes, the parser reads or skips
				// those 10 bytes and the load returns 12.
				if (FSingleLoad && (FStack.Count == 0))
				{
					FDataProcessed = true;
					FSizeLeft = Size;
				}
			}
			else
			{
				// A zero-length definite tag gets no nested load and keeps no children.
				if (Size > 0)
					NewTag.LoadFromStream(FInputStream, Size);

				if (FSingleLoad && (FStack.Count == 0))
				{
					FDataProcessed = true;
					FSizeLeft = Size;
				}
			}

		Valid = false;
	}
	else /* normal tag */
	{
		if (FDepth >= __Global.G_MaxASN1TreeDepth)
			throw new SBASN1.EElASN1Error("Max ASN.1 tree depth exceeded");

		NewTag = ParentTag.GetField(ParentTag.AddField(false));

		// The contents were already consumed, so the header starts Size plus FLastHeaderLen bytes
		// back.
		NewTag.FTagOffset = FCurrBufferIndex - FLastHeaderLen - Size;
		NewTag.FTagSize = Size + (long)(FLastHeaderLen);
		NewTag.FDepth = FDepth + 1;
		
		// For tag number 3 outside class 2, the offset and size are widened by one byte, and the
		// stored value below gets a leading zero byte to match.
		if (Tag[0] == 3 && TagType != 2)
		{
			/* the leading byte of the content is counted in the tag */
			NewTag.FTagOffset -= 1;
			NewTag.FTagSize += 1;
		}

		if (ParentTag != null && FInputStream == null) 
			if (ParentTag.UndefSize) 
				NewTag.FTagOffset = (FStack[0] as TElASN1ConstrainedTag).FTagOffset + NewTag.FTagOffset;
			else
				NewTag.FTagOffset = ParentTag.FTagOffset + ParentTag.FTagHeaderSize + NewTag.FTagOffset;

		NewTag.TagId = (byte)((uint) TagType << 6 | ((uint) (TagConstrained ? 1U : 0U)) << 5 |(uint) (Tag[0]));

		// Data holds the contents when the parser delivered them or when they are empty. Otherwise
		// the child reads from the input stream at the content offset.
		if (Data != null || (Size == 0))
		{
			TagValue = new byte[(long) (Size)];
		
			// For TagId 2, the value is Data in reverse byte order, so {0x01, 0x02} becomes {0x02,
			// 0x01}, and an empty content becomes the single byte 0x00.
			if (NewTag.TagId != 2)
				SBUtils.__Global.Move(Data, 0, TagValue, 0, (int) (Size));
			else
			if (Size == 0) /* we must fill a buffer to any case */
			{
				SBUtils.__Global.SetLength(ref TagValue, 1);
				TagValue[0] = 0;
			}
			else /* Reverse data */
			{
				I  = 0;

				int LastIndex = (int) (Size - 1);

				if (I <= LastIndex)
				{
					LastIndex++;

					do
					{
						TagValue[I] = Data[(int) (Size - 1L - I)];
						I++;
					}
					while ( I != LastIndex);
				}
			}

			if (Tag[0] == 3 && TagType != 2)
			{

				// Shifts the value one byte right into a new array one byte longer and puts 0 in
				// front.
				byte[] Prefixed = new byte[SBUtils.__Global.GetLength(TagValue) + 1];
				SBUtils.__Global.Move(TagValue, 0, Prefixed, 1, SBUtils.__Global.GetLength(Prefixed)- 1);
				Prefixed[0] = 0;
				TagValue = Prefixed;
			}

			((TElASN1SimpleTag) NewTag).DataSource.Init(TagValue);
		}
		else
		{
			((TElASN1SimpleTag) NewTag).FDataSource.Init(FInputStream, ((TElASN1SimpleTag) NewTag).FTagOffset + FLastHeaderLen, ((TElASN1SimpleTag) NewTag).FTagSize - FLastHeaderLen);
		}

		// A primitive top-level tag has all its bytes consumed already, so nothing is left to read
		// in single mode.
		if (FSingleLoad && (FStack.Count == 0))
		{
			FDataProcessed = true;
			FSizeLeft = 0;
		}
	}
}
finally
{
	TagValue = null;
	buf = null;
}
 }
    
 /// <summary>
 /// Only the header length is kept; the other arguments are also passed to HandleASN1Tag.
 /// </summary>
 protected internal void HandleASN1TagHeader(object Sender, byte TagID, long TagLen, int HeaderLen, bool UndefLen)
 {
FLastHeaderLen = HeaderLen;
 }
    
 /// <summary>
 /// Advances past Count bytes without copying them, clamped to the end of FBuffer, and reports the
 /// real count back through Count.
 /// </summary>
 protected internal void HandleASN1Skip(object Sender, ref long Count)
 {
if (((FSingleLoad && FDataProcessed) && (FSizeLeft <= 0)))
{
Count = 0;
return;
}



Count = SBUtils.__Global.Min(((System.Array)FBuffer).Length - FCurrBufferIndex,Count);
FCurrBufferIndex += Count;

if (FSingleLoad && FDataProcessed && (FSizeLeft > 0))
FSizeLeft -= Count;
 }

 /// <summary>
 /// Moves the stream past the skipped bytes, clamped at FMaxStreamPos.
 /// </summary>
 protected internal void HandleASN1SkipStream(object Sender, ref long Count)
 {
if (((FSingleLoad && FDataProcessed) && (FSizeLeft <= 0)))
{
Count = 0;
return;
}



Count = SBUtils.__Global.Min(FMaxStreamPos - FCurrBufferIndex, Count);
FInputStream.Position = FCurrBufferIndex + Count;
FCurrBufferIndex += Count;

if (FSingleLoad && FDataProcessed && (FSizeLeft > 0))
FSizeLeft -= Count;
 }

 protected internal int GetCount()
 {
return FList.Count;
 }
    
 /// <summary>
 /// Writes the indefinite-length form: the tag byte, 0x80, the children, then two zero bytes, so
 /// the total is the payload plus 4. If the total does not fit, only Size is set and the method
 /// returns false.
 /// </summary>
 protected internal bool SaveToBufferUndefSize(ref byte[] Buffer, int StartIndex, ref int Size)
 {
bool Result;
int I;
int PayLoadSize;
int Written;
byte[] T = null;

try
{
	PayLoadSize = 0;

	// This pass only measures: each child is given a null buffer and Size 0, and it reports its
	// needed size back through Size, as this class does.
	int MeasureEnd = (int) (FList.Count - 1);

	I = 0;

	if (I <= MeasureEnd)
	{
		MeasureEnd++;

		do
		{
			Written = 0;
			((TElASN1CustomTag) FList[I]).SaveToBuffer(ref T, 0, ref Written);
			PayLoadSize += Written;
			I++;
		}
		while ( I != MeasureEnd);
	}

	if ((PayLoadSize + 2 + 2) > Size) /* don't fit. Fill size and exit */
	{
		Size = PayLoadSize + 2 + 2;
		Result = false;
		return Result;
	}

	Size = PayLoadSize + 2 + 2;

	/* composing */
	Buffer[StartIndex] = FTagId;
	Buffer[StartIndex+1] = (byte)(0x80/*UNDEF_SIZE_SIGN*/);
	Written = 2;

	int WriteEnd = (int) (FList.Count - 1);

	I = 0;

	if (I <= WriteEnd)
	{
		WriteEnd++;

		do
		{
			// Each child is offered the room that is left and returns what it wrote.
			PayLoadSize = Size - Written;
			((TElASN1CustomTag) FList[I]).SaveToBuffer(ref Buffer, StartIndex + Written, ref PayLoadSize);
			Written += PayLoadSize;
			I++;
		}
		while ( I != WriteEnd);
	}

	Buffer[StartIndex + Written] = 0;
	Buffer[StartIndex + Written + 1] = 0;

	Size = Written + 2;
	
	return true;
}
finally
{
	T = null;
}
 }

 protected override bool GetConstrained()
 {
bool Result;
Result = true;
return Result;
 }

 /// <summary>
 /// Reads one byte at Offset and then restores the stream position, even when it throws at end of
 /// stream.
 /// </summary>
 protected internal byte GetByteFromStream(System.IO.Stream Stream, long Offset)
 {
long S;
long R;
byte[] Buf = default(byte[]);
byte Result = default(byte);

S = Stream.Position;
try
{
	Stream.Position = Offset;
	SBUtils.__Global.SetLength(ref Buf, 1);
	R = Stream.Read(Buf, 0, 1);

	if (R == 0)
		throw new SBASN1.EElASN1Error("End of stream reached");

	Result = Buf[0];
}
finally
{
	Stream.Position = S;
	Buf = null;
}

return Result;
 }
    
 /// <summary>
 /// Returns true if any direct child reports an unknown size, which makes the check recursive
 /// through constructed children. An empty tag returns false.
 /// </summary>
 protected internal override bool UnknownSize()
 {
bool Result;
TElASN1ConstrainedTag T = this;
int I;

int LastIndex = (int) (T.Count - 1);

I = 0;

if (I <= LastIndex)
{
	LastIndex++;
	
	do
	{
		if (T.GetField(I).UnknownSize())
		{
			Result = true;
			return Result;
		}
		I++;
	}
	while ( I != LastIndex);
}

Result = false;

return Result;
 }
    
 /// <summary>
 /// Sums the children's encoded lengths and adds the header. Indefinite length adds 2 bytes of
 /// header and 2 of terminator. Otherwise a one-byte tag is added plus the length field, which is 1
 /// byte up to 127, or else 1 plus one byte for each significant byte of the size.
 /// </summary>
 protected internal override long GetEncodedLen()
 {
long Result;
long CurSize;
long LenSize;
long Rest;
int I;

CurSize = 0;

int LastIndex = (int) (FList.Count - 1);

I = 0;

if (I <= LastIndex)
{
	LastIndex++;

	do
	{
		CurSize += ((TElASN1CustomTag) FList[I]).GetEncodedLen();
		I++;
	}
	while ( I != LastIndex);
}

if (FWriteHeader)
{
	if (FUndefSize)
	   return CurSize + (2 + 2);
	else
	{
		if (CurSize <= 127)
			LenSize = 1;
		else
		{
			// For example, CurSize 300 shifts to 1 and then to 0, so LenSize goes 1 to 3 (0x82
			// followed by two bytes) and the result is 300 + 3 + 1 = 304.
			Rest = CurSize;
			LenSize = 1;

			while (true)
			{
				if (Rest <= 0)
					break;

				Rest >>= 8;
				LenSize++;
			}
		}

		Result = CurSize + LenSize + 1 /* tag */;
	}
}
else
	Result = CurSize;

return Result;
 }

    /// <summary>
    /// Disposes the component
    /// </summary>
    /// <param name="Disposing">true if Dispose was called directly; false if GC.</param>
    protected override void Dispose(bool Disposing)
    {
        TElASN1ConstrainedTag Self = this;
object ListObject;
if (!em)
{

try
{
	if (Disposing)
	{
		Self.ClearList();
		ListObject = FList;
		
SBUtils.__Global.FreeAndNil(ref ListObject);

FList = ListObject as SBUtils.ArrayList;
		ListObject = FStack;
		
SBUtils.__Global.FreeAndNil(ref ListObject);

FStack = ListObject as SBUtils.ArrayList;

		FBuffer = null;
	}
}
finally
{
	base.Dispose(Disposing);
}
}
    }


	/* PUBLIC */

    /// <summary>
    /// Creates the instance of the SBASN1Tree.TElASN1ConstrainedTag class
    /// </summary>
    public TElASN1ConstrainedTag()
        : base()
    {
// The constructor creates both lists here, and the rest of the class uses them without null
// checks.
FList = new SBUtils.ArrayList();
FStack = new SBUtils.ArrayList();
FStreamAccess = TSBASN1StreamAccess.saStoreStream;
    }
    
    /// <summary>
	///  Loads and parses the tag from an array of bytes
	/// </summary>
	/// <param name="Buffer">Byte array to load and parse</param>
    public override bool LoadFromBuffer(byte[] Buffer)
    {
bool Result;
SBASN1.TElASN1Parser Parser;

if (((System.Array)Buffer).Length > __Global.G_MaxASN1BufferLength)
{
    Result = false;
    return Result;
}

FSingleLoad = false;
FDataProcessed = false;

Parser = new SBASN1.TElASN1Parser();


FInputStream = null;
Parser.OnRead += new SBASN1.TSBASN1ReadEvent(HandleASN1Read);
Parser.OnTag += new SBASN1.TSBASN1TagEvent(HandleASN1Tag);
Parser.OnTagHeader += new SBASN1.TSBASN1TagHeaderEvent(HandleASN1TagHeader);
Parser.OnSkip += new SBASN1.TSBASN1SkipEvent(HandleASN1Skip);
Parser.RaiseOnEOC = true;
Parser.MaxSimpleTagLength = FMaxSimpleTagLength;
FBuffer = new byte[((System.Array)Buffer).Length];
SBUtils.__Global.Move(Buffer, 0, FBuffer, 0, ((System.Array)Buffer).Length);
Parser.MaxDataLength = ((System.Array)Buffer).Length;
FCurrBufferIndex = 0;

Result = true;

try
{
	Parser.Parse();
}
catch (System.Exception)
{
	Result = false;
}

// FBuffer is released even after a failed parse; children that need the data got it through
// DataSource.Init or a nested load.
FBuffer = SBUtils.__Global.EmptyBuffer;

return Result;
    }
    

    /// <summary>
	///  Loads and parses the tag from an array of bytes
	/// </summary>
	/// <param name="Buffer">Byte array to load and parse</param>
    public int LoadFromBufferSingle(byte[] Buffer)
    {
int Result;
SBASN1.TElASN1Parser Parser;

if (((System.Array)Buffer).Length > __Global.G_MaxASN1BufferLength)
{
    Result = -1;
    return Result;
}

FSingleLoad = true;
FDataProcessed = false;
FInputStream = null;
Parser = new SBASN1.TElASN1Parser();
Parser.OnRead += new SBASN1.TSBASN1ReadEvent(HandleASN1Read);
Parser.OnTag += new SBASN1.TSBASN1TagEvent(HandleASN1Tag);
Parser.OnTagHeader += new SBASN1.TSBASN1TagHeaderEvent(HandleASN1TagHeader);
Parser.OnSkip += new SBASN1.TSBASN1SkipEvent(HandleASN1Skip);
Parser.RaiseOnEOC = true;
Parser.MaxSimpleTagLength = FMaxSimpleTagLength;
FBuffer = new byte[((System.Array)Buffer).Length];
SBUtils.__Global.Move(Buffer, 0, FBuffer, 0, ((System.Array)Buffer).Length);
Parser.MaxDataLength = ((System.Array)Buffer).Length;
FCurrBufferIndex = 0;

try
{
	Parser.Parse();
	Result = (int) (FCurrBufferIndex);
}
catch 
{
	Result = -1;
}

FBuffer = SBUtils.__Global.EmptyBuffer;

return Result;
    }

    /// <summary>
    /// Works on a copy of Count bytes from StartIndex, so the result is counted from StartIndex.
    /// </summary>
    public int LoadFromBufferSingle(byte[] Buffer, int StartIndex, int Count)
    {
int Result;
byte[] sourceArray;

if (Count > __Global.G_MaxASN1BufferLength)
{
    Result = -1;
    return Result;
}

try
{
    sourceArray = new byte[Count];
	SBUtils.__Global.Move(Buffer, StartIndex, sourceArray, 0, Count);

    Result = LoadFromBufferSingle(sourceArray);
}
finally
{
	sourceArray = null;
}

return Result;
    }

    /// <summary>
	///  Saves the tag into a byte array
	/// </summary>
	/// <param name="Buffer">Tag buffer</param>
	/// <param name="StartIndex">The starting offset into the Buffer, allowing to stack several tags in a continuos memory area</param>
	/// <param name="Size">IN: Size of the buffer; OUT: Amount of bytes filled with tag's contents</param>
    public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
    {
bool Result;
TElASN1ConstrainedTag Self = this;
int I;
int PayLoadSize;
int Written;
int LengthSize;
byte[] T = default(byte[]);

try
{
	Result = false;
	Written = 0;

	if (!(FWriteHeader))
	{
		Result = true;
		PayLoadSize = 0;

		int SkipMeasureEnd = (int) (FList.Count - 1);

		I = 0;

		if (I <= SkipMeasureEnd)
		{
			SkipMeasureEnd++;

			do
			{
				Written = 0;
				((TElASN1CustomTag) FList[I]).SaveToBuffer(ref T, 0, ref Written);
				PayLoadSize += Written;
				I++;
			}
			while ( I != SkipMeasureEnd);
		}
		
		if (Size < PayLoadSize)
		{
			Size = PayLoadSize;
			Result = false;
			return Result;
		}

		Written = 0;

		int SkipWriteEnd = (int) (FList.Count - 1);

		I = 0;

		if (I <= SkipWriteEnd)
		{
			SkipWriteEnd++;

			do
			{
				PayLoadSize = Size - Written;
				((TElASN1CustomTag) FList[I]).SaveToBuffer(ref Buffer, StartIndex + Written, ref PayLoadSize);
				Written += PayLoadSize;
				I++;
			}
			while ( I != SkipWriteEnd);
		}

		Size = Written;

		Result = true;

		return Result;
	}

	if (FUndefSize)
	{
		return	Self.SaveToBufferUndefSize(ref Buffer, StartIndex, ref Size);
	}

	PayLoadSize = 0;

	int MeasureEnd = (int) (FList.Count - 1);

	I = 0;

	if (I <= MeasureEnd)
	{
		MeasureEnd++;

		do
		{
			Written = 0;
			((TElASN1CustomTag) FList[I]).SaveToBuffer(ref T, 0, ref Written);
			PayLoadSize += Written;
			I++;
		}
		while ( I != MeasureEnd);
	}
	
	// This uses the same length-size count as GetEncodedLen; for PayLoadSize 300 it gives
	// LengthSize 3.
	if (PayLoadSize <= 127)
		LengthSize = 1;
	else
	{
		 Written = PayLoadSize;
		 LengthSize = 1;

		 while (true)
		 {
			 if ( Written <= 0 )
   				 break;

			 Written = (int) ((uint) Written >> 8);
			 LengthSize++;
		 }
	}

	if ((PayLoadSize + LengthSize + 1) > Size)
	{
		Size = PayLoadSize + LengthSize + 1;
		Result = false;
		return Result;
	}

	/* composing */
	Buffer[StartIndex] = FTagId;
	
	if (PayLoadSize <= 127)
		Buffer[StartIndex+1] = (byte) (PayLoadSize);
	else
	{
		// The long form writes 0x80 plus the number of length bytes, then the length big-endian.
		// For 300 this gives 0x82, 0x01, 0x2C, and the children start at offset 4.
		Buffer[StartIndex+1] = (byte)((uint) (128 + LengthSize - 1));

		int LenEnd = (int) (LengthSize);

		I = 2;

		if (I <= LenEnd)
		{
			LenEnd++;

			do
			{
				Buffer[StartIndex + I] = (byte)(PayLoadSize >> (LengthSize - I) * 8 & 0xFF);
				I++;
			}
			while ( I != LenEnd);
		}
	}

	Written = LengthSize + 1;

	int WriteEnd = (int) (FList.Count - 1);

	I = 0;

	if (I <= WriteEnd)
	{
		WriteEnd++;

		do
		{
			PayLoadSize = Size - Written;
			((TElASN1CustomTag) FList[I]).SaveToBuffer(ref Buffer, StartIndex + Written, ref PayLoadSize);
			Written += PayLoadSize;
			I++;
		}
		while ( I != WriteEnd);
	}

	Size = Written;

	Result = true;
}
finally
{
	T = null;
}
return Result;
 }

 /// <summary>
 /// Concatenates the contents of all children into Buffer. If any child is constructed, it returns
 /// false at once with Size unchanged. If the total exceeds Size, it sets Size to the total and
 /// returns false without copying. An empty tag returns true with Size 0.
 /// </summary>
 public bool SaveContentToBuffer(ref byte[] Buffer, ref int Size)
 {
bool Result;
TElASN1ConstrainedTag Self = this;
int I, ResSize, CurPos, CurSize;
bool ContainsPrimitives;

ResSize = 0;
ContainsPrimitives = false;

int SizeEnd = (int) (Self.Count - 1);
I = 0;
if (I <= SizeEnd)
{
	SizeEnd++;

	do
	{
		if (Self.GetField(I).IsConstrained)
			return ContainsPrimitives;

		ResSize += ((TElASN1SimpleTag) Self.GetField(I)).Content.Length;
		I++;
	}
	while ( I != SizeEnd);
}

if (ResSize <= Size)
{
	CurPos = 0;

	int CopyEnd = (int) (Self.Count - 1);

	I = 0;

	if (I <= CopyEnd)
	{
		CopyEnd++;

		do
		{
			CurSize = ((TElASN1SimpleTag) Self.GetField(I)).Content.Length;
			SBUtils.__Global.Move(((TElASN1SimpleTag) Self.GetField(I)).Content, 0, Buffer, CurPos, CurSize);
			CurPos += CurSize;
			I++;
		}
		while ( I != CopyEnd);
	}

	ContainsPrimitives = true;
}

Size = ResSize;

Result = ContainsPrimitives;
return Result;
}

    /// <summary>
	///  Loads and parses the tag from a stream
	/// </summary>
	/// <param name="Stream">Input stream to read from</param>
	/// <param name="Count">Amount of bytes to read</param>
    public override bool LoadFromStream(System.IO.Stream Stream, [System.Runtime.InteropServices.DefaultParameterValue(0)]  long Count)
    {
bool Result;
SBASN1.TElASN1Parser Parser;

FSingleLoad = false;
FDataProcessed = false;
Parser = new SBASN1.TElASN1Parser();
FInputStream = Stream;
Parser.OnRead += new SBASN1.TSBASN1ReadEvent(HandleASN1ReadStream);
Parser.OnTag += new SBASN1.TSBASN1TagEvent(HandleASN1Tag);
Parser.OnTagHeader += new SBASN1.TSBASN1TagHeaderEvent(HandleASN1TagHeader);
Parser.OnSkip += new SBASN1.TSBASN1SkipEvent(HandleASN1SkipStream);
Parser.RaiseOnEOC = true;
Parser.MaxSimpleTagLength = FMaxSimpleTagLength;
FCurrBufferIndex = FInputStream.Position;

if(Count == 0)
{
    FMaxStreamPos = FInputStream.Length;
    Parser.MaxDataLength = FMaxStreamPos;
}
else
{
    FMaxStreamPos = FCurrBufferIndex + Count;
    Parser.MaxDataLength = Count;
}

Result = true;

try
{
	Parser.Parse();
}
catch (System.Exception)
{
	Result = false;
}

return Result;
    }


    /// <summary>
    /// Single-element version of LoadFromStream, which stops after the first top-level element. Its
    /// return value only tells whether the parse threw; the bytes used follow from
    /// FCurrBufferIndex.
    /// </summary>
    public bool LoadFromStreamSingle(System.IO.Stream Stream, [System.Runtime.InteropServices.DefaultParameterValue(0)]  long Count)
    {
bool Result;
SBASN1.TElASN1Parser Parser;

FSingleLoad = true;
FDataProcessed = false;
Parser = new SBASN1.TElASN1Parser();
FInputStream = Stream;
Parser.OnRead += new SBASN1.TSBASN1ReadEvent(HandleASN1ReadStream);
Parser.OnTag += new SBASN1.TSBASN1TagEvent(HandleASN1Tag);
Parser.OnTagHeader += new SBASN1.TSBASN1TagHeaderEvent(HandleASN1TagHeader);
Parser.OnSkip += new SBASN1.TSBASN1SkipEvent(HandleASN1SkipStream);
Parser.RaiseOnEOC = true;
Parser.MaxSimpleTagLength = FMaxSimpleTagLength;
FCurrBufferIndex = FInputStream.Position;

if(Count == 0)
{
    FMaxStreamPos = FInputStream.Length;
    Parser.MaxDataLength = FMaxStreamPos;
}
else
{
    FMaxStreamPos = FCurrBufferIndex + Count;
    Parser.MaxDataLength = Count;
}

Result = true;

try
{
	Parser.Parse();
}
catch (System.Exception)
{
	Result = false;
}

return Result;
    }
    
    /// <summary>
	///  Saves the tag into the stream
	/// </summary>
	/// <param name="Stream">Stream to write the tag into</param>
    public override void SaveToStream(System.IO.Stream Stream)
    {
TElASN1ConstrainedTag Self = this;
int I;
long Size;
bool ExplicitUndef;
byte[] SBuf = default(byte[]);

try
{
	ExplicitUndef = FUndefSize;

	if (UnknownSize())
    {
		ExplicitUndef = true;
		Size = 0;
    }
	else
	{
		Size = 0;

		int SizeEnd = (int) (FList.Count - 1);

		I = 0;

		if (I <= SizeEnd)
		{
			SizeEnd++;

			do
			{
				Size += ((TElASN1CustomTag) FList[I]).GetEncodedLen();
				I++;
			}
			while ( I != SizeEnd);
		}
	}

	if(FWriteHeader)
	{
		if (ExplicitUndef)
			{
			SBUtils.__Global.SetLength(ref SBuf, 2);
			SBuf[0] = Self.TagId;
			SBuf[1] = 0x80;
			}
		else
			SBuf = Self.ComposeHeader(Size);

		Stream.Write(SBuf, 0, ((System.Array)SBuf).Length);
	}
	
	int WriteEnd = (int) (FList.Count - 1);

	I = 0;

	if (I <= WriteEnd)
	{
		WriteEnd++;

		do
		{
			((TElASN1CustomTag) FList[I]).SaveToStream(Stream);
			I++;
		}
		while ( I != WriteEnd);
	}

	if (FWriteHeader && ExplicitUndef)
	{
		SBUtils.__Global.SetLength(ref SBuf, 2);
		SBuf[0] = 0;
		SBuf[1] = 0;
		Stream.Write(SBuf, 0, 2);
	}
}
finally
{
	SBuf = null;
}
    }
    
    /// <summary>
	///  Adds a new tag to the list of constrained tag's fields
	/// </summary>
	/// <param name="Constrained">True if newly added tag is constrained; false otherwise</param>
    /// <returns>Index of the newly added tag</returns>
    public int AddField(bool Constrained)
    {
int Result;
TElASN1CustomTag Tag;

if (Constrained)
	Tag = new TElASN1ConstrainedTag();
else
	Tag = new TElASN1SimpleTag();

Result = FList.Add(Tag);

return Result;
    }
    
    /// <summary>
	///  Removes a tag from the containment list
    /// </summary>
	/// <param name="Index">Index of the tag to be removed</param>
    /// <returns>True if tag was removed; false if the index is out of range</returns>
    public bool RemoveField(int Index)
    {
bool Result;

if ((Index < FList.Count) && (Index >= 0))
{
	FList.RemoveAt(Index);
	Result = true;
}
else
	Result = false;

return Result;
    }
    
    /// <summary>
	///  Retrieves a child tag by index
	/// </summary>
    /// <param name="Index">Index of the child tag to retrieve within constrained tag</param>
    /// <returns>Child tag</returns>
	public TElASN1CustomTag GetField(int Index)
    {
TElASN1CustomTag Result;
if ((Index < FList.Count) && (Index >= 0))
	Result = FList[Index] as TElASN1CustomTag;
else
	Result = null;

return Result;
    }
    
    /// <summary>
	///  Clears the constrained tag contents
    /// </summary>
    public void Clear()
    {
// Removes all children and forgets any open indefinite-length tags.
TElASN1ConstrainedTag Self = this;
Self.ClearList();
FStack.Clear();
    }
    
    /// <summary>
	///  Retrieves the amount of child tags
    /// </summary>
	public int Count
    {
get {
TElASN1ConstrainedTag Self = this;
return Self.GetCount();
 }
    }
    
    /// <summary>
	/// Sets the maximum size for simple tags. The tags not exceeding this size will be loaded into memory after parsing.
    /// </summary>
    public int MaxSimpleTagLength
    {
get {
    return FMaxSimpleTagLength;  
 }
		set {
    FMaxSimpleTagLength = value;
}
    }

    public TSBASN1StreamAccess StreamAccess
    {
get {
    return FStreamAccess;
 }
        set {
    FStreamAccess = value;
}
    }
}
}
