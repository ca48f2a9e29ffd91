/*
 * Encodes ASN.1 values in BER form in two ways. The asn1Add* routines emit identifier, length and
 * content bytes one call at a time through the static asn1WriteFunc delegate, which must be
 * assigned before any of them run; values opened with asn1AddSeq or asn1AddSet use indefinite
 * length and are ended by asn1CloseConstrained. Whether asn1AddTag trims INTEGER bytes or adds the
 * BIT STRING unused-bits byte is decided by IsUniType, which resolves a tag through the shared
 * static EquList filled by asn1AddTypeEqu. The Write* routines instead return complete
 * tag-length-value byte arrays, many of them through WritePrimitive or WritePrimitiveSeq, with
 * lengths from WriteSize. Two exception types deriving from EZalreNoError are declared at the end.
 */
using System;
using System.Text;
using SBUtils;
using System.Runtime.InteropServices;
using SBASN1;

namespace SBASN1
{
  /// <summary>
  /// Contains helper functions to facilitate ASN.1 encoding.
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public partial class __Global
  {
    /// <summary>
    /// The delegate that needs to be set to the function that writes ASN.1 data to the destination
    /// stream.
    /// </summary>
    public static asn1tWriteFunc asn1WriteFunc;
    /// <summary>
    /// Universal-class tag numbers; asn1T61String and asn1TeletexStr share the value 20.
    /// </summary>
    public const int asn1Boolean = 1;
    public const int asn1Integer = 2;
    public const int asn1BitStr = 3;
    public const int asn1OctetStr = 4;
    public const int asn1NULL = 5;
    public const int asn1Object = 6;
    public const int asn1Real = 9;
    public const int asn1Enumerated = 10;
    public const int asn1UTF8String = 12;
    public const int asn1Sequence = 16;
    public const int asn1Set = 17;
    public const int asn1NumericStr = 18;
    public const int asn1PrintableStr = 19;
    public const int asn1T61String = 20;
    public const int asn1TeletexStr = 20;
    public const int asn1IA5String = 22;
    public const int asn1UTCTime = 23;
    public const int asn1GeneralizedTime = 24;
    public const int asn1VisibleStr = 26;
    public const int asn1GeneralStr = 27;
    public const int asn1A0 = 0;
    public const int asn1A1 = 1;
    public const int asn1A2 = 2;
    public const int asn1A3 = 3;
    public const int asn1A4 = 4;
    public const int asn1A5 = 5;
    public const int asn1A6 = 6;
    public const int asn1A7 = 7;
    public const int asn1A8 = 8;
    /// <summary>
    /// Tag classes; asn1AddTag shifts (TagType - asn1tUniversal) into the top two identifier bits,
    /// so asn1tSpecific (2) gives 0x80 and asn1tPrivate (3) gives 0xC0.
    /// </summary>
    public const int asn1tUniversal = 0;
    public const int asn1tApplication = 1;
    public const int asn1tSpecific = 2;
    public const int asn1tPrivate = 3;
    public const int asn1tEOC = 4;
    /// <summary>
    /// Passed as the Revert flag to WriteRepackedBits for multi-byte tag numbers, so with true the
    /// Tag array is read from its last byte toward its first.
    /// </summary>
    public static bool asn1RevertTagBytes = true;
    public static bool asn1RevertReadInts = true;
    /// <summary>
    /// Maximum allowed nesting depth for ASN.1 objects.
    /// </summary>
    public const int SB_MAX_ASN1_DEPTH = 1000;
    internal const int asn1MaxTagSize = 100;
    /// <summary>
    /// Holds TTypeEqu entries appended by asn1AddTypeEqu and scanned by IsUniType; being static,
    /// each mapping added affects all later asn1AddTag calls in the process.
    /// </summary>
    internal static ArrayList EquList = new ArrayList();

    /// <summary>
    /// Writes one identifier, a length and, for primitive tags, the content through asn1WriteFunc
    /// and returns true, or returns false before writing anything when TagSize is below 1 or a
    /// multi-byte tag starts with a zero byte. With Revert set, Data holds its least significant
    /// byte first and is emitted from the end; BitRest is the unused-bits count written before BIT
    /// STRING content.
    /// </summary>
    public static bool asn1AddTag(byte[] Stream, short TagType, bool TagConstrained, byte[] Tag, int TagSize, int Size, 
      [DefaultParameterValue(null)] byte[] Data, [DefaultParameterValue(false)] bool Revert, [DefaultParameterValue(0)] int BitRest)
    {
      byte TmpTag;
      byte Tmp;
      int I, J, LenSize;
      bool Result = false;
      if (TagSize < 1) 
        return Result;
      // Example: class asn1tUniversal with TagConstrained true gives 0x20, which OR-ed with tag 16
      // becomes the SEQUENCE identifier 0x30.
      TmpTag = (byte)((TagType - asn1tUniversal) << 6 | (TagConstrained ? 1 : 0) << 5);
      // Tag numbers below 30 held in one byte fit in the low five identifier bits; anything else
      // sets those bits to 31 and follows them with the tag number in base-128 groups.
      if ((TagSize == 1) && (Tag[0] < 30))
      {
        TmpTag |= Tag[0];
        I = TmpTag;
        // BitConverter.GetBytes uses machine byte order, so writing one byte at offset 0 emits the
        // low byte on little-endian platforms; the other one-byte writes below do the same.
        __Global.asn1WriteFunc.Invoke(Stream, BitConverter.GetBytes((int)I), 1, 0);
      }
      else
      {
        if (Tag[0] == 0)
          return Result;
        TmpTag |= 31;
        I = TmpTag;
        __Global.asn1WriteFunc.Invoke(Stream, BitConverter.GetBytes((int)I), 1, 0);
        __Global.WriteRepackedBits(Stream, Tag, TagSize, __Global.asn1RevertTagBytes, true);
      }
      // LenSize keeps the caller's Size while J becomes the encoded content length, grown for BIT
      // STRING or shrunk for INTEGER.
      J = Size;
      LenSize = J;
      /* Length */
      if (Size > 0 && !TagConstrained)
      {
        if (Revert)
          I = Size - 1;
        else
          I = 0;
        // BIT STRING content carries one extra leading byte for the unused-bit count, so the
        // length grows by one.
        if (IsUniType(TagType, Tag, TagSize, (byte)__Global.asn1BitStr))
          J++;
        // Strips redundant sign bytes: a 0x00 before a byte with bit 7 clear, or a 0xFF before a
        // byte with bit 7 set, adds nothing, and at least one byte stays. Example: asn1AddInt(128)
        // on little-endian passes 80 00 00 00 with Revert; two zeros go, J becomes 2 and the
        // content is 00 80.
        if (IsUniType(TagType, Tag, TagSize, (byte)__Global.asn1Integer))
          while (J > 1)
          {
            if (Revert)
              Tmp = Data[I - 1];
            else
              Tmp = Data[I + 1];
            if ((Data[I] == 0) && ((Tmp & 0x80) == 0) || ((Data[I] == 0xFF) && ((Tmp & 0x80) == 0x80)))
            {
              J--;
              if (Revert)
                I--;
              else
                I++;
            }
            else
              break;
          }
      }
      // A Size of zero or less writes a bare length byte: 0x80 opens an indefinite-length
      // constructed value to be ended by asn1CloseConstrained, and 0 gives an empty primitive,
      // without the BIT STRING extra byte.
      if (LenSize <= 0)
      {
        if (TagConstrained)
          Tmp = (byte)0x80;
        else
          Tmp = (byte)0;
        LenSize = Tmp;
        __Global.asn1WriteFunc.Invoke(Stream, BitConverter.GetBytes((int)LenSize), 1, 0);
        return true;
      }
      if (J <= 127)
      { // short from
        Tmp = (byte)J;
        LenSize = Tmp;
        __Global.asn1WriteFunc.Invoke(Stream, BitConverter.GetBytes((int)LenSize), 1, 0);
      }
      else
      {
        // Long form is 0x80 plus the number of bytes J needs, then those bytes most significant
        // first via WriteRevertBytes; for J = 1000, noOfBits gives 10, so 0x82 then 0x03 0xE8 on a
        // little-endian platform.
        Tmp = (byte)(0x80 + ((__Global.noOfBits(J) + 7) / 8));
        if (Tmp == 255)
          throw new EElASN1Error("Data size too large");
        LenSize = Tmp;
        __Global.asn1WriteFunc.Invoke(Stream, BitConverter.GetBytes((int)LenSize), 1, 0);
        __Global.WriteRevertBytes(Stream, BitConverter.GetBytes((int)J), Tmp & 0x7F);
      }
      // Constructed tags with a positive Size get only their definite length here; their content
      // comes from later calls.
      if (Size > 0 && !TagConstrained)
      {
        // The unused-bits byte goes first, and J falls back to Size because that byte was counted
        // in the length but is not part of Data.
        if (IsUniType(TagType, Tag, TagSize, (byte)__Global.asn1BitStr))
        {
          __Global.asn1WriteFunc.Invoke(Stream, BitConverter.GetBytes((int)BitRest), 1, 0);
          J = Size;
        }
        // After INTEGER trimming, reverted output starts at Data[J-1], which equals I, while
        // forward output writes J bytes from offset I.
        if (Revert)
          __Global.WriteRevertBytes(Stream, Data, J);
        else
          __Global.asn1WriteFunc.Invoke(Stream, Data, J, I);
      }
      return true;
    }

    public static void asn1ParseStream(byte[] Stream, asn1tCallBackFunc CallBack)
    {
    }

    public static bool asn1AddTag(byte[] Stream, short TagType, bool TagConstrained, byte Tag, int Size, 
      [DefaultParameterValue(null)] byte[] Data, [DefaultParameterValue(false)] bool Revert, [DefaultParameterValue(0)] int BitRest)
    {
      return __Global.asn1AddTag(Stream, TagType, TagConstrained, new byte[] { Tag }, 1, Size, Data, Revert, BitRest);
    }

    /// <summary>
    /// BitConverter yields the int least significant byte first on little-endian platforms, which
    /// is why Revert defaults to true: asn1AddTag then emits it most significant first and trimmed,
    /// so 5 becomes 02 01 05.
    /// </summary>
    public static bool asn1AddInt(byte[] Stream, int Value, [DefaultParameterValue(true)] bool Revert) =>
      asn1AddTag(Stream, (short)asn1tUniversal, false, (byte)asn1Integer, (int)4, BitConverter.GetBytes(Value), Revert, 0);

    /// <summary>
    /// Emits 01 01 FF for true and 01 01 00 for false.
    /// </summary>
    public static bool asn1AddBool(byte[] Stream, bool Value) =>
      asn1AddTag(Stream, (short)asn1tUniversal, false, (byte)asn1Boolean, (int)1, new byte[] 
        { (byte)(Value ? 0xFF : 0) }, false, 0);


    /// <summary>
    /// A null Value gives Size 0, so only the tag 0x1A and a zero length are written.
    /// </summary>
    public static bool asn1AddStr(byte[] Stream, byte[] Value) =>
      asn1AddTag(Stream, (short)asn1tUniversal, false, (byte)asn1VisibleStr, Value != null ? Value.Length : 0, Value, false, 0);

    public static bool asn1AddBuf(byte[] Stream, byte[] Value, int Size) =>
      asn1AddTag(Stream, (short)asn1tUniversal, false, (byte)asn1OctetStr, Size, Value, false, 0);

    /// <summary>
    /// Opens a SEQUENCE as 0x30 0x80; each such call needs a matching asn1CloseConstrained after
    /// its contents.
    /// </summary>
    public static bool asn1AddSeq(byte[] Stream) =>
      asn1AddConstrained(Stream, (short)asn1tUniversal, (byte)asn1Sequence, 0);


    public static bool asn1AddSet(byte[] Stream) =>
      asn1AddConstrained(Stream, (short)asn1tUniversal, (byte)asn1Set, 0);


    public static bool asn1AddConstrained(byte[] Stream, short TagType, byte[] Tag, int TagSize, [DefaultParameterValue(0)] int Size) =>
      asn1AddTag(Stream, TagType, true, Tag, TagSize, Size, null, false, 0);


    public static bool asn1AddConstrained(byte[] Stream, short TagType, byte Tag, [DefaultParameterValue(0)] int Size) =>
      asn1AddConstrained(Stream, TagType, new byte[] { Tag }, 1, Size);


    /// <summary>
    /// Writes the two zero end-of-contents bytes that close one indefinite-length value; a ushort
    /// zero gives two zero bytes on any byte order.
    /// </summary>
    public static void asn1CloseConstrained(byte[] Stream) =>
      __Global.asn1WriteFunc.Invoke(Stream, BitConverter.GetBytes((ushort)0), 2, 0);

    /// <summary>
    /// Types match only when class, tag length and every tag byte are equal.
    /// </summary>
    internal static bool CompareTypes(short TagType1, byte[] Tag1, int TagSize1, short TagType2, byte[] Tag2, int TagSize2)
    {
      int I;
      bool Result = false;
      if ((TagType1 != TagType2) || (TagSize1 != TagSize2))
        return Result;
      for (I = 0; I < TagSize1; I++)
        if (Tag1[I] != Tag2[I])
          return Result;
      return true;
    }

    /// <summary>
    /// Makes asn1AddTag treat the first type as the second when checking for INTEGER or BIT STRING,
    /// e.g. mapping a context-specific tag to universal INTEGER makes its content trimmed.
    /// </summary>
    public static void asn1AddTypeEqu(short TagType1, byte[] Tag1, int TagSize1, short TagType2, byte[] Tag2, int TagSize2)
    {
      TTypeEqu Item = new TTypeEqu(TagType1, Tag1, TagSize1, TagType2, Tag2, TagSize2);
      __Global.EquList.Add(Item);
    }

    public static void asn1AddTypeEqu(short TagType1, byte[] Tag1, int TagSize1, byte Tag2) =>
      asn1AddTypeEqu(TagType1, Tag1, TagSize1, (short)asn1tUniversal, new byte[] { Tag2 }, 1);

    internal static bool IsUniType(short TagType, byte[] Tag, int TagSize, byte Uni)
    {
      int I;
      TTypeEqu TypeEqu;
      for (I = 1; I <= __Global.EquList.Count; I++)
      {
        TypeEqu = __Global.EquList[I - 1] as TTypeEqu;
        if (CompareTypes(TagType, Tag, TagSize, TypeEqu.TagType1, TypeEqu.Tag1, TypeEqu.TagSize1))
        {
          TagType = TypeEqu.TagType2;
          Tag = TypeEqu.Tag2;
          TagSize = TypeEqu.TagSize2;
          I = 0;
        }
      }
      // Only a final single-byte universal tag equal to Uni counts.
      return (TagType == asn1tUniversal) && (TagSize == 1) && (Tag[0] == Uni);
    }

    /// <summary>
    /// Counts significant bits by shifting right until zero: 0 gives 0, 200 gives 8, 1000 gives 10;
    /// values of zero or less give 0.
    /// </summary>
    internal static int noOfBits(int Bits)
    {
      int Result = 0;
      while (Bits > 0)
      {
        Bits >>= 1;
        Result++;
      }
      return Result;
    }

    /// <summary>
    /// Writes Data[Size-1] down to Data[0], one byte per call, so a least-significant-first buffer
    /// comes out most significant first.
    /// </summary>
    internal static void WriteRevertBytes(byte[] Stream, byte[] Data, int Size)
    {
      while (Size > 0)
      {
        __Global.asn1WriteFunc.Invoke(Stream, Data, 1, Size - 1);
        Size--;
      }
    }

    /// <summary>
    /// Writes the integer in Data as base-128 groups, most significant first, with bit 7 set on
    /// every group but the last, as used for multi-byte tag numbers. Revert means Data stores its
    /// most significant byte last; PackedBytes drops leading zero bytes, keeping at least one.
    /// </summary>
    internal static void WriteRepackedBits(byte[] Stream, byte[] Data, int Size, [DefaultParameterValue(false)] bool Revert, [DefaultParameterValue(false)] bool PackedBytes)
    {
      int V, BitSize, ByteSize, Pos, BitPos, Rest;
      if (Revert)
        Pos = Size - 1;
      else
        Pos = 0;
      if (PackedBytes)
        while (Size > 1 && Data[Pos] == 0x00)
        {
          Size--;
          if (Revert)
            Pos--;
          else
            Pos++;
        }
      // BitPos counts the unconsumed bits of the current byte, starting with the significant bits
      // of the top byte, and BitSize the total significant bits, so ByteSize is the number of
      // 7-bit groups rounded up.
      BitPos = __Global.noOfBits(Data[Pos]);
      BitSize = BitPos + (Size - 1) * 8;
      ByteSize = (BitSize + 6) / 7;
      if (BitPos == 0)
        BitPos += 7;
      V = (ByteSize > 1) ? 128 : 0;
      // When BitSize is not a multiple of 7, the first group takes only Rest bits, from the top
      // byte alone or, when it has fewer, from it and the next. Example: the single byte 0xC8
      // gives BitSize 8, ByteSize 2 and Rest 1, so the first byte written is 0x80 | 1 = 0x81 and
      // BitPos drops to 7.
      Rest = BitSize % 7;
      if (Rest > 0)
      {
        if (Rest > BitPos)
        {
          V |= ((Data[Pos] & ~(0xFF << BitPos)) << (Rest - BitPos));
          if (Revert)
            Pos--;
          else
            Pos++;
          BitPos = 8 - Rest + BitPos;
          V |= Data[Pos] >> BitPos;
        }
        else
        {
          V |= ((Data[Pos] >> (BitPos - Rest)) & ~(0xFF << Rest));
          BitPos -= Rest;
        }
        __Global.asn1WriteFunc.Invoke(Stream, BitConverter.GetBytes((int)V), 1, 0);
        ByteSize--;
      }
      if (BitPos == 0)
        BitPos += 7;
      while (ByteSize > 0)
      {
        if (ByteSize > 1)
          V = 128;
        else
          V = 0;
        // With at most 7 bits left in the current byte, a group joins those low bits with the top
        // 7 - BitPos bits of the next byte, which then has BitPos + 1 bits left; with 8 left, the
        // group is the top 7 bits and one bit remains.
        if (BitPos <= 7)
        {
          V |= ((Data[Pos] & ~(0xFF << BitPos)) << (7 - BitPos));
          if (Revert)
            Pos--;
          else
            Pos++;
          V |= Data[Pos] >> (BitPos + 1);
          BitPos++;
        }
        else
        {
          V |= ((Data[Pos] & 0xFE) >> 1);
          BitPos -= 7;
        }
        __Global.asn1WriteFunc.Invoke(Stream, BitConverter.GetBytes((int)V), 1, 0);
        ByteSize--;
      }
    }

    /// <summary>
    /// Formats the last two decimal digits of Value with a leading zero: 5 gives "05" and 23 gives
    /// "23"; asn1Enumerated is 10 and serves as the base, so 123 also gives "23".
    /// </summary>
    private static string el(ushort Value) => ((Value / asn1Enumerated % asn1Enumerated).ToString()) + ((Value % asn1Enumerated).ToString());



    /* Helper routines to facilitate upper level encoding/decoding.                 */
    public static byte[] WriteSequence(byte[][] Strings) => __Global.WritePrimitiveSeq(0x30, Strings);


    /// <summary>
    /// Elements that are not byte[] become null through the as cast and add no bytes; an empty list
    /// gives 30 00.
    /// </summary>
    public static byte[] WriteSequence(ArrayList Values)
    {
      byte[][] Strings = null;
      try
      {
        Strings = new byte[Values.Count][];
        {
          int LastIndex = Values.Count - 1;
          int I = 0;
          if (I <= LastIndex)
          {
            LastIndex++;
            do
            {
              Strings[I] = Values[I] as byte[];
              I++;
            } while (I != LastIndex);
          }
        }
        return __Global.WritePrimitiveSeq(0x30, Strings);
      }
      finally
      {
        Strings = null;
      }
    }


    /// <summary>
    /// Concatenates already-encoded elements under one tag byte with a definite length; the tag is
    /// written as given, so callers pass a full identifier such as 0x30 or 0xA0. Example: elements
    /// of 3 and 5 bytes give SeqSize 8 and a 10-byte result starting 30 08 for a sequence.
    /// </summary>
    public static byte[] WritePrimitiveSeq(byte Tag, byte[][] Strings)
    {
      int I;
      uint SeqSize = 0;
      {
        int LastIndex = ((Strings != null) ? Strings.Length : 0) - 1;
        I = 0;
        if (I <= LastIndex)
        {
          LastIndex++;
          do
          {
            // The total is summed as a uint, and null elements count as zero bytes.
            SeqSize = (uint)(SeqSize + ((Strings[I] != null) ? Strings[I].Length : 0));
            I++;
          } while (I != LastIndex);
        }
      }
      byte[] SeqSizeBytes = null;
      byte[] Result;
      try
      {
        SeqSizeBytes = __Global.WriteSize(SeqSize);
        // 1 byte for the SEQUENCE Tag itself
        Result = new byte[1 + ((SeqSizeBytes != null) ? SeqSizeBytes.Length : 0) + SeqSize];
        Result[0] = Tag;
        SBUtils.__Global.Move(SeqSizeBytes, 0, Result, 1, (SeqSizeBytes != null) ? SeqSizeBytes.Length : 0);
        I = 1 + ((SeqSizeBytes != null) ? SeqSizeBytes.Length : 0);
        {
          int LastIndex = ((Strings != null) ? Strings.Length : 0) - 1;
          int J = 0;
          if (J <= LastIndex)
          {
            LastIndex++;
            do
            {
              // SeqSizeBytes is reused here to hold the current element.
              SeqSizeBytes = Strings[J];
              SBUtils.__Global.Move(SeqSizeBytes, 0, Result, I, (SeqSizeBytes != null) ? SeqSizeBytes.Length : 0);
              I += (SeqSizeBytes != null) ? SeqSizeBytes.Length : 0;
              J++;
            } while (J != LastIndex);
          }
        }
      }
      finally
      {
        SeqSizeBytes = null;
      }
      return Result;
    }


    public static byte[] WriteSet(byte[][] Strings) => __Global.WritePrimitiveSeq(0x31, Strings);


    public static byte[] WriteA0(byte[][] Strings) => __Global.WritePrimitiveSeq(0xA0, Strings);


    /// <summary>
    /// Wraps one already-encoded value under context-specific constructed tag [0]; 4 bytes of data
    /// give A0 04 followed by them.
    /// </summary>
    public static byte[] WriteExplicit(byte[] Data) => __Global.WritePrimitive(0xA0, Data);


    /// <summary>
    /// Treats Data as an unsigned big-endian number: leading zero bytes are dropped, null, empty or
    /// all-zero input gives the single content byte 00, and a 0x00 is prepended when the top
    /// remaining byte has bit 7 set so it is not read as negative. Example: 00 00 80 01 gives
    /// content 00 80 01, so with TagID 2 the result is 02 03 00 80 01.
    /// </summary>
    public static byte[] WriteInteger(byte[] Data, byte TagID)
    {
      byte[] Tmp = null;
      int I;
      byte[] Result;
      try
      {
        I = 0;
        while (((I <= ((Data != null) ? Data.Length : 0) - 1)) && (Data[I] == 0x00))
          I++;
        if (I > ((Data != null) ? Data.Length : 0) - 1)
        {
          Tmp = new byte[1];
          Tmp[0] = 0x00;
        }
        else
        {
          if (Data[I] >= 0x80)
          {
            Tmp = new byte[((Data != null) ? Data.Length : 0) - I + 1];
            Tmp[0] = 0x00;
            SBUtils.__Global.Move(Data, I, Tmp, 1, ((Data != null) ? Data.Length : 0) - I);
          }
          else
          {
            Tmp = new byte[((Data != null) ? Data.Length : 0) - I];
            SBUtils.__Global.Move(Data, I, Tmp, 0, ((Data != null) ? Data.Length : 0) - I);
          }
        }
        Result = WritePrimitive(TagID, Tmp);
      }
      finally
      {
        Tmp = null;
      }
      return Result;
    }


    public static byte[] WriteInteger(int Number, byte TagID)
    {
      byte[] Result;
      if (Number == 0)
      {
        byte[] Zero = new byte[1];
        Result = WriteInteger(Zero, TagID);
      }
      else
      {
        Result = new byte[4];
        SBUtils.__Global.FillChar(Result, ((Result != null) ? Result.Length : 0), (byte)0, 0);
        int I = ((Result != null) ? Result.Length : 0) - 1;
        while (Number != 0)
        {
          Result[I] = (byte)(Number & 0xFF);
          Number >>= 8;
          I--;
        }
        Result = SBUtils.__Global.CloneBuffer(Result, I + 1, ((Result != null) ? Result.Length : 0) - I - 1);
        Result = WriteInteger(Result, TagID);
      }
      return Result;
    }


    /// <summary>
    /// Data is taken as already-encoded OID content and only gets tag 6 and a length.
    /// </summary>
    public static byte[] WriteOID(byte[] Data) => __Global.WritePrimitive((byte)asn1Object, Data);


    public static byte[] WritePrintableString(string Data) => __Global.WriteStringPrimitive((byte)asn1PrintableStr, Data);


    public static byte[] WriteUTF8String(string Data) => __Global.WriteStringPrimitive((byte)asn1UTF8String, SBUtils.__Global.StrToUTF8(Data));


    public static byte[] WriteIA5String(string Data) => __Global.WriteStringPrimitive((byte)asn1IA5String, Data);


    public static byte[] WritePrintableString(byte[] Data) => __Global.WritePrimitive((byte)asn1PrintableStr, Data);


    public static byte[] WriteUTF8String(byte[] Data) => __Global.WritePrimitive((byte)asn1UTF8String, Data);


    public static byte[] WriteIA5String(byte[] Data) => __Global.WritePrimitive((byte)asn1IA5String, Data);


    public static byte[] WriteUTCTime(string Data) => __Global.WriteStringPrimitive((byte)asn1UTCTime, Data);


    /// <summary>
    /// Builds the text as the year, then month, day, hour, minute and second as two digits each,
    /// then Z; the fields of T are used as they are, with no time-zone conversion.
    /// </summary>
    public static byte[] WriteGeneralizedTime(DateTime T)
    {
      byte[] Data = null;
      byte[] Tmp = null;
      byte[] Result;
      try
      {
        StringBuilder Builder = new StringBuilder();
        Builder.Append(T.Year.ToString());
        Builder.Append(__Global.el((ushort)T.Month));
        Builder.Append(__Global.el((ushort)T.Day));
        Builder.Append(__Global.el((ushort)T.Hour));
        Builder.Append(__Global.el((ushort)T.Minute));
        Builder.Append(__Global.el((ushort)T.Second));
        Builder.Append("Z");
        Tmp = Encoding.UTF8.GetBytes(Builder.ToString());
        Data = new byte[(Tmp != null) ? Tmp.Length : 0];
        SBUtils.__Global.Move(Tmp, 0, Data, 0, (Tmp != null) ? Tmp.Length : 0);
        Result = WritePrimitive((byte)asn1GeneralizedTime, Data);
      }
      finally
      {
        Data = null;
        Tmp = null;
      }
      return Result;
    }


    /// <summary>
    /// Definite-length encoding in short form, or with one to four length bytes. For example, 200
    /// gives 0x81 0xC8 and 1000 gives 0x82 0x03 0xE8.
    /// </summary>
    public static byte[] WriteSize(uint Size)
    {
      byte[] Result;
      if (Size < 128)
      {
        Result = new byte[1];
        Result[0] = (byte)Size;
      }
      else
      {
        if ((Size >= 128) && (Size < 256))
        {
          Result = new byte[2];
          Result[0] = 0x81;
          Result[1] = (byte)Size;
        }
        else
        {
          // Sizes from 256 up take two, three or four length bytes, most significant first; 70000
          // (0x11170) gives N = 3 and 83 01 11 70.
          int N = (Size < 0x10000) ? 2 : ((Size < 0x1000000) ? 3 : 4);
          Result = new byte[N + 1];
          Result[0] = (byte)(0x80 + N);
          for (int K = 1; K <= N; K++)
            Result[K] = (byte)(Size >> (8 * (N - K)));
        }
      }
      return Result;
    }


    /// <summary>
    /// The length counts one extra content byte holding the unused-bit count, always 0 here, so
    /// Data is encoded as whole bytes; two data bytes give 03 03 00 followed by them.
    /// </summary>
    public static byte[] WriteBitString(byte[] Data)
    {
      byte[] Size = null;
      byte[] Result;
      try
      {
        Size = __Global.WriteSize((uint)((Data != null) ? Data.Length : 0) + 1);
        Result = new byte[1 + ((Size != null) ? Size.Length : 0) + 1 + ((Data != null) ? Data.Length : 0)];
        Result[0] = (byte)asn1BitStr;
        SBUtils.__Global.Move(Size, 0, Result, 1, (Size != null) ? Size.Length : 0);
        Result[1 + ((Size != null) ? Size.Length : 0)] = (byte)0;
        SBUtils.__Global.Move(Data, 0, Result, 1 + ((Size != null) ? Size.Length : 0) + 1, (Data != null) ? Data.Length : 0);
      }
      finally
      {
        Size = null;
      }
      return Result;
    }


    /// <summary>
    /// The string is encoded as UTF-8, and its byte count, not its character count, goes into the
    /// length.
    /// </summary>
    public static byte[] WriteOctetString(string Data)
    {
      byte[] Size = null;
      byte[] Ids = null;
      byte[] Result;
      try
      {
        Ids = Encoding.UTF8.GetBytes(Data);
        Size = __Global.WriteSize((uint)((Ids != null) ? Ids.Length : 0));
        Result = new byte[1 + ((Size != null) ? Size.Length : 0) + ((Ids != null) ? Ids.Length : 0)];
        Result[0] = (byte)asn1OctetStr;
        SBUtils.__Global.Move(Size, 0, Result, 1, (Size != null) ? Size.Length : 0);
        SBUtils.__Global.Move(Ids, 0, Result, 1 + ((Size != null) ? Size.Length : 0), (Ids != null) ? Ids.Length : 0);
      }
      finally
      {
        Size = null;
      }
      return Result;
    }


    public static byte[] WriteOctetString(byte[] Data)
    {
      byte[] Size = null;
      byte[] Result;
      try
      {
        Size = __Global.WriteSize((uint)((Data != null) ? Data.Length : 0));
        Result = new byte[1 + ((Size != null) ? Size.Length : 0) + ((Data != null) ? Data.Length : 0)];
        Result[0] = (byte)asn1OctetStr;
        SBUtils.__Global.Move(Size, 0, Result, 1, (Size != null) ? Size.Length : 0);
        SBUtils.__Global.Move(Data, 0, Result, 1 + ((Size != null) ? Size.Length : 0), (Data != null) ? Data.Length : 0);
      }
      finally
      {
        Size = null;
      }
      return Result;
    }


    /// <summary>
    /// The length and the number of bytes copied from the result of BytesOfString both equal the
    /// character count of Data.
    /// </summary>
    public static byte[] WriteVisibleString(string Data)
    {
      byte[] Size = null;
      byte[] Ids = null;
      byte[] Result;
      try
      {
        Size = __Global.WriteSize((uint)((Data != null) ? Data.Length : 0));
        Result = new byte[1 + ((Size != null) ? Size.Length : 0) + ((Data != null) ? Data.Length : 0)];
        Result[0] = (byte)asn1VisibleStr;
        SBUtils.__Global.Move(Size, 0, Result, 1, (Size != null) ? Size.Length : 0);
        Ids = SBUtils.__Global.BytesOfString(Data);
        SBUtils.__Global.Move(Ids, 0, Result, 1 + ((Size != null) ? Size.Length : 0), (Data != null) ? Data.Length : 0);
      }
      finally
      {
        Size = null;
      }
      return Result;
    }


    /// <summary>
    /// Fixed three-byte encoding: tag 01, length 01, then FF for true or 00 for false.
    /// </summary>
    public static byte[] WriteBoolean(bool Data)
    {
      byte[] Result = new byte[3];
      Result[0] = 0x01;
      Result[1] = 0x01;
      if (Data)
        Result[2] = 0xFF;
      else
        Result[2] = 0x00;
      return Result;
    }


    /// <summary>
    /// NULL is tag 05 with zero length and no content.
    /// </summary>
    public static byte[] WriteNULL()
    {
      byte[] Result = new byte[2];
      Result[0] = (byte)asn1NULL;
      Result[1] = 0;
      return Result;
    }


    /// <summary>
    /// Core single-value builder: tag byte, WriteSize length, then Data; null Data gives just the
    /// tag and 00.
    /// </summary>
    public static byte[] WritePrimitive(byte Tag, byte[] Data)
    {
      byte[] Size = null;
      byte[] Result;
      try
      {
        Size = __Global.WriteSize((uint)((Data != null) ? Data.Length : 0));
        Result = new byte[1 + ((Size != null) ? Size.Length : 0) + ((Data != null) ? Data.Length : 0)];
        // Write Tags..
        Result[0] = Tag;
        SBUtils.__Global.Move(Size, 0, Result, 1, (Size != null) ? Size.Length : 0);
        SBUtils.__Global.Move(Data, 0, Result, 1 + ((Size != null) ? Size.Length : 0), (Data != null) ? Data.Length : 0);
      }
      finally
      {
        Size = null;
      }
      return Result;
    }








    /// <summary>
    /// Conversion of Data to bytes is left to BytesOfString; the bytes are then wrapped by
    /// WritePrimitive.
    /// </summary>
    public static byte[] WriteStringPrimitive(byte Tag, string Data)
    {
      byte[] SymData = null;
      byte[] Result;
      try
      {
        // Convert to to bytes
        SymData = SBUtils.__Global.BytesOfString(Data);
        Result = WritePrimitive(Tag, SymData);
      }
      finally
      {
        SymData = null;
      }
      return Result;
    }

    internal static byte[] WriteStringPrimitive(byte Tag, byte[] Data) =>
      //equivalent to the string version above. 
      // This method doesn't perform string encoding. The encoding needs to be performed by a caller.
      __Global.WritePrimitive(Tag, Data);
  }

  /// <summary>
  /// Declares nothing of its own; its members are those inherited from __Global.
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class Unit : __Global
  {
  }

  /// <summary>
  /// Thrown by asn1AddTag when a long-form length header byte would reach 0xFF; its constructors
  /// pass their arguments unchanged to the EZalreNoError base.
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class EElASN1Error : EZalreNoError
  {
    public EElASN1Error(string Message) : base(Message)
    {
    }

    public EElASN1Error(string Message, int Code, [DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
    {
    }

    public EElASN1Error(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake)
    {
    }
  }

  /// <summary>
  /// Its constructors hand every argument unchanged to the EZalreNoError base.
  /// </summary>
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class EElASN1ReadError : EZalreNoError
  {
    public EElASN1ReadError(string Message) : base(Message)
    {
    }

    public EElASN1ReadError(string Message, int Code, [DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
    {
    }

    public EElASN1ReadError(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake)
    {
    }
  }
}
