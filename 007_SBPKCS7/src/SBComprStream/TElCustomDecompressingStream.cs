/*
 * Decompresses data pushed into it: each Write passes the bytes through the virtual
 * DecompressNextChunk hook and writes the result straight to DestStream. The hooks run in a fixed
 * order: InitializeDecompression on the first Write, DecompressNextChunk on every Write, and
 * FinalizeDecompression only when the caller invokes FinalizeOutput. Dispose does not finalize, so
 * FinalizeOutput must be called after the last Write for any trailing output to reach DestStream.
 * Reading throws, and the default hooks copy the data unchanged.
 */
using System;
using System.IO;
using SBUtils;
using SBZlib;

namespace SBComprStream
{
    /// <summary>
    /// Base class for decompression stream implementation.
    /// </summary>
    public class TElCustomDecompressingStream : System.IO.Stream, System.IDisposable
    {
        private System.IO.Stream FDestStream;
        private long FRead, FWritten;
        private byte[] FSpool;
        private bool FInitialized, FFinalized;
        /// <summary>
        /// When true, Dispose frees DestStream; otherwise the caller keeps ownership.
        /// </summary>
        private bool FReleaseDestStream;
        protected internal bool FDisposed;
        protected virtual void InitializeDecompression()
        {
        }
        protected virtual byte[] DecompressNextChunk(byte[] Buffer, int StartIndex, int Size)
        {
            return SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size);
        }
        protected virtual byte[] FinalizeDecompression()
        {
            return SBUtils.__Global.EmptyArray;
        }

        /// <summary>
        /// Only releases the destination stream. Decompression state is not finalized here, which
        /// is the job of FinalizeOutput.
        /// </summary>
        protected internal void Dispose()
        {
            if (!FDisposed)
            {
                if (FReleaseDestStream)
                {
                    object __tempObj0 = FDestStream;
                    SBUtils.__Global.FreeAndNil(ref __tempObj0);
                    FDestStream = __tempObj0 as System.IO.Stream;
                }

                FDisposed = true;
            }
        }
        void System.IDisposable.Dispose()
        {
            this.Dispose();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                this.Dispose();
            base.Dispose(disposing);
        }

        public TElCustomDecompressingStream(System.IO.Stream DestStream, [System.Runtime.InteropServices.DefaultParameterValueAttribute(false)] bool ReleaseDestStream)
        {
            FDestStream = DestStream;
            FRead = 0;
            FWritten = 0;
            SBUtils.__Global.SetLength(ref FSpool, 0);
            FInitialized = false;
            FFinalized = false;
            FReleaseDestStream = ReleaseDestStream;
            FDisposed = false;
        }
        /// <summary>
        /// Does nothing if Write was never called, because no decompressor was started. Otherwise
        /// it writes any trailing bytes and marks the stream finalized.
        /// </summary>
        public void FinalizeOutput()
        {
            if (FInitialized)
            {
                byte[] temp = FinalizeDecompression();
                if (SBUtils.__Global.GetLength(temp) > 0)
                    FDestStream.Write(temp, 0, SBUtils.__Global.GetLength(temp));

                FFinalized = true;
            }
        }
        public override bool CanRead
        { get { return false; } }
        public override bool CanSeek
        { get { return false; } }
        public override bool CanWrite
        { get { return true; } }
        /// <summary>
        /// Length, Position and Seek all report FWritten, and the Position setter is ignored.
        /// </summary>
        public override long Length
        {
            get { return FWritten; }
        }
        public override long Position
        {
            get { return FWritten; }
            set { }
        }

        public override void Flush()
        {
        }
        /// <summary>
        /// Reports FWritten for End or Current with offset 0; every other request returns 0 and
        /// moves nothing.
        /// </summary>
        public override long Seek(long Offset, System.IO.SeekOrigin Origin)
        {
            if ((Origin == (System.IO.SeekOrigin.End)) && (Offset == 0))
                return FWritten;
            else
            {
                if ((Origin == (System.IO.SeekOrigin.Current)) && (Offset == 0))
                    return FWritten;
                else
                    return 0;
            }
        }
        public override void SetLength(long Value)
        {
        }
        public override int Read(byte[] Buffer, int Offset, int Count)
        {
            throw new SBComprStream.EElDecompressingStreamError("Stream does not support reading");
        }

        /// <summary>
        /// The decompressor is started lazily on the first Write. Each call's output is written at
        /// once, and empty results are skipped so DestStream sees no zero-length writes.
        /// </summary>
        public override void Write(byte[] Buffer, int Offset, int Count)
        {
            if (!FInitialized)
            {
                InitializeDecompression();
                FInitialized = true;
            }
            byte[] temp = DecompressNextChunk(Buffer, Offset, Count);
            if (SBUtils.__Global.GetLength(temp) > 0)
                FDestStream.Write(temp, 0, SBUtils.__Global.GetLength(temp));
        }
        public System.IO.Stream DestStream
        {
            get { return FDestStream; }
        }
    }
}
