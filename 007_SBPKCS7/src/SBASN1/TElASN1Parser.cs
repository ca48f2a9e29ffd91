/*
 * Decodes BER/DER-style ASN.1 from a pull source and offers helpers for building and reading
 * single tags. TElASN1Parser gets every byte through the OnRead handler and reports each element
 * through OnTagHeader and OnTag. Parse calls DecodeField for each top-level element. DecodeField
 * reads the identifier, the length and the content, and recurses into constructed content. It
 * keeps its running byte count, depth and end-of-contents state in instance fields, and every
 * nested call overwrites them. The static helpers in SBASN1Tree encode and decode integers,
 * booleans and tag headers. TElASN1CustomTag is the base for tag objects that load from and save
 * to buffers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.IO;

using SBUtils;

namespace SBASN1 {
    /// <summary>
    /// The handler fills Buffer with up to Size bytes and sets Size to the number it delivered. A
    /// shortfall is an error in asn1Read, but on the first identifier byte it means end of input.
    /// </summary>
    public delegate void TSBASN1ReadEvent(object Sender, byte[] Buffer, ref int Size);
    /// <summary>
    /// Valid arrives true. If the handler sets it false for a constructed tag, that tag's children
    /// are skipped through OnSkip instead of being decoded and reported.
    /// </summary>
    public delegate void TSBASN1TagEvent(object Sender, short TagType, bool TagConstrained, byte[] Tag, int TagSize, long Size, byte[] Data, int BitRest, ref SBUtils.TSBBoolean Valid);
    public delegate void TSBASN1TagHeaderEvent(object Sender, byte TagType, long Size, int HeaderSize, Boolean Undefsize);
    /// <summary>
    /// The handler must advance the source by Count bytes and leave Count unchanged; any change
    /// raises a read error.
    /// </summary>
    public delegate void TSBASN1SkipEvent(object Sender, ref long Count);

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElASN1Parser
    {
        private TSBASN1ReadEvent FOnRead;
        private TSBASN1TagEvent FOnTag;
        private TSBASN1TagHeaderEvent FOnTagHeader;
        private TSBASN1SkipEvent FOnSkip;

        /// <summary>
        /// Bytes consumed by the current element's header and primitive content. It starts at 1 for
        /// the identifier byte and is reset by each DecodeField call, including nested ones.
        /// </summary>
        private long FReadSize;
        private Boolean FRaiseOnEOC;
        /// <summary>
        /// Largest accepted content length; the constructor sets it to long.MaxValue.
        /// </summary>
        private long FMaxDataLength;
        /// <summary>
        /// Zero means no limit. Longer primitive content is skipped and reported with null Data,
        /// unless the first tag byte is 2.
        /// </summary>
        private int FMaxSimpleTagLength;
        /// <summary>
        /// Nesting level, raised around each recursive DecodeField call; DecodeField refuses to go
        /// deeper than 1000.
        /// </summary>
        private int FCurrDepth;
        /// <summary>
        /// Set when the element just decoded was an end-of-contents pair. The parent uses it,
        /// together with a return value of 2, to close indefinite-length content.
        /// </summary>
        private bool FEOCRead;
        /// <summary>
        /// Reads exactly Size bytes into Data through OnRead, throws on a short read, and adds the
        /// count to FReadSize.
        /// </summary>
        protected void asn1Read(ref byte[] Data, int Size, [Optional, DefaultParameterValueAttribute(0)] int FromIndex)
        {
            var ReadCount = Size;
            DoRead(ref Data, ref ReadCount);
            if (ReadCount != Size)
                throw new EElASN1ReadError("Invalid ASN1 sequence");
            FReadSize += ReadCount;
        }

        /// <summary>
        /// Reads Size bytes one at a time and stores them from index Size-1 down to 0, so
        /// big-endian input ends up least significant first. For input 01 02: Data[1]=01 and
        /// Data[0]=02.
        /// </summary>
        protected void ReadRevertBytes(ref byte[] Data, int Size)
        {
            int I;
            byte[] Tmp = new byte[1];
            
            I = Size - 1;
            while (Size > 0)
            {
                asn1Read(ref Tmp, 1, I);
                Data[I] = Tmp[0];
                Size--;
                I--;
            }
        }

        /// <summary>
        /// Decodes a high-tag-number identifier of base-128 groups whose top bit means "more
        /// follows". The first loop packs the 7-bit groups left-aligned into Buffer, leaving Mask
        /// unused low bits in the last byte. The second loop shifts them right-aligned into Tag,
        /// least significant byte first, and trims high zero bytes. Example: 81 00 gives Buffer 02
        /// 00 and Mask 2, so Tag[0]=0x80 (128) with TagSize 1.
        /// </summary>
        protected void ReadRepackedBits(byte[] Tag, ref int TagSize, int MaxTagSize, [Optional, DefaultParameterValueAttribute(true)] bool Revert)
        {
            byte[] Buffer = null, Buffer2 = null;
            byte B;
            byte Mask;
            int I;
            int Size;
            int RefI;

            Size = 1;
            Buffer = new byte[MaxTagSize];
            I = 0;
            Mask = 8;
            
            do
            {
                Buffer2 = new byte[1];
                asn1Read(ref Buffer2, 1);
                B = Buffer2[0];
                
                if (Mask < 7)
                {
                    Buffer[I] = (byte)(Buffer[I] | (B & 0x7F) >> (7 - Mask));
                    Size++;
                    I++;
                    if (Size > MaxTagSize)
                        throw new EElASN1Error("Tag size too large");
                    Mask++;
                }
                else
                    Mask -= 7;
                Buffer[I] = (byte)((B & 0x7F) << Mask);
            } while ((B & 0x80) != 0);

            if (Revert)
                Buffer2 = Tag;
            else
            {
                Buffer2 = new byte[MaxTagSize];
            }
            RefI = 0;
            TagSize = 1;
            for (int J = 1; J <= Size; J++)
            {
                if (TagSize > MaxTagSize)
                    throw new EElASN1Error("Tag size too large");
                Buffer2[RefI] = (byte)((uint)Buffer[I] >> Mask);

                if (J < Size)
                {
                    I--;
                    Buffer2[RefI] = (byte)(Buffer2[RefI] | (Buffer[I] << (8 - Mask)));
                }
                TagSize++;
                RefI++;
            }
            // Drops high-order zero bytes but keeps at least one, so TagSize ends as the count of
            // significant bytes.
            while ((RefI > 0) && ((RefI >= Buffer2.Length) || (Buffer2[RefI] == 0)))
            {
                RefI--;
                TagSize--;
            }
            if (!Revert)
                SBUtils.__Global.Move(Buffer2, 0, Tag, 0, TagSize);
        }

        /// <summary>
        /// With no OnRead handler, Buffer and Size stay as passed in.
        /// </summary>
        protected void DoRead(ref byte[] Buffer, ref int Size)
        {
            if (FOnRead != null)
                FOnRead(this, Buffer, ref Size);
        }

        protected void DoTag(short TagType, bool TagConstrained, byte[] Tag, int TagSize, long Size, byte[] Data, int BitRest, ref SBUtils.TSBBoolean Valid)
        {
            if (FOnTag != null)
                FOnTag(this, TagType, TagConstrained, Tag, TagSize, Size, Data, BitRest, ref Valid);
        }

        /// <summary>
        /// Asks OnSkip to pass over Count bytes; the count is added to FReadSize as if those bytes
        /// were read.
        /// </summary>
        protected void asn1Skip(ref long Count)
        {
            var OldCount = Count;
            if (FOnSkip != null)
                FOnSkip(this, ref Count);
            if (OldCount != Count)
                throw new EElASN1ReadError("Invalid ASN1 sequence");
            FReadSize += OldCount;
        }

        /// <summary>
        /// Returns the bytes consumed by one whole element, nested content included. It returns 2
        /// for an end-of-contents pair and -1 when no identifier byte could be read. Example: 30 03
        /// 02 01 05 returns 5, that is 2 header bytes plus 3 from the child.
        /// </summary>
        protected long DecodeField([Optional, DefaultParameterValueAttribute(true)] SBUtils.TSBBoolean InvokeCallBack)
        {
            long result = -1;
            byte Tag;
            bool Constrained;
            byte[] Data = new byte[100];
            bool Constrained_Ref;
            short TagType;
            byte[] TagBuf, Buffer1;
            int TagBufSize;
            long LenVal;
            byte[] Value;
            byte BitRest;
            bool UndefSize;
            SBUtils.TSBBoolean InvokeCallBack_Ref;
            int Size;
            byte B;
            byte FullTag;
            int HeaderSize;

            // Guards recursion on deeply nested input.
            if (FCurrDepth > 1000)
                throw new EElASN1Error("Maximal ASN.1 tag depth exceeded");
            
            Constrained = false;
            InvokeCallBack_Ref = InvokeCallBack;
            TagBufSize = 0;
            LenVal = 0;
            Value = null;
            BitRest = 0;
            // Counts the identifier byte read below, because the raw DoRead call does not add to
            // FReadSize.
            FReadSize = 1;
            FEOCRead = false;

            Size = 1;
            Buffer1 = new byte[Size];
            // Calls DoRead directly rather than asn1Read, so a missing byte here ends input
            // quietly instead of throwing.
            DoRead(ref Buffer1, ref Size);
            Tag = Buffer1[0];

            if (Size != 1)
                return result;

            // An identifier of 0 starts an end-of-contents pair, and the second byte must also be
            // 0. It is reported with TagType 4 and counts as 2 bytes.
            if (Tag == 0)
            {
                asn1Read(ref Buffer1, 1);
                B = Buffer1[0];
                if (B != 0)
                    throw new EElASN1Error("Invalid ASN1 Sequence");

                if (FRaiseOnEOC)
                    Buffer1[0] = Tag;
                DoTag(4, false, Buffer1, 1, 0, null, 0, ref InvokeCallBack_Ref);
                result = 2;
                FEOCRead = true;
                return result;
            }
            
            FullTag = Tag;
            // Bit 0x20 marks constructed, the top two bits give the class and the low five bits
            // the number. 0x30 gives constructed, class 0, number 16; 0xA0 gives constructed,
            // class 2, number 0.
            Constrained_Ref = (Tag & 0x20) != 0;
            TagType = (short)((Tag >> 6) + 0);
            Tag &= 0x1F;
            
            /*
             * Get tag
             */
            HeaderSize = 1;
            // Numbers below 31 fit in the identifier byte. The value 31 means the number follows
            // in base-128 form and is decoded into the 100-byte Data buffer.
            if (Tag < 31)
            {
                TagBuf = new byte[1];
                TagBufSize = 1;
                TagBuf[0] = Tag;
            }
            else
            {
                TagBuf = Data;
                ReadRepackedBits(TagBuf, ref TagBufSize, 100, __Global.asn1RevertTagBytes);
            }

            UndefSize = false;
            
            /*
             * Get length
             */
            asn1Read(ref Buffer1, 1);
            B = Buffer1[0];
            
            // Long form: the low 7 bits give the count of length bytes, at most 8. Example: 82 01
            // 00 reverses into Buffer1[1]=01 and Buffer1[0]=00, so LenVal=256. HeaderSize counts
            // the identifier byte plus the length bytes.
            if (B > 0x80)
            {
                B &= 0x7F;
                if (B > 8)
                    throw new EElASN1Error("Block size too large");

                Buffer1 = new byte[8];
                SBUtils.__Global.FillChar(Buffer1, Buffer1.Length, (byte)0, 0);
                ReadRevertBytes(ref Buffer1, B);
                LenVal = (long)Buffer1[7] << 56 | (long)Buffer1[6] << 48 | (long)Buffer1[5] << 40 | (long)Buffer1[4] << 32 | (long)Buffer1[3] << 24 | (long)Buffer1[2] << 16 | (long)Buffer1[1] << 8 | (long)Buffer1[0];
                HeaderSize += 1 + B;
            }
            else if (B == 0x80)
            {
                // Indefinite length (0x80) is accepted only on constructed tags; LenVal stays 0
                // and UndefSize drives the child loop.
                if (!Constrained_Ref)
                    throw new EElASN1Error("Invalid ASN1 sequence");
                LenVal = 0;
                UndefSize = true;
                HeaderSize++;
            }
            else
            {
                // Short form, where the byte is the length itself.
                LenVal = B;
                HeaderSize++;
            }
            
            /*
             * Correct LenVal
             */
            if (__Global.IsUniType(TagType, TagBuf, TagBufSize, 3) && !Constrained_Ref)
            {
                LenVal--;
                Buffer1 = new byte[1];
                asn1Read(ref Buffer1, 1);
                BitRest = Buffer1[0];
            }

            /*
             * Proceeding with data part
             */
            if (LenVal > FMaxDataLength)
                throw new EElASN1ReadError("Invalid size");
            
            // Fires before the content is read and passes the full identifier byte, not the split
            // class and number.
            if (FOnTagHeader != null)
                FOnTagHeader(this, FullTag, LenVal, HeaderSize, UndefSize);

            // This local flag differs from Constrained_Ref. It only selects byte-reversed reading
            // of content when IsUniType matches 2 and asn1RevertReadInts is set.
            if (__Global.IsUniType(TagType, TagBuf, TagBufSize, 2) && __Global.asn1RevertReadInts)
                Constrained = true;

            // Primitive content is read whole, or else skipped when it exceeds
            // FMaxSimpleTagLength. Constructed content is handled after the callback.
            if (LenVal > 0 && !Constrained_Ref)
                if (FMaxSimpleTagLength == 0 || LenVal <= FMaxSimpleTagLength || TagBuf[0] == 2)
                {
                    Value = new byte[(int)LenVal];
                    if (Constrained)
                        ReadRevertBytes(ref Value, (int)(LenVal));
                    else
                        asn1Read(ref Value, (int)(LenVal));
                }
                else
                {
                    Value = null;
                    asn1Skip(ref LenVal);
                }

            // The handler may clear InvokeCallBack_Ref, which switches this element's children
            // from parsing to skipping.
            if ((bool)InvokeCallBack_Ref)
                DoTag(TagType, Constrained_Ref, TagBuf, TagBufSize,
                    LenVal, Value, BitRest, ref InvokeCallBack_Ref);

            // Captured before recursion, because child calls reset FReadSize.
            result = FReadSize;

            /*
             * Parsing internal data
             */
            SBUtils.TSBBoolean tmpInvokeCallBack;
            long InnerLenVal;
            long TempLenVal;

            TempLenVal = 0;
            InnerLenVal = -1;
            // Constructed content with a definite length or an indefinite length is walked child
            // by child while callbacks are on; otherwise LenVal bytes are skipped.
            if (Constrained_Ref && (LenVal > 0 || UndefSize))
                if ((bool)InvokeCallBack_Ref)
                {
                    /*
                     * Parsing internal structures
                     */
                    do
                    {
                        // Definite-length content stops once the children's byte total equals
                        // LenVal; running past it means a child crossed the parent's end.
                        if (LenVal > 0)
                        {
                            if (TempLenVal == LenVal)
                                break;
                            if (TempLenVal > LenVal)
                                throw new EElASN1Error("Invalid stream data");
                        }
                        FCurrDepth++;
                        try
                        {
                            tmpInvokeCallBack = InvokeCallBack_Ref;
                            // Each child gets the current callback flag by value, so a child's
                            // handler cannot turn off its siblings. The depth is restored in
                            // finally even when a child throws.
                            InnerLenVal = DecodeField(tmpInvokeCallBack);
                        }
                        finally
                        {
                            FCurrDepth--;
                        }

                        // End of input inside indefinite content, or before definite content is
                        // filled, is an error.
                        if ((InnerLenVal < 0) && (UndefSize || TempLenVal != LenVal))
                            throw new EElASN1Error("Unexpected stream end");

                        if (InnerLenVal > 0)
                            TempLenVal += InnerLenVal;
                        // The end-of-contents child closes indefinite content, and its 2 bytes are
                        // already added to TempLenVal.
                        if (UndefSize && InnerLenVal == 2 && FEOCRead)
                            break;
                    } while (InnerLenVal != 0 || LenVal > 0);

                    // A TagType 0 report with null Tag and Data marks the end of this constructed
                    // element's children.
                    if ((bool)InvokeCallBack_Ref)
                        DoTag(0, false, null, 0, 0, null, 0, ref InvokeCallBack_Ref);
                }
                else
                {
                    asn1Skip(ref LenVal);
                    TempLenVal = LenVal;
                }
            // Header bytes plus all content, whether parsed or skipped.
            result += TempLenVal;
            return result;
        }

        /// <summary>
        /// The data length is unlimited. FMaxSimpleTagLength stays 0 (no limit) and RaiseOnEOC
        /// stays false.
        /// </summary>
        public TElASN1Parser()
        {
            FMaxDataLength = long.MaxValue;
        }

        /// <summary>
        /// Decodes top-level elements until OnRead supplies no identifier byte; decoding errors
        /// propagate as exceptions.
        /// </summary>
        public void Parse()
        {
            long RetCode;
            FCurrDepth = 0;
            do
            {
                RetCode = DecodeField((SBUtils.TSBBoolean)true);
            } while (RetCode >= 0);
        }

        /// <summary>
        /// The accessors merge handlers with Delegate.Combine and Delegate.Remove, the same as the
        /// three events below.
        /// </summary>
        public event TSBASN1ReadEvent OnRead
        {
            add
            {
                FOnRead = Delegate.Combine(FOnRead, value) as TSBASN1ReadEvent;
            }
            remove
            {
                FOnRead = Delegate.Remove(FOnRead, value) as TSBASN1ReadEvent;
            }
        }
        public event TSBASN1TagEvent OnTag
        {
            add
            {
                FOnTag = Delegate.Combine(FOnTag, value) as TSBASN1TagEvent;
            }
            remove
            {
                FOnTag = Delegate.Remove(FOnTag, value) as TSBASN1TagEvent;
            }
        }
        public event TSBASN1TagHeaderEvent OnTagHeader
        {
            add
            {
                FOnTagHeader = Delegate.Combine(FOnTagHeader, value) as TSBASN1TagHeaderEvent;
            }
            remove
            {
                FOnTagHeader = Delegate.Remove(FOnTagHeader, value) as TSBASN1TagHeaderEvent;
            }
        }
        public event TSBASN1SkipEvent OnSkip
        {
            add
            {
                FOnSkip = Delegate.Combine(FOnSkip, value) as TSBASN1SkipEvent;
            }
            remove
            {
                FOnSkip = Delegate.Remove(FOnSkip, value) as TSBASN1SkipEvent;
            }
        }
        public bool RaiseOnEOC { get { return FRaiseOnEOC; } set { FRaiseOnEOC = value; } }
        public long MaxDataLength { get { return FMaxDataLength; } set { FMaxDataLength = value; } }
        public int MaxSimpleTagLength { get { return FMaxSimpleTagLength; } set { FMaxSimpleTagLength = value; } }
    }
}
namespace SBASN1Tree
{

	using System;
	using System.Runtime.InteropServices;
	using System.Collections.Generic;
	using System.IO;

    /// <summary>
    /// Tag constants and static helpers for encoding and decoding single tag values.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class __Global
    {
	/* TagTypes ***************************************/
	public const int SB_ASN1_BOOLEAN = 0x01;
	public const int SB_ASN1_INTEGER = 0x02;
	public const int SB_ASN1_BITSTRING = 0x03;
	public const int SB_ASN1_OCTETSTRING = 0x04;
	public const int SB_ASN1_NULL = 0x05;
	public const int SB_ASN1_OBJECT = 0x06;
	public const int SB_ASN1_REAL = 0x09;
	public const int SB_ASN1_ENUMERATED = 0x0A;
	public const int SB_ASN1_UTF8STRING = 0x0C;
	public const int SB_ASN1_NUMERICSTR = 0x12;
	public const int SB_ASN1_PRINTABLESTRING = 0x13;
	public const int SB_ASN1_T61STRING = 0x14;
	public const int SB_ASN1_TELETEXSTRING = 0x14;
	public const int SB_ASN1_VIDEOTEXSTRING = 0x15;
	public const int SB_ASN1_IA5STRING = 0x16;
	public const int SB_ASN1_UTCTIME = 0x17;
	public const int SB_ASN1_GENERALIZEDTIME = 0x18;
	public const int SB_ASN1_GRAPHICSTRING = 0x19;
	public const int SB_ASN1_VISIBLESTRING = 0x1A;
	public const int SB_ASN1_GENERALSTRING = 0x1B;
	public const int SB_ASN1_UNIVERSALSTRING = 0x1C;
	public const int SB_ASN1_BMPSTRING = 0x1E;
	public const int SB_ASN1_SEQUENCE = 0x30;
	public const int SB_ASN1_SET = 0x31;
	/// <summary>
	/// Context-specific tags: primitive values are 0x80 plus the number and constructed values 0xA0
	/// plus the number. The helpers also use 0x80 as the "top bit set" threshold.
	/// </summary>
	public const int SB_ASN1_A0_PRIMITIVE = 0x80;
	public const int SB_ASN1_A0 = 0xA0;
	public const int SB_ASN1_A1_PRIMITIVE = 0x81;
	public const int SB_ASN1_A1 = 0xA1;
	public const int SB_ASN1_A2_PRIMITIVE = 0x82;
	public const int SB_ASN1_A2 = 0xA2;
	public const int SB_ASN1_A3_PRIMITIVE = 0x83;
	public const int SB_ASN1_A3 = 0xA3;
	public const int SB_ASN1_A4_PRIMITIVE = 0x84;
	public const int SB_ASN1_A4 = 0xA4;
	public const int SB_ASN1_A5_PRIMITIVE = 0x85;
	public const int SB_ASN1_A5 = 0xA5;
	public const int SB_ASN1_A6_PRIMITIVE = 0x86;
	public const int SB_ASN1_A6 = 0xA6;
	public const int SB_ASN1_A7_PRIMITIVE = 0x87;
	public const int SB_ASN1_A7 = 0xA7;
	public const int SB_ASN1_A8_PRIMITIVE = 0x88;
	public const int SB_ASN1_A8 = 0xA8;
	/// <summary>
	/// Identifier bit that marks a constructed tag.
	/// </summary>
	public const int SB_ASN1_CONSTRAINED_FLAG = 0x20;

	public static int G_MaxASN1TreeDepth = 256;
	/// <summary>
	/// LoadFromBuffer(Buffer, StartIndex, Count) rejects larger counts.
	/// </summary>
	public static int G_MaxASN1BufferLength = 33554432;

	/// <summary>
	/// Makes Tag an INTEGER from an unsigned big-endian Buffer. A zero byte is prepended when the
	/// top bit is set, so 80 01 becomes 00 80 01. The content is a new array either way.
	/// </summary>
	public static void asymWriteInteger(TElASN1SimpleTag Tag, byte[] Buffer)
	{
		byte[] Temp = null;
		if (Buffer[0] >= SB_ASN1_A0_PRIMITIVE)
		{
			Temp = new byte[((Buffer != null) ? ((System.Array)Buffer).Length : 0) + 1];
			SBUtils.__Global.Move(Buffer, 0, Temp, 1, (Buffer != null) ? ((System.Array)Buffer).Length : 0);
		}
		else
		{
			Temp = new byte[(Buffer != null) ? ((System.Array)Buffer).Length : 0];
            SBUtils.__Global.Move(Buffer, 0, Temp, 0, (Buffer != null) ? ((System.Array)Buffer).Length : 0);
		}
		Tag.TagId = SB_ASN1_INTEGER;
		Tag.Content = Temp;
	}

	/// <summary>
	/// Builds the value from the trailing bytes of Content, last byte least significant, with no
	/// sign extension: 01 00 gives 256 and FF gives 255.
	/// </summary>
	public static int ASN1ReadInteger(TElASN1SimpleTag Tag)
	{
		byte[] D = Tag.Content;
		int L = ((D != null) ? D.Length : 0), Byte = 0, Result = 0;
		while ((L > 0) && (Byte < 5))
		{
			Result |= (D[L - 1]) << (Byte * 8);
			L--;
			Byte++;
		}
		return Result;
	}

	/// <summary>
	/// Same as ASN1ReadInteger over at most the last 8 bytes; 00 80 00 gives 32768.
	/// </summary>
	public static long ASN1ReadInteger64(TElASN1SimpleTag Tag)
	{
		byte[] D = Tag.Content;
		int L = ((D != null) ? D.Length : 0), Byte = 0;
		long Result = 0;
		while ((L > 0) && (Byte < 8))
		{
			Result |= (long)(D[L - 1]) << (Byte * 8);
			L--;
			Byte++;
		}
		return Result;
	}

	/// <summary>
	/// Writes Value big-endian in 4 bytes, strips leading zero bytes, keeps one 00 for zero, and
	/// prepends 00 when the top bit is set. 256 gives 01 00; 200 gives 00 C8.
	/// </summary>
	public static void ASN1WriteInteger(TElASN1SimpleTag Tag, int Value)
	{
		byte[] IDWriter = null;
		Tag.TagId = SB_ASN1_INTEGER;
		IDWriter = new byte[4];
		IDWriter[0] = (byte)((Value & 0xFF000000) >> 24);
		IDWriter[1] = (byte)((Value & 0x00FF0000) >> 16);
		IDWriter[2] = (byte)((Value & 0x0000FF00) >> 8);
		IDWriter[3] = (byte)((Value & 0x000000FF));
		while (((IDWriter != null) ? ((System.Array)IDWriter).Length : 0) > 0 && (IDWriter[0] == 0))
		{
            IDWriter = SBUtils.__Global.CloneBuffer(IDWriter, 1, (IDWriter != null ? ((System.Array)IDWriter).Length : 0) - 1);
		}
		if (((IDWriter != null) ? ((System.Array)IDWriter).Length : 0) == 0)
			IDWriter = new byte[1];
		else
			if (IDWriter[0] >= SB_ASN1_A0_PRIMITIVE)
			{
				SBUtils.__Global.SetLength(ref IDWriter, ((IDWriter != null) ? ((System.Array)IDWriter).Length : 0) + 1);
				SBUtils.__Global.Move(IDWriter, 0, IDWriter, 1, (IDWriter != null ? ((System.Array)IDWriter).Length : 0) - 1);
				IDWriter[0] = 0;
			}
		Tag.Content = IDWriter;
	}

	/// <summary>
	/// 64-bit form of ASN1WriteInteger, using the same stripping and padding steps over 8 bytes.
	/// </summary>
	public static void ASN1WriteInteger64(TElASN1SimpleTag Tag, long Value)
	{
		byte[] IDWriter = null;
		Tag.TagId = SB_ASN1_INTEGER;
		IDWriter = new byte[8];
		IDWriter[0] = (byte)((Value >> 56) & 0xFF);
		IDWriter[1] = (byte)((Value & 0x00FF000000000000L) >> 48);
		IDWriter[2] = (byte)((Value & 0x0000FF0000000000L) >> 40);
		IDWriter[3] = (byte)((Value & 0x000000FF00000000L) >> 32);
		IDWriter[4] = (byte)((Value & 0x00000000FF000000L) >> 24);
		IDWriter[5] = (byte)((Value & 0x0000000000FF0000L) >> 16);
		IDWriter[6] = (byte)((Value & 0x000000000000FF00L) >> 8);
		IDWriter[7] = (byte)((Value & 0x00000000000000FFL));
		while (((IDWriter != null) ? ((System.Array)IDWriter).Length : 0) > 0 && (IDWriter[0] == 0))
		{
            IDWriter = SBUtils.__Global.CloneBuffer(IDWriter, 1, (IDWriter != null ? ((System.Array)IDWriter).Length : 0) - 1);
		}
		if (((IDWriter != null) ? ((System.Array)IDWriter).Length : 0) == 0)
			IDWriter = new byte[1];
		else
			if (IDWriter[0] >= SB_ASN1_A0_PRIMITIVE)
			{
				SBUtils.__Global.SetLength(ref IDWriter, ((IDWriter != null) ? ((System.Array)IDWriter).Length : 0) + 1);
				SBUtils.__Global.Move(IDWriter, 0, IDWriter, 1, (IDWriter != null ? ((System.Array)IDWriter).Length : 0) - 1);
				IDWriter[0] = 0;
			}
		Tag.Content = IDWriter;
	}

	/// <summary>
	/// Returns the content and tag id only when Data holds exactly one top-level primitive tag.
	/// Otherwise it returns the empty buffer with TagID 0.
	/// </summary>
	public static byte[] ASN1ReadSimpleValue(byte[] Data, ref int TagID)
	{
		byte[] result =SBUtils.__Global.EmptyBuffer;
		TagID = 0;
		TElASN1ConstrainedTag S = new SBASN1Tree.TElASN1ConstrainedTag();
		try
		{
			if (S.LoadFromBuffer(Data))
				if ((S.Count == 1) && (!S.GetField(0).IsConstrained))
				{
                    result = ((TElASN1SimpleTag)S.GetField(0)).Content;
					TagID = S.GetField(0).TagId;
				}
		}
		finally
		{
		    S.Dispose();
		}
		return result;
	}

	/// <summary>
	/// Emits the tag byte followed by a length: short form up to 127, else 0x80 plus the count of
	/// length bytes, then those bytes big-endian. Example: Tag 04, Len 300 gives 04 82 01 2C.
	/// </summary>
	public static byte[] ASN1WriteTagAndLength(int Tag, long Len)
	{
		int L;
		long I = Len;
		if (Len <= 127)
			L = 1;
		else
		{
			L = 1;
			while (I > 0)
			{
				I = I >> 8;
				L++;
			}
		}
		int J;
		byte[] ID = null;
		SBUtils.__Global.SetLength(ref ID, L + 1);
		ID[0] = (byte)Tag;
		if (L == 1)
			ID[1] = (byte)Len;
		else
		{
			ID[1] = (byte)(0x80 + L - 1);
			for (J = 2; J <= L; J++)
			{
				ID[J] = (byte)((Len >> ((L - J) * 8)) & 0xFF);
			}
		}
		return ID;
	}

	/// <summary>
	/// True only for exactly one 0xFF byte; other non-zero bytes read as false.
	/// </summary>
	public static bool ASN1ReadBoolean(TElASN1SimpleTag Tag)
	{
		byte[] B = Tag.Content;
		return (((B != null) ? ((System.Array)B).Length : 0) == 1) && (B[0] == 0xFF);
	}

	public static void ASN1WriteBoolean(TElASN1SimpleTag Tag, Boolean Value)
	{
		Tag.TagId = SB_ASN1_BOOLEAN;
		if (Value)
            Tag.Content = (byte[])(SBUtils.TBufferTypeConst)'\u00FF';
		else
			Tag.Content = (byte[])(SBUtils.TBufferTypeConst)'\0';
	}

	/// <summary>
	/// Serializes TagID and Value as one primitive tag including its header. SaveToBuffer is called
	/// once with a zero-length buffer to obtain bufSize, then again after resizing.
	/// </summary>
	public static byte[] FormatAttributeValue(int TagID, byte[] Value)
	{
		TElASN1SimpleTag Tag = new TElASN1SimpleTag();
		Tag.TagId = (byte)TagID;
		Tag.Content = Value;
		byte[] buf = null;
		int bufSize = 0;

        SBUtils.__Global.SetLength(ref buf, bufSize);
        Tag.SaveToBuffer(ref buf, ref bufSize);
        SBUtils.__Global.SetLength(ref buf, bufSize);
        Tag.SaveToBuffer(ref buf, ref bufSize);
        SBUtils.__Global.SetLength(ref buf, bufSize);
		return buf;
	}

	/// <summary>
	/// Parses Value and returns the first tag re-serialized with WriteHeader off, along with its
	/// TagId. If parsing fails or yields no tags, it returns Value unchanged with TagID 0.
	/// </summary>
	public static byte[] UnformatAttributeValue(byte[] Value, out int TagID)
	{
		byte[] result = null;
		TElASN1ConstrainedTag S = new SBASN1Tree.TElASN1ConstrainedTag();
		if (S.LoadFromBuffer(Value))
			if (S.Count > 0)
			{
				int bufSize = 0;
				S.GetField(0).WriteHeader = false;
				SBUtils.__Global.SetLength(ref result, bufSize);
                S.GetField(0).SaveToBuffer(ref result, ref bufSize);
                SBUtils.__Global.SetLength(ref result, bufSize);
                S.GetField(0).SaveToBuffer(ref result, ref bufSize);
                SBUtils.__Global.SetLength(ref result, bufSize);
				TagID = S.GetField(0).TagId;
			}
			else
			{
				result = Value;
				TagID = 0;
			}
		else
		{
			result = Value;
			TagID = 0;
		}
		return result;
	}
    }

	/// <summary>
	/// Adds no members; it exposes the same static members under another class name.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class Unit : __Global
    {

    }
}
namespace SBUtils
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.IO;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public partial class TSBDisposableBase : IDisposable
    {
        /// <summary>
        /// Set by Dispose(bool); overrides should call the base so the flag is kept.
        /// </summary>
        protected bool em; //* disposed
        protected virtual void Dispose(bool Disposing)
        {
            em = true;
        }
        public TSBDisposableBase()
        {
            em = false;
        }
        /// <summary>
        /// Runs the virtual Dispose(true) and then suppresses finalization for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
namespace SBASN1Tree
{

	using System;
	using System.Runtime.InteropServices;
	using System.Collections.Generic;
	using System.IO;
	using SBASN1;
	using SBUtils;

    /// <summary>
    /// Base for tag tree nodes. It holds the identifier byte, the header flag and the offset and
    /// size fields. Those fields are protected internal so loading code in the assembly can fill
    /// them, while callers see them read-only.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElASN1CustomTag : TSBDisposableBase
    {
        protected byte FTagId;
        protected Boolean FWriteHeader;

        protected internal Boolean FUndefSize;
        protected internal long FTagOffset;
        protected internal long FTagSize;
        protected internal int FTagHeaderSize;
        protected internal long FTagContentSize;
        protected internal int FDepth;
        /// <summary>
        /// Base tags report primitive; IsConstrained and CheckType both read this.
        /// </summary>
        protected virtual bool GetConstrained()
        {
            return false;
        }
        /// <summary>
        /// Low five bits of the identifier: 0x30 gives 16.
        /// </summary>
        protected byte GetTagNum()
        {
            return (byte)(FTagId & 0x1F);
        }
        protected internal virtual long GetEncodedLen()
        {
            return 0;
        }
        /// <summary>
        /// Builds the identifier and length header for Len from TagId, using the same steps as
        /// ASN1WriteTagAndLength: Len 127 gives TagId 7F, and Len 128 gives TagId 81 80.
        /// </summary>
        protected internal byte[] ComposeHeader(long Len)
        {
            long L;
            long I;
            byte[] Result = null;
            
            if (Len <= 127)
                L = 1;
            else
            {
                L = 1;
                I = Len;
                while (I > 0)
                {
                    I = I >> 8;
                    L++;
                }
            }
            SBUtils.__Global.SetLength(ref Result, (int)(L + 1));
            Result[0] = TagId;
            if (L == 1)
                Result[1] = (byte)Len;
            else
            {
                Result[1] = (byte)(0x80 + L - 1);
                for (int J = 2; J <= L; J++)
                    Result[J] = (byte)((Len >> (int)((L - J) * 8)) & 0xFF);
            }
            return Result;
        }
        protected internal virtual bool UnknownSize()
        {
            return false;
        }
        /// <summary>
        /// Headers are written unless WriteHeader is cleared.
        /// </summary>
        public TElASN1CustomTag()
        {
            FWriteHeader = true;
            FDepth = 0;
        }
        public virtual bool LoadFromBuffer(byte[] Buffer)
        {
            return false;
        }
        /// <summary>
        /// Rejects Count above G_MaxASN1BufferLength before copying. Otherwise it copies the range
        /// into a new array and hands it to the one-argument overload, which is false in this base
        /// class.
        /// </summary>
        public virtual bool LoadFromBuffer(byte[] Buffer, int StartIndex, int Count)
        {
            bool result;
            if (Count > __Global.G_MaxASN1BufferLength)
			{
				result = false;
				return result;
			}
			byte[] arrayBuffer = new byte[Count];
			SBUtils.__Global.Move(Buffer, StartIndex, arrayBuffer, 0, Count);
			result = LoadFromBuffer(arrayBuffer);
            return result;
        }
        /// <summary>
        /// Grows Buffer to Size if it is smaller, then saves at index 0. With a non-zero Size the
        /// buffer is trimmed to the resulting Size; with 0 it is left as is, so the returned Size
        /// can be used to allocate.
        /// </summary>
        public bool SaveToBuffer(ref byte[] Buffer, ref int Size)
        {
            bool result;
            if (Size > ((Buffer != null) ? ((System.Array)Buffer).Length : 0))
                Buffer = new byte[Size];
            if (Size == 0)
                result = SaveToBuffer(ref Buffer, 0, ref Size);
            else
            {
                result = SaveToBuffer(ref Buffer, 0, ref Size);
                SBUtils.__Global.SetLength(ref Buffer, Size);
            }
            return result;
        }
        public virtual bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
        {
            return false;
        }
        /// <summary>
        /// Compares the full identifier byte and the constructed state; a tag with the right number
        /// but another class does not match.
        /// </summary>
        public bool CheckType(byte TagId, bool Constrained)
        {
            return (FTagId == TagId) && 
                (Constrained == this.IsConstrained);
        }
        public virtual bool LoadFromStream(Stream Stream, [Optional, DefaultParameterValueAttribute(0)] long Count)
        {
            return false;
        }
        public virtual void SaveToStream(Stream Stream)
        {
        }
        public byte TagId { get { return FTagId; } set { FTagId = value; } }
        public bool UndefSize { get { return FUndefSize; } set { FUndefSize = value; } }
        public bool WriteHeader { get { return FWriteHeader; } set { FWriteHeader = value; } }
        public bool IsConstrained { get { return GetConstrained(); } }
        public byte TagNum
        {
            get
            {
                return this.GetTagNum();
            }
        }
        public long TagOffset { get { return FTagOffset; } }
        public long TagSize { get { return FTagSize; } }
        public int TagHeaderSize { get { return FTagHeaderSize; } }
        public long TagContentSize { get { return FTagContentSize; } }
        public int Depth { get { return FDepth; } }
    }
}
