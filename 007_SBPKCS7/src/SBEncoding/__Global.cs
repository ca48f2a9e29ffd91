/*
 * Implements streaming Base64 and Base32 encoders and decoders over byte arrays, plus one-shot
 * wrappers, URL percent-encoding and hex-pair decoding. The streaming API runs as initialize, then
 * repeated encode or decode calls, then finalize, all sharing a context struct passed by ref. That
 * context carries the partial group left between calls (Tail with TailBytes or TailSize),
 * line-wrapping progress and the padding count. Each streaming call first works out the output
 * size it needs; if the caller's OutSize is smaller, it writes the needed size back and returns
 * false. The string and array wrappers call the one-shot helpers twice, first with an empty buffer
 * to learn the size, then with a buffer of that size.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using static SBUtils.__Global;

namespace SBEncoding
{
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public partial class __Global
{

    /// <summary>
    /// Error codes carried by EElBase32Error from Base32DecodeBuffer: the size code when the input
    /// length is not a multiple of 8, the data code when a block fails to decode.
    /// </summary>
    public const int SB_BASE32_ERROR_BASE = 288;
    public const int SB_BASE32_INVALID_DATA_SIZE = 289;
    public const int SB_BASE32_INVALID_DATA = 290;

    private static readonly byte[] HexDigits = 
        {
         0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37,
         0x38, 0x39, 0x41, 0x42, 0x43, 0x44, 0x45, 0x46
        };

    /// <summary>
    /// Every 3 input bytes, rounded up, give 4 symbols; shift binds looser than division, so this
    /// is ((InSize + 2) / 3) * 4. With wrapping, one EOL is added per started line, minus one if no
    /// trailing EOL. Example: InSize 100, LineSize 64, EOLSize 2 gives 136 symbols, (136 + 63) / 64
    /// = 3 lines, 136 + 6 = 142, and without TrailingEol 140.
    /// </summary>
    public static int B64EstimateEncodedSize(TSBBase64Context Ctx, int InSize)
    {
        int Result = (InSize + 2) / 3 << 2;
        
        if (Ctx.EOLSize > 0 && Ctx.LineSize > 0)
        {
            Result = Result + ((Result + Ctx.LineSize - 1) / Ctx.LineSize) * Ctx.EOLSize;
            if (!Ctx.TrailingEol) Result = Result - Ctx.EOLSize;
        }

        return Result;
    }

    /// <summary>
    /// Resets all encoding state, then picks the line marker. A LineSize of 0 (used for unwrapped
    /// output) or any value below 4 returns false after the reset but before any EOL bytes are
    /// copied.
    /// </summary>
    public static bool B64InitializeEncoding(ref TSBBase64Context Ctx, int LineSize, TSBEOLMarker EOL, [Optional, DefaultParameterValue(false)] bool TrailingEOL)
    {
        Ctx.Initialize();
        bool Result = false;
        Ctx.TailBytes = 0;
        Ctx.LineSize = LineSize;
        Ctx.LineWritten = 0;
        Ctx.EQUCount = 0;
        Ctx.TrailingEol = TrailingEOL;
        Ctx.PutFirstEol = false;

        // A line shorter than one 4-symbol group is rejected here, so the EOL switch below is
        // skipped.
        if (LineSize < 4) return Result;

        // Copies the chosen marker bytes into Ctx.EOL and records their count; emNone or any other
        // value leaves EOLSize 0, which turns off line breaks in both the estimate and the
        // encoder.
        switch ((int)EOL)
        {
            case (int)TSBEOLMarker.emCRLF:                 
                Move(CRLFByteArray, 0, Ctx.EOL, 0, ((CRLFByteArray != null)? CRLFByteArray.Length : 0));
                Ctx.EOLSize = (CRLFByteArray != null)? CRLFByteArray.Length : 0;
                break;
            case (int)TSBEOLMarker.emCR:
                Move(CRByteArray, 0, Ctx.EOL, 0, ((CRByteArray != null) ? CRByteArray.Length : 0));
                Ctx.EOLSize = (CRByteArray != null)? CRByteArray.Length : 0;
                break;
            case (int)TSBEOLMarker.emLF:
                Move(LFByteArray, 0, Ctx.EOL, 0, ((LFByteArray != null) ? LFByteArray.Length : 0));
                Ctx.EOLSize = (LFByteArray != null)? LFByteArray.Length : 0;
                break;
            default:
                Ctx.EOLSize = 0;
                break;
        }

        return true;
    }

    /// <summary>
    /// Strict decoding: a byte whose Base64Values entry is 255 makes B64Decode fail.
    /// </summary>
    public static bool B64InitializeDecoding(ref TSBBase64Context Ctx)
    {
        Ctx.Initialize();
        Ctx.TailBytes = 0;
        Ctx.EQUCount = 0;
        Ctx.LiberalMode = false;
        return true;
    }

    /// <summary>
    /// Same as the strict overload, but LiberalMode true makes B64Decode skip bytes with a table
    /// value of 255 instead of failing.
    /// </summary>
    public static bool B64InitializeDecoding(ref TSBBase64Context Ctx, bool LiberalMode)
    {
        Ctx.Initialize();
        Ctx.TailBytes = 0;
        Ctx.EQUCount = 0;
        Ctx.LiberalMode = LiberalMode;
        return true;
    }

    /// <summary>
    /// Encodes whole 3-byte groups into 4 symbols and keeps 1 or 2 leftover bytes in Ctx.Tail for
    /// the next call or for B64FinalizeEncoding. LineWritten counts symbols on the current line and
    /// an EOL is written each time it reaches LineSize. When this call's output ends exactly at a
    /// line end, the EOL is withheld through PutFirstEol and written at the start of the next call,
    /// so the output never ends on a marker the next call might not need.
    /// </summary>
    public static bool B64Encode(ref TSBBase64Context Ctx, byte[] Buffer, int Index, int Size,
                   ref byte[] OutBuffer, int OutIndex, ref int OutSize)
    {
        int OutEstimated, i, NumLines;
        bool EndOnMarker = false;
        bool Result = false;

        // calculate the size of output buffer
        OutEstimated = ((Size + Ctx.TailBytes) / 3) * 4;
        // EOL accounting only applies when wrapping. EndOnMarker is set when the groups of this
        // call end exactly on a line boundary and no bytes are left over; that last EOL is then
        // withheld, so it is not counted. Example: LineSize 64, LineWritten 0, Size 48 gives 64
        // symbols, 64 % 64 == 0 and 48 % 3 == 0, so 64 + 2 - 2 = 64.
        if (Ctx.LineSize > 0 && Ctx.EOLSize > 0)
        {
            if (OutEstimated > 0 && ((Ctx.LineWritten + OutEstimated) % Ctx.LineSize == 0) &&
                 ((Ctx.TailBytes + Size) % 3 == 0)) EndOnMarker = true;
            OutEstimated = OutEstimated + ((OutEstimated + Ctx.LineWritten) / Ctx.LineSize) * Ctx.EOLSize;
            if (EndOnMarker) OutEstimated = OutEstimated - Ctx.EOLSize;
        }
        // A marker withheld by the previous call is owed at the start of this one.
        if (Ctx.PutFirstEol) // if the line marker was withheld, put it now
             OutEstimated = OutEstimated + Ctx.EOLSize;
        // The context is not touched before this check, so the caller can retry the same input
        // with a larger buffer.
        if (OutSize < OutEstimated) // if output buffer is too small
        {
            OutSize = OutEstimated;
            return Result;
        }
        OutSize = OutEstimated;
        // Writes the withheld marker first, so it comes before any new symbols.
        if (Ctx.PutFirstEol)
        {                    
            Move(Ctx.EOL, 0, OutBuffer, OutIndex, Ctx.EOLSize);
            OutIndex = OutIndex + Ctx.EOLSize;
            Ctx.PutFirstEol = false;
        }
        
        // if cannot form a ternary digit, append these bytes to the tail
        // note that we actually have at least one byte (and no more than 2 at all times)
        if (Size + Ctx.TailBytes < 3)
        {
            // Reached only with nothing to encode yet; OutEstimated is then 0 plus any withheld
            // EOL, which matches what was written.
            for (i = 0; i<=Size-1; i++)
            {
                Ctx.Tail[Ctx.TailBytes + i] = Buffer[Index + i];
            }
            Ctx.TailBytes = Ctx.TailBytes + Size;
            Result = true;
            return Result;
        }
        
        // if there are anything in the tail buffer, try to fill it up and encode it first
        if (Ctx.TailBytes > 0)
        {
            // Copies 3 - TailBytes input bytes to complete the group and advances Index and Size
            // by the same amount. Example: TailBytes 2 copies one byte, Index += 1, Size -= 1.
            for (i = 0; i<=2 - Ctx.TailBytes; i++)
            {
                Ctx.Tail[Ctx.TailBytes + i] = Buffer[Index + i];
            }
            Index = Index + 3 - Ctx.TailBytes;
            Size = Size - 3 + Ctx.TailBytes;
            Ctx.TailBytes = 0;
            // Splits 24 bits into four 6-bit indices: top 6 of byte 0, low 2 of byte 0 with top 4
            // of byte 1, low 4 of byte 1 with top 2 of byte 2, and low 6 of byte 2.
            Ctx.OutBuf[0] = Base64Symbols[Ctx.Tail[0] >> 2];
            Ctx.OutBuf[1] = Base64Symbols[((Ctx.Tail[0] & 3) << 4) | (Ctx.Tail[1] >> 4)];
            Ctx.OutBuf[2] = Base64Symbols[((Ctx.Tail[1] & 15) << 2) | (Ctx.Tail[2] >> 6)];
            Ctx.OutBuf[3] = Base64Symbols[Ctx.Tail[2] & 63];
            // The group fits with room to spare on the line. Otherwise NumLines becomes the 1 to 4
            // symbols still free on the line: that part is written, then the EOL, then the rest of
            // the group.
            if (Ctx.LineSize == 0 || Ctx.LineWritten + 4 < Ctx.LineSize)
            {
                Move(Ctx.OutBuf, 0, OutBuffer, OutIndex, 4);
                OutIndex = OutIndex + 4;
                Ctx.LineWritten = Ctx.LineWritten + 4;
            }
            else
            {
                NumLines = Ctx.LineSize - Ctx.LineWritten;
                Move(Ctx.OutBuf, 0, OutBuffer, OutIndex, NumLines);
                OutIndex = OutIndex + NumLines;
                // The EOL is skipped only when the group fills the line exactly, no input remains
                // and EndOnMarker is set, which is the withheld case recorded at the end.
                if (!(Size <= 0 && NumLines >= 4) || !EndOnMarker)
                {
                    {
                        Move(Ctx.EOL, 0, OutBuffer, OutIndex, Ctx.EOLSize);
                        OutIndex = OutIndex + Ctx.EOLSize;
                    }
                }
                {
                    Move(Ctx.OutBuf, NumLines, OutBuffer, OutIndex, 4 - NumLines);
                    OutIndex = OutIndex + 4 - NumLines;
                }
                // With NumLines 4, the whole group closed the line, so LineWritten becomes 0.
                Ctx.LineWritten = 4 - NumLines;
            }
                 
        }

        // Each pass fills the rest of the current line with whole groups, then either splits one
        // group across the line break or writes the break for a full line.
        while (true)
        {
            if (Size < 3) // end of encoding loop
            {
                break;
            }

            if (Ctx.LineSize > 0)
            {
                // Here NumLines counts whole groups that fit in the rest of the line, capped by
                // the groups available. Example: LineSize 64, LineWritten 10 gives 54 / 4 = 13
                // groups, 52 symbols, with 2 positions left.
                NumLines = (Ctx.LineSize - Ctx.LineWritten) / 4;
                if (NumLines > Size / 3) NumLines = Size / 3;

            }
            else NumLines = Size / 3;
            // encoding the "main" part
            for (i = 0; i<=NumLines - 1; i++)
            {
                OutBuffer[OutIndex] = Base64Symbols[Buffer[Index] >> 2];
                OutIndex++;
                OutBuffer[OutIndex] = Base64Symbols[((Buffer[Index] & 3) << 4) | (Buffer[Index + 1] >> 4)];
                OutIndex++;
                OutBuffer[OutIndex] = Base64Symbols[((Buffer[Index + 1] & 15) << 2) | (Buffer[Index + 2] >> 6)];
                OutIndex++;
                OutBuffer[OutIndex] = Base64Symbols[Buffer[Index + 2] & 63];
                OutIndex++;
                Index = Index + 3;
            }
            Size = Size - 3 * NumLines;

            if (Ctx.LineSize > 0)
            {
                Ctx.LineWritten = Ctx.LineWritten + NumLines * 4;
                // Input remains and 1 to 3 positions are free, so the next group straddles the
                // line end. Example: 2 free gives two symbols, EOL, two symbols, and LineWritten
                // 2.
                if (Size >= 3 && Ctx.LineSize - Ctx.LineWritten > 0)
                {
                    Ctx.OutBuf[0] = Base64Symbols[Buffer[Index] >> 2];
                    Ctx.OutBuf[1] = Base64Symbols[((Buffer[Index] & 3) << 4) | (Buffer[Index + 1] >> 4)];
                    Ctx.OutBuf[2] = Base64Symbols[((Buffer[Index + 1] & 15) << 2) | (Buffer[Index + 2] >> 6)];
                    Ctx.OutBuf[3] = Base64Symbols[Buffer[Index + 2] & 63];
                    Index = Index + 3;
                    Size = Size - 3;
                    NumLines = Ctx.LineSize - Ctx.LineWritten;
                    Move(Ctx.OutBuf, 0, OutBuffer, OutIndex, NumLines);
                    OutIndex = OutIndex + NumLines;
                    // Same withholding rule as for the tail group, with an extra guard for EOLSize
                    // 0.
                    if (Ctx.EOLSize > 0 && (!(NumLines >= 4 && Size <= 0) || !EndOnMarker))
                    {
                        {
                            Move(Ctx.EOL, 0, OutBuffer, OutIndex, Ctx.EOLSize);
                            OutIndex = OutIndex + Ctx.EOLSize;
                        }
                    }
                    {
                        Move(Ctx.OutBuf, NumLines, OutBuffer, OutIndex, 4 - NumLines);
                        OutIndex = OutIndex + 4 - NumLines;
                    }
                    Ctx.LineWritten = 4 - NumLines;
                }
                else if (Ctx.LineWritten == Ctx.LineSize)
                {
                    Ctx.LineWritten = 0;
                    if (Ctx.EOLSize > 0)
                    {
                        if (Size > 0 || !EndOnMarker) // write out the EOL marker if the line is complete
                        {
                            Move(Ctx.EOL, 0, OutBuffer, OutIndex, Ctx.EOLSize);
                            OutIndex = OutIndex + Ctx.EOLSize;
                        }
                    }
                }
            }
        }
        
        // Bytes left here are always fewer than 3 and go to Tail for the next call or for the
        // padded group in finalize.
        if (Size > 0) // something is still in the buffer, put it into the tail
        {
            Move(Buffer, Index, Ctx.Tail, 0, Size);
            Ctx.TailBytes = Size;
        }
        else if (EndOnMarker) // trailing 4-byte block took the full line. As EOL marker must be written after them, put it in the withheld flag
            Ctx.PutFirstEol = true;
        
        // Every path past the size check succeeds.
        return true;
    }

    /// <summary>
    /// Works in two passes. The first walks the input without changing state: table values below 64
    /// are counted as symbols, 255 fails in strict mode, 253 is counted in EquCount, and any other
    /// value is ignored. The second pass collects symbols into Ctx.Tail and emits 3 bytes per 4
    /// symbols. An incomplete group stays in Tail for later calls or for B64FinalizeDecoding.
    /// </summary>
    public static bool B64Decode(ref TSBBase64Context Ctx, byte[] Buffer, int Index, int Size, 
                                 ref byte[] OutBuffer, int OutIndex, ref int OutSize)
    {
        int OutLength, i, SearchInd, EquCount;
        byte I;
        bool Result;
        
        // Empty input succeeds with zero output and leaves the context unchanged.
        if (Size == 0)
        {
            Result = true;
            OutSize = 0;
            return Result;
        }
        
        EquCount = Ctx.EQUCount;
        OutLength = Ctx.TailBytes;
        SearchInd = Index;

        for (i = 0; i<=Size-1; i++)
        {
            I = Base64Values[(int)Buffer[SearchInd]];
            if (I < 64) OutLength++;
            else if (I == 255)
            {
                if (!Ctx.LiberalMode)
                {
                    Result = false;
                    OutSize = 0;
                    return Result;
                }
            }
            else if (I == 253)
            {
                // The count is checked before the increment, so a third 253 byte fails; the
                // running count carries over from earlier calls through Ctx.EQUCount.
                if (EquCount > 1)
                {
                    Result = false;
                    OutSize = 0;
                    return Result;
                }
                EquCount++;
            }
            SearchInd++;
        }
        // Only complete groups produce output. Example: TailBytes 1 and 10 new symbols give 11 / 4
        // * 3 = 6 bytes, and 3 symbols stay in Tail.
        OutLength = OutLength / 4 * 3;
        // Ctx.EQUCount is stored only after this check, so a too-small buffer leaves the context
        // as it was for a retry.
        if (OutSize < OutLength)
        {
            OutSize = OutLength;
            Result = false;
            return Result;
        }
        Ctx.EQUCount = EquCount;
        OutSize = OutLength;

        // do decoding
        while (true)
        {
            if (Size <= 0)
            {
                break;
            }

            // The second pass trusts the first: bytes with table values of 64 or more are skipped
            // without further checks.
            I = Base64Values[(int)Buffer[Index]];

            if (I < 64)
            {
                Ctx.Tail[Ctx.TailBytes] = I;
                Ctx.TailBytes++;
                if (Ctx.TailBytes == 4)
                {
                    // Reverses the encoder's split: 6+2 bits, 4+4 bits, 2+6 bits.
                    OutBuffer[OutIndex] = (byte)((Ctx.Tail[0] << 2) | (Ctx.Tail[1] >> 4));
                    OutIndex++;
                    OutBuffer[OutIndex] = (byte)(((Ctx.Tail[1] & 15) << 4) | (Ctx.Tail[2] >> 2));
                    OutIndex++;
                    OutBuffer[OutIndex] = (byte)(((Ctx.Tail[2] & 3) << 6) | Ctx.Tail[3]);
                    OutIndex++;
                    Ctx.TailBytes = 0;
                }
            }
            Index++;
            Size--;
        }

        return true;
    }

    /// <summary>
    /// Flushes 1 or 2 tail bytes as a 4-symbol group padded with byte 61 (ASCII '='), then appends
    /// the EOL when TrailingEol is set. Needs 4 bytes for a tail plus EOLSize for a trailing
    /// marker; a smaller OutSize returns false with the need.
    /// </summary>
    public static bool B64FinalizeEncoding(ref TSBBase64Context Ctx, ref byte[] OutBuffer, int OutIndex,  
                                           ref int OutSize)
    {
        int OutLength;
        
        if (Ctx.TailBytes > 0) OutLength = 4; else OutLength = 0;
        if (Ctx.TrailingEol) OutLength = OutLength + Ctx.EOLSize;
        if (OutSize < OutLength)
        {
            OutSize = OutLength;
            return false;
        }
        OutSize = OutLength;
        // With no tail, only the trailing marker can be written; OutSize was already set to
        // EOLSize or 0 above.
        if (Ctx.TailBytes == 0)
        {
            if (Ctx.EOLSize > 0 && Ctx.TrailingEol)
            {
                OutSize = Ctx.EOLSize;
                Move(Ctx.EOL, 0, OutBuffer, OutIndex, Ctx.EOLSize);
            }
            return true;
        }

        // One byte gives two symbols and two pads. Example: byte 0x4D gives indices 19 and (1 <<
        // 4) = 16.
        if (Ctx.TailBytes == 1)
        {
            OutBuffer[OutIndex] = Base64Symbols[Ctx.Tail[0] >> 2];
            OutBuffer[OutIndex + 1] = Base64Symbols[(Ctx.Tail[0] & 3) << 4];
            OutBuffer[OutIndex + 2] = 61;
            OutBuffer[OutIndex + 3] = 61;
        }
        else if (Ctx.TailBytes == 2) 
        {
            OutBuffer[OutIndex] = Base64Symbols[Ctx.Tail[0] >> 2];
            OutBuffer[OutIndex + 1] = Base64Symbols[((Ctx.Tail[0] & 3) << 4) | (Ctx.Tail[1] >> 4)];
            OutBuffer[OutIndex + 2] = Base64Symbols[(Ctx.Tail[1] & 15) << 2];
            OutBuffer[OutIndex + 3] = 61;
        }

        // The marker goes after the 4-symbol group.
        if (Ctx.EOLSize > 0 && Ctx.TrailingEol) Move(Ctx.EOL, 0, OutBuffer, OutIndex + 4, Ctx.EOLSize);

        return true;
    }

    /// <summary>
    /// Checks the leftover symbols against the padding count. With no padding, the tail must be
    /// empty. With one pad, 3 symbols give 2 bytes; with two pads, 2 symbols give 1 byte. Any other
    /// combination returns false with OutSize 0, and a too-small buffer returns false with the size
    /// it needs.
    /// </summary>
    public static bool B64FinalizeDecoding(ref TSBBase64Context Ctx, ref byte[] OutBuffer, int OutIndex,
                                           ref int OutSize)
    {
        bool Result; 
        
        // Tail holds only symbols, since padding bytes are never stored there, so the counts below
        // compare symbol counts directly.
        if (Ctx.EQUCount == 0)        // all is padded up nicely, now verify that there's nothing left in tail
        {
            OutSize = 0;
            Result = Ctx.TailBytes == 0;
            return Result;
        }

        if (Ctx.EQUCount == 1)
        {
            if (Ctx.TailBytes != 3)
            {
                Result = false;
                OutSize = 0;
                return Result;
            }

            if (OutSize < 2)
            {
                OutSize = 2;
                Result = false;
                return Result;
            }

            OutBuffer[OutIndex] = (byte)((Ctx.Tail[0] << 2) | (Ctx.Tail[1] >> 4));
            OutBuffer[OutIndex + 1] = (byte)(((Ctx.Tail[1] & 15) << 4) | (Ctx.Tail[2] >> 2));
            OutSize = 2;
            Result = true;
        }
        else if (Ctx.EQUCount == 2)
        {
            if (Ctx.TailBytes != 2)
            {
                Result = false;
                OutSize = 0; 
                return Result;
            }

            if (OutSize < 1)
            {
                OutSize = 1;
                Result = false;
                return Result;
            }
                 
            OutBuffer[OutIndex] = (byte)((Ctx.Tail[0] << 2) | (Ctx.Tail[1] >> 4));
            OutSize = 1;
            Result = true;           
        }
        else
        {
            Result = false;
            OutSize = 0;
        }

        return Result;
    }

    /// <summary>
    /// Keeps every even-index byte of a 2-byte-per-character buffer, the low byte in little-endian
    /// order, then decodes that with Base64Decode in strict mode. An odd-length input returns 2;
    /// other return codes are those of Base64Decode.
    /// </summary>
    public static int Base64UnicodeDecode(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize) 
    {
        int CRLFCount, i, LenOfWide;
        byte[] WideBuf = null;
        int Result;

        if (((InBuffer != null)? InBuffer.Length : 0) % 2 == 1)
        {
            // invalid str
            Result = 2;
            return Result;
        }

        CRLFCount = 0;
        LenOfWide = ((InBuffer != null) ? InBuffer.Length : 0) / 2;
        for (i = 0; i<=((InBuffer != null)? InBuffer.Length : 0) - 1; i++)
        {
            if (((InBuffer[i] == 13 || InBuffer[i] == 10) && InBuffer[i + 1] == 0)) CRLFCount++;
        }

        // trimming normal buffer and converting it to byte[]
        try
        {
            // Example: bytes 'Q',0,'U',0 become 'Q','U'.
            SetLength(ref WideBuf, LenOfWide);
            for (i = 0; i<=LenOfWide - 1; i++) WideBuf[i] = InBuffer[i * 2];
            Result = Base64Decode(WideBuf, ref OutBuffer, ref OutSize);
        }
        finally
        {
            WideBuf = null;
        }

        return Result;
    }

    /// <summary>
    /// Strict-mode overload.
    /// </summary>
    public static int Base64Decode(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize) 
    {
        return Base64Decode(InBuffer, ref OutBuffer, ref OutSize, false);
    }

    /// <summary>
    /// Returns 0 on success, 1 when decoding or finalizing fails, 2 when strict mode finds a length
    /// that is not a multiple of 4, and 3 when OutSize is too small, with OutSize set to the need.
    /// CR, LF and zero bytes are left out of the length check. The size estimate counts a padded
    /// group as a full 3 bytes, so it is an upper bound and the final OutSize is the real count.
    /// </summary>
    public static int Base64Decode(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, bool LiberalMode) 
    {
        int OutCount, i, SkipCounter;
        TSBBase64Context Context = new TSBBase64Context();
        int InLength = (InBuffer != null)? InBuffer.Length : 0;
        int Result;

        SkipCounter = 0;
        
        for (i = 0; i <= (InLength) - 1; i++)
        {
            if (((InBuffer[i] == 13) || (InBuffer[i] == 10)) || (InBuffer[i] == 0)) SkipCounter++;
        }
        if (!LiberalMode && ((InLength-SkipCounter & 3) != 0))
        {
            Result = 2; // input doesn't represent a valid Base64 data
            OutSize = 0;
            return Result;
        }
        // Example: 8 symbols with two pads give (8 >> 2) * 3 = 6 bytes here, while 4 are actually
        // produced.
        OutCount = ((InLength - SkipCounter) >> 2) * 3;
        if (OutSize < OutCount)
        {
            Result = 3; // output buffer too small
            OutSize = OutCount;
            return Result;
        }
        B64InitializeDecoding(ref Context, LiberalMode);
        // OutCount goes in as the capacity and comes back as the bytes produced by full groups.
        OutCount = OutSize;

        if (!B64Decode(ref Context, InBuffer, 0, InLength, ref OutBuffer, 0, ref OutCount))
        {
            Result = 1; // insufficient data for a complete decode - wrong encoding or corrupt input
            OutSize = 0;
            return Result;
        }
        // Finalize writes right after the full groups and sets OutSize to its own 0 to 2 bytes;
        // adding OutCount back gives the total.
        OutSize = OutSize - OutCount;
        if (!B64FinalizeDecoding(ref Context, ref OutBuffer, OutCount, ref OutSize))
        {
            Result = 1; // insufficient data for a complete decode - wrong encoding or corrupt input
            OutSize = 0;
            return Result;
        }
        OutSize = OutSize + OutCount;

        return 0;
    }

    /// <summary>
    /// One-shot encoding on a fresh context. WrapLines gives 64-symbol lines split by CRLF with no
    /// trailing marker; otherwise LineSize is 0 and no marker is used. A too-small OutSize returns
    /// false with the estimate. Example with wrapping: 100 bytes give 136 symbols on three lines
    /// with two CRLFs between them, 140 bytes.
    /// </summary>
    public static bool Base64Encode(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, 
                                    [Optional, DefaultParameterValue(true)] bool WrapLines) 
    {
        TSBBase64Context Context = default(TSBBase64Context);
        int OutputCount;
        
        int InSize; InSize = (InBuffer != null) ? InBuffer.Length : 0;
        if (WrapLines) B64InitializeEncoding(ref Context, 64, TSBEOLMarker.emCRLF, false); else B64InitializeEncoding(ref Context, 0, TSBEOLMarker.emNone, false);
        OutputCount = B64EstimateEncodedSize(Context, InSize);

        if (OutSize < OutputCount)
        {
            OutSize = OutputCount;
            return false;
        }

        // OutputCount goes in as the full capacity and comes back as the bytes B64Encode wrote.
        OutputCount = OutSize;
        B64Encode(ref Context, InBuffer, 0, InSize, ref OutBuffer, 0, ref OutputCount);

        // Finalize gets the remaining capacity, writes after the encoded part, and sets OutSize to
        // its own count (0 or 4 here, since TrailingEol is false); adding OutputCount back gives
        // the total.
        OutSize = OutSize - OutputCount;
        B64FinalizeEncoding(ref Context, ref OutBuffer, OutputCount, ref OutSize);
        OutSize = OutSize + OutputCount;

        return true;
    }

    /// <summary>
    /// Same as the overload above, with an input range and output offset; OutSize counts bytes from
    /// OutStartIndex, so finalize writes at OutStartIndex + OutputCount.
    /// </summary>
    public static bool Base64Encode(byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, 
                                    [Optional, DefaultParameterValue(true)] bool WrapLines) 
    {
        TSBBase64Context Context = default(TSBBase64Context);
        int OutputCount;

        if (WrapLines) B64InitializeEncoding(ref Context, 64, TSBEOLMarker.emCRLF, false); else B64InitializeEncoding(ref Context, 0, TSBEOLMarker.emNone, false);
        OutputCount = B64EstimateEncodedSize(Context, InSize);
        if (OutSize < OutputCount)
        {
            OutSize = OutputCount;
            return false;
        }

        OutputCount = OutSize;
        B64Encode(ref Context, InBuffer, InStartIndex, InSize, ref OutBuffer, OutStartIndex, ref OutputCount);
        OutSize -= OutputCount;
        B64FinalizeEncoding(ref Context, ref OutBuffer, OutStartIndex + OutputCount, ref OutSize);
        OutSize += OutputCount;

        return true;
    }

    /// <summary>
    /// Null or empty text gives an empty string. The first encode call, with an empty buffer and
    /// OutSize 0, fails and reports the needed size; the second call fills a buffer of that size,
    /// which is then trimmed to the bytes actually written.
    /// </summary>
    public static string Base64EncodeString(string InText, [Optional, DefaultParameterValue(true)] bool WrapLines)
    {
        int OutSize;
        byte[] Buf1, Buf2 = null;

        try
        {
            // Returning inside try still runs the finally block.
            if (((InText != null)? InText.Length : 0) == 0) return "";
            OutSize = 0;
            Buf1 = BytesOfString(InText);
            SetLength(ref Buf2, 0);
            Base64Encode(Buf1, ref Buf2, ref OutSize, WrapLines);
            SetLength(ref Buf2, OutSize);
            Base64Encode(Buf1, ref Buf2, ref OutSize, WrapLines);
            SetLength(ref Buf2, OutSize);
            return StringOfBytes(Buf2);
        }
        finally
        {
            Buf1 = null;
            Buf2 = null;
        }
    }

    /// <summary>
    /// Same two-call pattern as Base64EncodeString. The first call normally returns code 3 with the
    /// upper-bound size, and the final trim removes the bytes counted for padding. On invalid input
    /// both calls set OutSize to 0, so the buffer ends up empty.
    /// </summary>
    public static string Base64DecodeString(string InText) 
    {
        int OutSize;
        byte[] Buf1, Buf2 = null;
        string Result;
 
        if (((InText != null)? InText.Length : 0) == 0)
        {
            Result = "";
            return Result;
        }

        try
        {
            OutSize = 0;
            Buf1 = BytesOfString(InText);
            SetLength(ref Buf2, 0);
            Base64Decode(Buf1, ref Buf2, ref OutSize);
            SetLength(ref Buf2, OutSize);
            Base64Decode(Buf1, ref Buf2, ref OutSize);
            SetLength(ref Buf2, OutSize);
            Result = StringOfBytes(Buf2);
        }
        finally
        {
            Buf1 = null;
            Buf2 = null;
        }
        return Result;
    }

    /// <summary>
    /// Byte-array version of Base64EncodeString, with the same two-call sizing and trimming; empty
    /// or null input returns EmptyString.
    /// </summary>
    public static string Base64EncodeArray(byte[] InBuf, [Optional, DefaultParameterValue(true)] bool WrapLines) 
    {
        int OutSize;
        byte[] WorkBuf = null;
        string Result = EmptyString;

        if (((InBuf != null)? InBuf.Length : 0) == 0) return Result;

        try
        {
            OutSize = 0;
            SetLength(ref WorkBuf, 0);
            Base64Encode(InBuf, ref WorkBuf, ref OutSize, WrapLines);
            SetLength(ref WorkBuf, OutSize);
            Base64Encode(InBuf, ref WorkBuf, ref OutSize, WrapLines);
            SetLength(ref WorkBuf, OutSize);
            Result = StringOfBytes(WorkBuf);
        }
        finally
        {
            WorkBuf = null;
        }
        return Result;
    }

    /// <summary>
    /// Decodes in one call, using the input length as the capacity. That is never below the (length
    /// / 4) * 3 estimate, so code 3 cannot happen. Every failure code sets Len to 0, so a failure
    /// yields an empty array, while success trims to the decoded length.
    /// </summary>
    public static byte[] Base64DecodeArray(string InBuf)
    {
        int Len;
        byte[] TmpBuf = EmptyArray;
        byte[] Result = null;

        if (((InBuf != null) ? InBuf.Length : 0) == 0) Result = EmptyArray;
        else
        {
            TmpBuf = BytesOfString(InBuf);
            Len = ((TmpBuf != null)? TmpBuf.Length : 0);
            SetLength(ref Result, Len);
            Base64Decode(TmpBuf, ref Result, ref Len);
            SetLength(ref Result, Len);
        }
        return Result;
    }


    /// <summary>
    /// 5 bytes give 8 symbols, rounded up to a whole padded block. Example: 7 bytes give (11 / 5)
    /// &lt;&lt; 3 = 16.
    /// </summary>
    public static int B32EstimateEncodedSize(TSBBase32Context Context, int InSize) => ((InSize + 4) / 5) << 3;

    /// <summary>
    /// Tail is replaced by a fresh zeroed 5-byte array, so bytes past TailSize are zero when a
    /// partial block is encoded.
    /// </summary>
    public static void B32InitializeEncoding(ref TSBBase32Context Context, bool UseExtendedAlphabet)
    {
        Context.TailSize = 0;
        SetLength(ref Context.Tail, 5);
        Context.Tail = new byte[5];
        Context.UseExtAlphabet = UseExtendedAlphabet;
    }

    /// <summary>
    /// Encodes whole 5-byte blocks into 8 symbols and keeps up to 4 leftover bytes in Context.Tail.
    /// A negative Size returns false and a zero Size returns true, both leaving OutSize untouched.
    /// Fewer than 5 bytes in total are only buffered, with OutSize 0. Otherwise OutSize must hold
    /// (Size + TailSize) / 5 * 8 or the call returns false with that need; on success OutSize is
    /// the number of symbols written.
    /// </summary>
    public static bool B32Encode(ref TSBBase32Context Context, byte[] Buffer, int Index, int Size, 
                                 ref byte[] OutBuffer, int OutIndex, ref int OutSize)
    {
        int OutCount;
        bool Result = Size >= 0;

        if (Size <= 0) return Result;

        // if cannot form a 5-byte denominator, append
        if (Size + Context.TailSize < 5)
        {
            OutSize = 0;
            Array.Copy(Buffer, Index, Context.Tail, Context.TailSize, Size);
            Context.TailSize = Context.TailSize + Size;
            return Result;
        }

        OutCount = (Size + Context.TailSize) / 5 << 3;
        Result = OutCount <= OutSize;
        if (!Result)
        {
            OutSize = OutCount;
            return Result;
        }
        OutSize = 0;
        
        if (Context.TailSize > 0) // first fill in the tail
        {
            OutCount = 5 - Context.TailSize;
            Array.Copy(Buffer, Index, Context.Tail, Context.TailSize, OutCount);
            Index = Index + OutCount;
            Size = Size - OutCount;
            B32EncodeBlock(Context.Tail, 0, OutBuffer, OutIndex, Context.UseExtAlphabet);
            OutIndex = OutIndex + 8;
            OutSize = OutSize + 8;
            // A fresh zeroed array keeps the unused bytes of a later partial block at zero.
            Context.Tail = new byte[5];
            Context.TailSize = 0;
        }
        
        while (true)
        {            
            if (Size < 5) // end of encoding loop
            {
                break;
            }
            
            B32EncodeBlock(Buffer, Index, OutBuffer, OutIndex, Context.UseExtAlphabet);
            Index = Index + 5;
            Size = Size - 5;
            OutIndex = OutIndex + 8;
            OutSize = OutSize + 8;
        }
        
        if (Size > 0) // save bytes into the tail
        {
            Array.Copy(Buffer, Index, Context.Tail, 0, Size);
            Context.TailSize = Size;
        }        

        return Result;
    }

    /// <summary>
    /// Encodes the partial tail as a full block of zero-filled bytes, then overwrites the symbols
    /// that carry no input bits with byte 61. Padded positions by TailSize: 4 pads position 7; 3
    /// pads 5 to 7; 2 pads 4 to 7; 1 pads 2 to 7. Needs 8 bytes of OutSize; with an empty tail it
    /// writes nothing and sets OutSize 0.
    /// </summary>
    public static bool B32FinalizeEncoding(ref TSBBase32Context Context, ref byte[] OutBuffer, int OutIndex, 
                                           ref int OutSize)
    {
        bool Result;
        if (Context.TailSize == 0)
        {
            OutSize = 0;
            Result = true;
        }
        else
        {
            Result = OutSize >= 8;
            OutSize = 8;
            if (!Result) return Result;
            B32EncodeBlock(Context.Tail, 0, OutBuffer, OutIndex, Context.UseExtAlphabet);
            OutBuffer[OutIndex + 7] = 61;
            if (Context.TailSize < 4)
            {
                OutBuffer[OutIndex + 6] = 61;
                OutBuffer[OutIndex + 5] = 61;
            }
            if (Context.TailSize < 3)
                OutBuffer[OutIndex + 4] = 61;
            if (Context.TailSize < 2)
            {
                OutBuffer[OutIndex + 3] = 61;
                OutBuffer[OutIndex + 2] = 61;
            }
        }

        return Result;
    }

    /// <summary>
    /// One-shot Base32 encoding. On success OutSize holds the estimate, which equals the bytes
    /// written, since the last block is always padded to 8. OutInternal is reused: first it is the
    /// capacity and then the count B32Encode wrote; after that it becomes the capacity left for
    /// finalize.
    /// </summary>
    public static bool Base32Encode(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, 
                                    ref int OutSize, bool UseExtendedAlphabet)
    {
        TSBBase32Context Context = default(TSBBase32Context);
        bool OpResult;
        int OutInternal;

        B32InitializeEncoding(ref Context, UseExtendedAlphabet);
        OutInternal = B32EstimateEncodedSize(Context, InSize);
        OpResult = OutSize >= OutInternal;
        OutSize = OutInternal;
        if (!OpResult) return OpResult;
        OpResult = B32Encode(ref Context, InBuffer, InIndex, InSize, ref OutBuffer, OutIndex, ref OutInternal);
        if (!OpResult) return OpResult;
        OutIndex = OutIndex + OutInternal;
        OutInternal = OutSize - OutInternal;
        return B32FinalizeEncoding(ref Context, ref OutBuffer, OutIndex, ref OutInternal);
    }

    /// <summary>
    /// Allocates exactly the estimated size, encodes whole blocks, and lets finalize write the
    /// padded last block at offset OutSize with the remaining capacity. A failure at either step
    /// returns an empty array.
    /// </summary>
    public static byte[] Base32EncodeBuffer(byte[] Data, bool UseExtendedAlphabet)
    {
        int OutEstSize, OutSize;
        TSBBase32Context Context = default(TSBBase32Context);
        byte[] Result = null;

        if (((Data != null) ? Data.Length : 0) == 0)
        {
            SetLength(ref Result, 0);
            return Result;
        }

        B32InitializeEncoding(ref Context, UseExtendedAlphabet);
        OutEstSize = B32EstimateEncodedSize(Context, ((Data != null) ? Data.Length : 0));
        SetLength(ref Result, OutEstSize);
        if (!B32Encode(ref Context, Data, 0, ((Data != null) ? Data.Length : 0), ref Result, 0, ref OutEstSize))
        {
            SetLength(ref Result, 0);
            return Result;
        }
        OutSize = OutEstSize;
        OutEstSize = ((Result != null) ? Result.Length : 0) - OutEstSize;
        if (!B32FinalizeEncoding(ref Context, ref Result, OutSize, ref OutEstSize))
            SetLength(ref Result, 0);
        return Result;
    }

    /// <summary>
    /// Converts with BytesOfString and StringOfBytes around Base32EncodeBuffer; null or empty input
    /// gives an empty string.
    /// </summary>
    public static string Base32EncodeString(string Data, bool UseExtendedAlphabet)
    {
        if (((Data != null) ? Data.Length : 0) == 0) return string.Empty;
        else return StringOfBytes(Base32EncodeBuffer(BytesOfString(Data), UseExtendedAlphabet));
    }
    
    /// <summary>
    /// Returns -1 unless InSize is a multiple of 8; otherwise 5 bytes per 8 symbols, an upper bound
    /// because padded blocks yield fewer. Example: 16 gives 10.
    /// </summary>
    public static int B32EstimateDecodedSize(TSBBase32Context Context, int InSize)
    {
        if (InSize % 8 == 0) return (InSize / 8) * 5;
        else return -1;
    }

    /// <summary>
    /// The decoding tail holds up to 7 symbols of an incomplete 8-symbol block.
    /// </summary>
    public static void B32InitializeDecoding(ref TSBBase32Context Context, bool UseExtendedAlphabet) 
    {
        Context.TailSize = 0;
        Context.Tail = new byte[8];
        Context.UseExtAlphabet = UseExtendedAlphabet;
    }
    
    /// <summary>
    /// Decodes whole 8-symbol blocks. A block that stops at padding (fewer than 5 bytes) ends
    /// decoding at once and returns true; any later input is not read and no tail is kept. An
    /// invalid block sets OutSize to -1 and returns false. Fewer than 8 bytes in total are buffered
    /// in Tail and the call returns false with OutSize 0. A too-small OutSize returns false with
    /// the need.
    /// </summary>
    public static bool B32Decode(ref TSBBase32Context Context, byte[] Buffer, int Index, int Size, 
                                 ref byte[] OutBuffer, int OutIndex, ref int OutSize)
    {
        int OutCount;
        bool DataFits = false;

        if (Size <= 0)
        {
            DataFits = (Size == 0);
            OutSize = 0;
            return DataFits;
        }

        // if cannot form a full data unit, append everything and return
        if (Size + Context.TailSize < 8) 
        {
            OutSize = 0;            
            Array.Copy(Buffer, Index, Context.Tail, Context.TailSize, Size);
            Context.TailSize = Context.TailSize + Size;
            return DataFits;
        }

        OutCount = ((Size + Context.TailSize) >> 3) * 5;
        if (OutCount > OutSize)
        {
            OutSize = OutCount;
            return DataFits;
        }
        OutSize = 0;

        if (Context.TailSize > 0) // first fill in the tail
        {
            OutCount = 8 - Context.TailSize;
            Array.Copy(Buffer, Index, Context.Tail, Context.TailSize, OutCount);
            Index = Index + OutCount;
            Size = Size - OutCount;
            // B32DecodeBlock returns 0 for an invalid symbol, otherwise the bytes it produced,
            // from 1 to 5.
            OutCount = B32DecodeBlock(Context.Tail, 0, OutBuffer, OutIndex, Context.UseExtAlphabet);
            if (OutCount == 0)
            {
                OutSize = -1;
                return DataFits;
            }
            OutIndex = OutIndex + OutCount;
            OutSize = OutSize + OutCount; 

            Context.Tail = new byte[8];
            Context.TailSize = 0;

            // A short block means padding was reached, so this is the end of the data.
            if (OutCount < 5)
            {
                DataFits = true;
                return DataFits;
            }
        }

        while (true)
        {
            if (Size < 8) // end of decoding loop
            {
                break;
            }

            OutCount = B32DecodeBlock(Buffer, Index, OutBuffer, OutIndex, Context.UseExtAlphabet);
            if (OutCount == 0)
            {
                OutSize = -1;
                return DataFits;
            }

            Index = Index + 8;
            Size = Size - 8;
            
            OutIndex = OutIndex + OutCount;
            OutSize = OutSize + OutCount;
            if (OutCount < 5)
            {
                DataFits = true;
                return DataFits;
            }
        }

        if (Size > 0) // save bytes into the tail
        {
            Array.Copy(Buffer, Index, Context.Tail, 0, Size);
            Context.TailSize = Size;
        }

        return true;
    }

    /// <summary>
    /// Succeeds only if no incomplete block is left in Tail.
    /// </summary>
    public static bool B32FinalizeDecoding(ref TSBBase32Context Context) => Context.TailSize == 0;
 
    /// <summary>
    /// OutSize is first set to the estimate, then B32Decode overwrites it with the bytes actually
    /// decoded, which can be fewer when the last block is padded.
    /// </summary>
    public static bool Base32Decode(byte[] InBuffer, int InIndex, int InSize, ref byte[] OutBuffer, int OutIndex, 
                                    ref int OutSize, bool UseExtendedAlphabet)
    {
        TSBBase32Context Context = default(TSBBase32Context);
        bool OpResult;
        int OutInternal;

        B32InitializeDecoding(ref Context, UseExtendedAlphabet);
        OutInternal = B32EstimateDecodedSize(Context, InSize);
        OpResult = OutSize >= OutInternal;
        OutSize = OutInternal;
        if (!OpResult) return OpResult;
        OpResult = B32Decode(ref Context, InBuffer, InIndex, InSize, ref OutBuffer, OutIndex, ref OutSize);
        if (!OpResult) return OpResult;
        return B32FinalizeDecoding(ref Context);
    }

    /// <summary>
    /// Throws the size error when the length is not a multiple of 8 and the data error when a block
    /// fails to decode. Otherwise it trims the buffer to the decoded count. Example: 16 input bytes
    /// reserve 10; if the second block yields 1 byte, the result is 6 bytes. A leftover incomplete
    /// block gives an empty array.
    /// </summary>
    public static byte[] Base32DecodeBuffer(byte[] Data, bool UseExtendedAlphabet)
    {
        int OutSize;
        TSBBase32Context Context = default(TSBBase32Context);
        byte[] Result = null;

        if (((Data != null) ? Data.Length : 0) == 0)
        {
            SetLength(ref Result, 0);
            return Result;
        }

        B32InitializeDecoding(ref Context, UseExtendedAlphabet);
        OutSize = B32EstimateDecodedSize(Context, ((Data != null) ? Data.Length : 0));
        if (OutSize < 0) throw new EElBase32Error("Input data size must be multiple of 8", SB_BASE32_INVALID_DATA_SIZE, 0);
        SetLength(ref Result, OutSize);
        if (!B32Decode(ref Context, Data, 0, ((Data != null) ? Data.Length : 0), ref Result, 0, ref OutSize))
        {
            SetLength(ref Result, 0);
            // OutSize is -1 only after an invalid block; other false results return the empty
            // array without throwing.
            if (OutSize < 0) throw new EElBase32Error("Input buffer contains invalid data that is not base32 encoded", SB_BASE32_INVALID_DATA, 0);
            return Result;
        }
        if (B32FinalizeDecoding(ref Context))
        {
            if (OutSize < ((Result != null) ? Result.Length : 0))
                SetLength(ref Result, OutSize);
        }
        else SetLength(ref Result, 0);
        return Result;
    }

    public static string Base32DecodeString(string Data, bool UseExtendedAlphabet)
    {
        if (((Data != null) ? Data.Length : 0) == 0) return string.Empty;
        else return StringOfBytes(Base32DecodeBuffer(BytesOfString(Data), UseExtendedAlphabet));
    }
 
    /// <summary>
    /// Copies the longest run of bytes, starting at Start, that are either 61 or valid symbols in
    /// the chosen alphabet (table value not 255), cut down to a multiple of 8. Size 0 scans to the
    /// end of Data; otherwise Size is reused as the end index Start + Size, capped at the length.
    /// Example: Start 2, Size 20, length 30 gives end 22; a run of 19 valid bytes copies 16.
    /// </summary>
    public static byte[] Base32Extract(byte[] Data, int Start, int Size, bool UseExtendedAlphabet)
    {
        int DLen; int pval;
        byte[] Values;
        byte[] Result = null;

        DLen = ((Data != null) ? Data.Length : 0); 
        if (DLen == 0 || Start >= DLen)
        {
            SetLength(ref Result, 0);
            return Result;
        }
        if (Size == 0) Size = DLen;
        else Size = (int)Min(DLen, Start + Size);

        DLen = 0;
        if (UseExtendedAlphabet) 
            Values = Base32ExtValues;
        else 
            Values = Base32Values;

        
        for (pval = Start; pval <= Size - 1; pval++)
        {
            if (Data[pval] == 61 || Values[Data[pval]] != 255) DLen++;
            else break;
        }    
        // Clearing the low three bits rounds down to whole 8-symbol blocks, for example 19 becomes
        // 16.
        DLen = DLen & ~7;

        SetLength(ref Result, DLen);
        if (DLen > 0) 
            System.Buffer.BlockCopy(Data, Start, Result, 0, DLen);
        return Result;
    }

    /// <summary>
    /// String overload, converting with BytesOfString and StringOfBytes.
    /// </summary>
    public static string Base32Extract(string Data, int Start, int Size, bool UseExtendedAlphabet) => StringOfBytes(Base32Extract(BytesOfString(Data), Start, Size, UseExtendedAlphabet));


    /// <summary>
    /// Percent-encodes the UTF-8 bytes of Data. Only A-Z, a-z, 0-9 and the bytes for '-', '.', '_'
    /// and '~' are kept as characters; every other byte becomes '%' plus two uppercase hex digits.
    /// Example: a space becomes "%20", and a two-byte UTF-8 character becomes two escapes.
    /// </summary>
    public static string URLEncode(string Data)
    {
        byte[] URLBytes;
        int i;
        byte ItemB;
        string Result = "";
        
        try
        {
            URLBytes = StrToUTF8(Data);
            for (i = 0; i <= ((URLBytes != null) ? URLBytes.Length : 0) - 1; i++)
            {
                ItemB = URLBytes[i];
                if (
                     (ItemB >= 65 && ItemB <= 90) || (ItemB >= 97 && ItemB <= 122) ||
                      (ItemB >= 48 && ItemB <=  57) ||
                      (ItemB == 0x2D) ||
                      (ItemB == 0x2E) ||
                      (ItemB == 0x5F) ||
                      (ItemB == 0x7E)
                   )
                    Result = Result + new string(Convert.ToChar(ItemB), 1);
                else Result = Result + '%' + UpperCase(IntToHex(ItemB, 2));
            }
        }
        finally
        {
            URLBytes = null;
        }
        return Result;
    }

    /// <summary>
    /// Runs a three-state scanner over the input bytes: BufItem 0 copies characters, 1 expects the
    /// first hex digit after '%', and 2 expects the second. A non-hex digit after '%' throws
    /// EElURLDecodeError. The collected bytes are decoded as UTF-8. A trailing "%" or "%X" with no
    /// second digit adds nothing, because the loop ends in state 1 or 2.
    /// </summary>
    public static string URLDecode(string Data)
    {
        int i;
        byte BufItem, BufChar, Hex, HexValue;
        byte[] BufData;
        byte[] BufString;
        
        try
        {
            HexValue = 0;
            BufItem = 0;
            BufString = EmptyBuffer;
            BufData = BytesOfString(Data);
            for (i = 0; i <= ((BufData != null) ? BufData.Length : 0) - 1; i++)
            {
                BufChar = BufData[i];
                switch (BufItem)
                {
                    case 0: if (BufChar == 0x25) BufItem = 1; else BufString = (byte[])((TBufferTypeConst)BufString + Data[i]); break;
                    case 1: 
                    case 2: {
                        // Maps ASCII hex digits to 0 to 15: 'A'-'F' minus 55, 'a'-'f' minus 87,
                        // '0'-'9' minus 48. Example: 'C' (67) gives 12.
                        if (BufChar >= 65 && BufChar <= 70) Hex = (byte)(BufChar - 55);
                        else if (BufChar >= 97 && BufChar <= 102) Hex = (byte)(BufChar - 87);
                        else if (BufChar >= 48 && BufChar <=  57) Hex = (byte)(BufChar - 48);
                        else throw new EElURLDecodeError("Unexpected character: 0x" + IntToHex(BufChar, 2));
                        if (BufItem == 1) 
                        {
                            HexValue = Hex; 
                            BufItem = 2;
                        }
                        else
                        {
                            // High nibble first: "%2F" gives (2 << 4) | 15 = 47.
                            BufChar = (byte)((HexValue << 4) | Hex);
                            BufString = (byte[])((TBufferTypeConst)BufString + Convert.ToChar(BufChar));
                            BufItem = 0; 
                        }
                        break;}                     
                }
            }
            return UTF8ToStr(BufString);
        }
        finally
        {
            BufString = null;
            BufData = null;
        }
    }

    /// <summary>
    /// Turns each pair of characters into one byte, high nibble first; for an odd length the last
    /// character is ignored, since the loop needs both x and x + 1 and the array has Length / 2
    /// bytes. Characters that are not hex digits count as 0 through GetHexNum. Example: "4A" gives
    /// (4 &lt;&lt; 4) | 10 = 74.
    /// </summary>
    public static byte[] Base16DecodeString(string Data) 
    {
        int OutSize; int x;
        byte[] Result = null;
        
        SetLength(ref Result, ((Data != null) ? Data.Length : 0) / 2);
        OutSize = 0;
        x = 0;
        while (x < ((Data != null) ? Data.Length : 0) - 1)
        {
            string cstr = new string(Data[x], 1) + new string(Data[x + 1], 1);
            Result[OutSize] = (byte)((byte)(GetHexNum(cstr[0]) << 4) | GetHexNum(cstr[1]));
            x = x + 2;
            OutSize = OutSize + 1;
        }

        return Result;
    }

    /// <summary>
    /// Splits 40 bits from 5 input bytes into eight 5-bit indices, most significant bits first, and
    /// writes the matching symbols. The caller must provide 5 readable input bytes and 8 writable
    /// output slots.
    /// </summary>
    internal static void B32EncodeBlock(byte[] InBlock, int InStart, byte[] OutBlock, int OutStart,
                                    bool UseExtendedAlphabet)
    {
        byte[] Syms;
        if (UseExtendedAlphabet) Syms = Base32ExtSymbols;
        else Syms = Base32Symbols;
        OutBlock[OutStart] = Syms[InBlock[InStart] >> 3];
        OutBlock[OutStart + 1] = Syms[((InBlock[InStart] & 7) << 2) | (InBlock[InStart + 1] >> 6)];
        OutBlock[OutStart + 2] = Syms[((InBlock[InStart + 1] & 62) >> 1)];
        OutBlock[OutStart + 3] = Syms[((InBlock[InStart + 1] & 1) << 4) | (InBlock[InStart + 2] >> 4)];
        OutBlock[OutStart + 4] = Syms[((InBlock[InStart + 2] & 15) << 1) | (InBlock[InStart + 3] >> 7)];
        OutBlock[OutStart + 5] = Syms[((InBlock[InStart + 3] & 124) >> 2)];
        OutBlock[OutStart + 6] = Syms[((InBlock[InStart + 3] & 3) << 3) | (InBlock[InStart + 4] >> 5)];
        OutBlock[OutStart + 7] = Syms[InBlock[InStart + 4] & 31];
    }

    /// <summary>
    /// Decodes one 8-symbol block and returns the bytes written: 0 on an invalid symbol (table
    /// value 255), 1 to 4 when byte 61 appears at position 2, 4, 5 or 7, and 5 for a full block.
    /// Padding is tested only at those positions; elsewhere 61 is looked up like any symbol. Bytes
    /// written before an invalid symbol stay in OutBlock.
    /// </summary>
    internal static int B32DecodeBlock(byte[] InBlock, int InStart, byte[] OutBlock, int OutStart,
                                    bool UseExtendedAlphabet)
    {
        byte[] Values;
        byte a, b, c;
        int Result = 0;
        if (UseExtendedAlphabet) Values = Base32ExtValues;
        else Values = Base32Values;
        a = Values[InBlock[InStart]];
        b = Values[InBlock[InStart + 1]];
        if (a == 255 || b == 255) return Result;
        // The first byte takes all 5 bits of a and the top 3 of b; the low 2 bits of b start the
        // second byte.
        OutBlock[OutStart] = (byte)((a << 3) + (b >> 2));
        a = InBlock[InStart + 2];
        if (a == 61)
        {
            Result = 1;
            return Result;
        }
        a = Values[a];
        c = Values[InBlock[InStart + 3]];
        if (a == 255 || c == 255) return Result;
        OutBlock[OutStart + 1] = (byte)((b << 6) | (a << 1) | (c >> 4));
        a = InBlock[InStart + 4];
        if (a == 61)
        {
            Result = 2;
            return Result;
        }
        a = Values[a];
        if (a == 255) return Result;
        OutBlock[OutStart + 2] = (byte)((c << 4) | (a >> 1));
        b = InBlock[InStart + 5];
        if (b == 61)
        {
            Result = 3;
            return Result;
        }
        b = Values[b];
        c = Values[InBlock[InStart + 6]];
        if (b == 255 || c == 255) return Result;
        OutBlock[OutStart + 3] = (byte)((a << 7) | (b << 2) | (c >> 3));
        a = InBlock[InStart + 7];
        if (a == 61)
        {
            Result = 4;
            return Result;
        }
        a = Values[a];
        if (a == 255) return Result;
        OutBlock[OutStart + 4] = (byte)((c << 5) | a);
        return 5;
    }
    /// <summary>
    /// Returns the value 0 to 15 of a hex digit in either case; any other character gives 0.
    /// </summary>
    internal static int GetHexNum(char C) 
    {
        const String HexNums1 = "0123456789abcdef";
        const String HexNums2 = "0123456789ABCDEF";
        int i;
        int Result = 0;

        for (i = 0; i <= 15; i++)
            if (C == HexNums1[i] || C == HexNums2[i])
            {
                Result = i; 
                break;
            }
        return Result;
    }


}

}
