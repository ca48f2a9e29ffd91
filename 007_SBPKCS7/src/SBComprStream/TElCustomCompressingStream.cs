/*
 * Compresses a source stream on demand: the caller pulls compressed bytes with Read, and each call
 * reads the source in blocks of up to 32768 bytes. Each block goes through the virtual hooks
 * InitializeCompression, CompressNextChunk and FinalizeCompression, which subclasses override; the
 * defaults pass the bytes through unchanged. Compressed output that does not fit the caller's
 * buffer is kept in a spool and returned first on the next Read. After the source runs dry,
 * FinalizeCompression is called once to produce the trailing bytes, and Read then returns fewer
 * bytes than asked.
 */
using System;
using System.IO;
using SBUtils;
using SBZlib;

namespace SBComprStream
{
    /// <summary>
    /// Base class for compressing stream implementation.
    /// </summary>
    public class TElCustomCompressingStream : System.IO.Stream, System.IDisposable
    {
        private System.IO.Stream FSourceStream;
        /// <summary>
        /// FRead counts source bytes consumed and is checked against FTotalIn to cap reads;
        /// FWritten counts compressed bytes handed to callers and backs Position.
        /// </summary>
        private long FRead, FWritten;
        /// <summary>
        /// Holds compressed bytes already produced but not yet returned; ReadFromSpool drains it
        /// from the front and WriteToSpool appends at the end.
        /// </summary>
        private byte[] FSpool;
        /// <summary>
        /// FTotalOut is set to -1 and this class never changes it, so Length and Seek(End, 0)
        /// report -1.
        /// </summary>
        private long FTotalIn, FTotalOut;
        /// <summary>
        /// FFinalized makes sure FinalizeCompression runs at most once, from Read or from Dispose.
        /// </summary>
        private bool FInitialized, FFinalized;
        private bool FReleaseSourceStream;
        protected internal bool FDisposed;
        /// <summary>
        /// Copies min(Size, spool length) bytes and shifts the rest to the front. For example, a
        /// 10-byte spool and Size 4 copy 4 bytes, move the other 6 down and shrink the spool to 6.
        /// </summary>
        private int ReadFromSpool(byte[] Buffer, int StartIndex, int Size)
        {
            int result = 0;
            int tr = (int)SBUtils.__Global.Min((long)Size, (long)SBUtils.__Global.GetLength(FSpool));
            SBUtils.__Global.Move(FSpool, 0, Buffer, StartIndex, tr);
            SBUtils.__Global.Move(FSpool, tr, FSpool, 0, SBUtils.__Global.GetLength(FSpool) - tr);
            SBUtils.__Global.SetLength(ref FSpool, SBUtils.__Global.GetLength(FSpool) - tr);
            result = tr;
            return result;
        }
        private void WriteToSpool(byte[] Buffer, int StartIndex, int Size)
        {
            int start = SBUtils.__Global.GetLength(FSpool);
            SBUtils.__Global.SetLength(ref FSpool, start + Size);
#pragma warning disable
            SBUtils.__Global.Move(Buffer, StartIndex, FSpool, start, Size);
#pragma warning restore
        }
        /// <summary>
        /// The default hooks do no compression: CompressNextChunk returns a copy of the input range
        /// and FinalizeCompression returns no bytes.
        /// </summary>
        protected virtual void InitializeCompression()
        {
        }
        protected virtual byte[] CompressNextChunk(byte[] Buffer, int StartIndex, int Size)
        {
            return SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Size);
        }
        protected virtual byte[] FinalizeCompression()
        {
            return SBUtils.__Global.EmptyArray;
        }

        /// <summary>
        /// Frees the source stream only when the constructor was asked to release it. It closes an
        /// initialized compressor that Read has not finalized, but the bytes that call returns are
        /// dropped.
        /// </summary>
        protected internal void Dispose()
        {
            if (!FDisposed)
            {
                if (FReleaseSourceStream)
                {
                    object __tempObj1 = FSourceStream;
                    SBUtils.__Global.FreeAndNil(ref __tempObj1);
                    FSourceStream = __tempObj1 as System.IO.Stream;
                }

                if ((!FFinalized) && (FInitialized))
                    FinalizeCompression();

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

        /// <summary>
        /// Reads the source's Length and Position, so the source must report both. Count 0 takes
        /// everything from the current position to the end; any other Count is capped at that. For
        /// example, with Length 1000 and Position 200, Count 0 gives 800, Count 500 gives 500 and
        /// Count 5000 gives 800.
        /// </summary>
        public TElCustomCompressingStream(System.IO.Stream SourceStream, [System.Runtime.InteropServices.DefaultParameterValueAttribute(0L)] long Count, [System.Runtime.InteropServices.DefaultParameterValueAttribute(false)] bool ReleaseSourceStream)
        {
            FSourceStream = SourceStream;
            FRead = 0;
            FWritten = 0;
            SBUtils.__Global.SetLength(ref FSpool, 0);
            if (Count == 0)
                FTotalIn = SourceStream.Length - SourceStream.Position;
            else
                FTotalIn = SBUtils.__Global.Min(Count, SourceStream.Length - SourceStream.Position);

            FTotalOut = -1;
            FInitialized = false;
            FFinalized = false;
            FReleaseSourceStream = ReleaseSourceStream;
            FDisposed = false;
        }
        public override bool CanRead
        { get { return true; } }
        public override bool CanSeek
        { get { return true; } }
        public override bool CanWrite
        { get { return true; } }
        public override long Length
        {
            get { return FTotalOut; }
        }
        /// <summary>
        /// Reports how many compressed bytes have been returned so far; assignments are ignored.
        /// </summary>
        public override long Position
        {
            get { return FWritten; }
            set { }
        }

        public override void Flush()
        {
        }
        /// <summary>
        /// Only reports positions: End with offset 0 gives FTotalOut and Current with offset 0
        /// gives FWritten. Any other request returns 0 without moving.
        /// </summary>
        public override long Seek(long Offset, System.IO.SeekOrigin Origin)
        {
            if ((Origin == (System.IO.SeekOrigin.End)) && (Offset == 0))
                return FTotalOut;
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
            TElCustomCompressingStream _instance = this;
            byte[] temp = new byte[32768];

            // Initialization is deferred to the first Read, so a stream that is never read never
            // starts the compressor.
            if (!FInitialized)
            {
                InitializeCompression();
                FInitialized = true;
            }

            int len;
            byte[] source = null;
            int n, left, pos, read;
            int r = 0;
            left = Count;
            pos = Offset;
            // Spooled bytes from earlier calls are returned before new source data, so output
            // stays in order.
            n = _instance.ReadFromSpool(Buffer, pos, left);
            pos += n;
            left -= n;
            FWritten += n;
            r += n;

            while (left > 0)
            {
                // Never asks for more than the input still allowed by FTotalIn. Once FRead reaches
                // FTotalIn, read is 0 and n becomes 0, which starts finalization.
                read = (int)SBUtils.__Global.Min(FTotalIn - FRead, (long)SBUtils.__Global.GetLength(temp));
                n = FSourceStream.Read(temp, 0, read);
                FRead += n;
                if (n > 0)
                {
                    source = CompressNextChunk(temp, 0, n);
                    len = SBUtils.__Global.GetLength(source);
                }
                else
                {
                    if (FFinalized)
                    {
                        SBUtils.__Global.SetLength(ref source, 0);
                        len = 0;
                    }
                    else
                    {
                        // End of input: the trailing compressed bytes are produced exactly once,
                        // and later passes get an empty chunk.
                        source = FinalizeCompression();
                        len = SBUtils.__Global.GetLength(source);
                        FFinalized = true;
                    }
                }

                n = (int)SBUtils.__Global.Min((long)len, (long)left);
                SBUtils.__Global.Move(source, 0, Buffer, pos, n);
                pos += n;
                FWritten += n;
                r += n;
                left -= n;
                // Output larger than the space left is split. For example, with 100 bytes left and
                // a 150-byte chunk, 100 are copied, 50 go to the spool and the loop ends.
                if (len > n)
                    _instance.WriteToSpool(source, n, len - n);

                // Stops early when nothing is left to return, so the last Read returns a short
                // count and later Reads return 0.
                if ((FFinalized) && (SBUtils.__Global.GetLength(FSpool) == 0))
                    break;
            }

            return r;
        }
        /// <summary>
        /// The stream is read-only in practice: written data is ignored.
        /// </summary>
        public override void Write(byte[] Buffer, int Offset, int Count)
        {
        }
    }
}
