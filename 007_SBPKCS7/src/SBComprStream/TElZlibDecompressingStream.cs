/*
 * Plugs zlib decompression into the push-based decompressing stream. Each written chunk is fed to
 * DecompressEx with DecomprFunc as the output callback, and the callback appends the produced
 * bytes to FDecompressionBuffer. That buffer is cleared before each chunk and copied out
 * afterwards, so it is shared state that holds only one chunk's output at a time. Finalization
 * closes the zlib context but returns no bytes.
 */
using System;
using System.IO;
using SBUtils;
using SBComprStream;
using SBZlib;

namespace SBComprStream
{
    /// <summary>
    /// Zlib-compatible decompression stream.
    /// </summary>
    public class TElZlibDecompressingStream : TElCustomDecompressingStream
    {
        private SBZlib.TZlibContext FZlibCtx;
        /// <summary>
        /// Collects the output of the current chunk only; DecompressNextChunk resets it to empty
        /// before every DecompressEx call.
        /// </summary>
        private byte[] FDecompressionBuffer;
        /// <summary>
        /// Output callback for DecompressEx: appends Size bytes from Buffer to FDecompressionBuffer
        /// and always returns true. Param is ignored.
        /// </summary>
        private bool DecomprFunc(byte[] Buffer, int Size, object Param)
        {
            bool result = false;
            int len = SBUtils.__Global.GetLength(FDecompressionBuffer);
            SBUtils.__Global.SetLength(ref FDecompressionBuffer, len + Size);
            SBUtils.__Global.Move(Buffer, 0, FDecompressionBuffer, len, Size);
            result = true;
            return result;
        }
        protected override void InitializeDecompression()
        {
            SBZlib.__Global.InitializeDecompression(ref FZlibCtx);
        }
        protected override byte[] DecompressNextChunk(byte[] Buffer, int StartIndex, int Size)
        {
            byte[] result = null;
            SBUtils.__Global.SetLength(ref FDecompressionBuffer, 0);
            // The input range is cloned first because DecompressEx takes no start offset, so data
            // at StartIndex must begin at index 0.
            SBZlib.__Global.DecompressEx(ref FZlibCtx, SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size), (uint)Size, new SBZlib.TSBZLibOutputFunc(DecomprFunc), null);
            // Returns a copy, so the next chunk's reset of FDecompressionBuffer cannot change
            // bytes already handed to the base class.
            result = SBUtils.__Global.CloneArray(FDecompressionBuffer);
            return result;
        }
        /// <summary>
        /// Returns an empty array, so FinalizeOutput writes nothing further to the destination.
        /// </summary>
        protected override byte[] FinalizeDecompression()
        {
            byte[] result = null;
            SBZlib.__Global.FinalizeDecompressionEx(ref FZlibCtx);
            result = SBUtils.__Global.EmptyArray;
            return result;
        }

        public TElZlibDecompressingStream(System.IO.Stream DestStream, [System.Runtime.InteropServices.DefaultParameterValueAttribute(false)] bool ReleaseDestStream)
            : base(DestStream, ReleaseDestStream)
        {
        }
    }
}
