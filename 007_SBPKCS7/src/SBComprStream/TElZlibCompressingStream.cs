/*
 * Plugs zlib compression into the pull-based compressing stream by overriding its three hooks with
 * calls on a single TZlibContext. That context carries the compressor state from
 * InitializeCompression, through each CompressNextChunk, to FinalizeCompression, so the calls must
 * come in that order. The compression level is stored at construction and applied only when the
 * base class first reads.
 */
using System;
using System.IO;
using SBUtils;
using SBComprStream;
using SBZlib;

namespace SBComprStream
{
    /// <summary>
    /// Zlib-compatible compression stream.
    /// </summary>
    public class TElZlibCompressingStream : TElCustomCompressingStream
    {
        private SBZlib.TZlibContext FZlibCtx;
        /// <summary>
        /// Passed unchanged to SBZlib when the context is initialized.
        /// </summary>
        private int FCompressionLevel;
        protected override void InitializeCompression()
        {
            SBZlib.__Global.InitializeCompression(ref FZlibCtx, FCompressionLevel);
        }
        /// <summary>
        /// Allocates Size + 255 bytes for the output; Compress sets outputSize to the bytes
        /// produced, and the array is trimmed to that. For example, a 32768-byte block gets a
        /// 33023-byte buffer. Only Size is passed to Compress, not StartIndex, and the base class
        /// always calls with StartIndex 0.
        /// </summary>
        protected override byte[] CompressNextChunk(byte[] Buffer, int StartIndex, int Size)
        {
            byte[] result = null;
            uint outputSize = (uint)(255 + Size);
            byte[] output = null;
            SBUtils.__Global.SetLength(ref output, (int)outputSize);
            SBZlib.__Global.Compress(ref FZlibCtx, Buffer, (uint)Size, ref output, ref outputSize);
            SBUtils.__Global.SetLength(ref output, (int)outputSize);
            result = output;
            return result;
        }
        /// <summary>
        /// Gives the final zlib output up to 65536 bytes of room, then trims the array to the
        /// length reported back.
        /// </summary>
        protected override byte[] FinalizeCompression()
        {
            byte[] result = null;
            uint outputSize = 65536;
            byte[] output = null;
            SBUtils.__Global.SetLength(ref output, (int)outputSize);
            SBZlib.__Global.FinalizeCompressionEx(ref FZlibCtx, ref output, ref outputSize);
            SBUtils.__Global.SetLength(ref output, (int)outputSize);
            result = output;
            return result;
        }

        public TElZlibCompressingStream(int CompressionLevel, System.IO.Stream SourceStream, [System.Runtime.InteropServices.DefaultParameterValueAttribute(0L)] long Count, [System.Runtime.InteropServices.DefaultParameterValueAttribute(false)] bool ReleaseSourceStream)
            : base(SourceStream, Count, ReleaseSourceStream)
        {
            FCompressionLevel = CompressionLevel;
        }
    }
}
