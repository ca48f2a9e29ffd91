/*
 * Provides three pull streams that transform a source lazily as the caller reads: each loop step
 * takes up to 32768 source bytes, encrypts, inflates or deflates them, copies as much output as
 * fits into the caller's buffer and keeps the rest in a spool byte array that the next Read drains
 * first. Each stream stops consuming input once FTotalIn source bytes are used, finalizes its
 * transform once, and ends when the spool is empty. A progress event fires after each source read
 * and can cancel by setting its flag, which throws EElMessageError. Length is computed up front
 * for the cipher but is only a growing estimate for zlib until finalization.
 */
using System;
using System.IO;
using SBUtils;
using SBCryptoProv;
using SBConstants;
using SBSymmetricCrypto;
using SBZlib;
using SBASN1Tree;
using SBPKCS7;

namespace SBMessages
{
    /// <summary>
    /// Encrypts the source with PKCS5 padding while the caller reads; CBC mode is used for every
    /// algorithm except 28673, which gets the cipher's default mode.
    /// </summary>
    internal class TElChunkedEncryptingStream : Stream, IDisposable
    {
        private Stream FSourceStream;
        private TElSymmetricCrypto FCrypto;
        private TElSymmetricKeyMaterial FKeyMaterial;
        /// <summary>
        /// FRead counts source bytes consumed; FWritten counts encrypted bytes handed to callers
        /// and is what Position reports.
        /// </summary>
        private long FRead;
        private long FWritten;
        /// <summary>
        /// Encrypted bytes produced but not yet returned because the caller's buffer was full; Read
        /// always drains this first.
        /// </summary>
        private byte[] FSpool;
        private long FTotalIn;
        private long FTotalOut;
        /// <summary>
        /// Set once FinalizeEncryption has produced the last block, so it is never called twice.
        /// </summary>
        private bool FFinalized;

        /// <summary>
        /// Takes bytes from the front of the spool: copies min(Size, spool length) into Buffer at
        /// StartIndex, shifts the remainder down and shrinks the array, returning the count copied.
        /// With a 10-byte spool and Size 4, 4 bytes are copied and 6 remain at indexes 0 to 5.
        /// </summary>
        private int ReadFromSpool(byte[] Buffer, int StartIndex, int Size)
        {
            int Result;
            Result = (int)(SBUtils.__Global.Min(Size, SBUtils.__Global.GetLength(FSpool)));
            SBUtils.__Global.Move(FSpool, 0, Buffer, StartIndex, Result);
            SBUtils.__Global.Move(FSpool, Result, FSpool, 0, SBUtils.__Global.GetLength(FSpool) - Result);
            SBUtils.__Global.SetLength(ref FSpool, SBUtils.__Global.GetLength(FSpool) - Result);
            return Result;
        }

        /// <summary>
        /// Appends Size bytes of Buffer from StartIndex to the end of the spool, growing it first
        /// so the bytes already there stay in front.
        /// </summary>
        private void WriteToSpool(byte[] Buffer, int StartIndex, int Size)
        {
            int BufLen;
            BufLen = SBUtils.__Global.GetLength(FSpool);
            SBUtils.__Global.SetLength(ref FSpool, BufLen + Size);
            SBUtils.__Global.Move(Buffer, StartIndex, FSpool, BufLen, Size);
        }
        /// <summary>
        /// Frees the cipher and key material once; FDisposed makes later calls do nothing. The
        /// object temporary is needed because FreeAndNil takes an object by ref, and the value it
        /// leaves is cast back into the field.
        /// </summary>
        protected internal void Dispose()
        {
            if (!FDisposed)
            {
                if (FCrypto != null)
                {
                    object tmp =
                        FCrypto;
                        SBUtils.__Global.FreeAndNil(ref tmp);
                    FCrypto = (TElSymmetricCrypto)tmp;
                }
                if (FKeyMaterial != null)
                {
                    object tmp =
                        FKeyMaterial;
                        SBUtils.__Global.FreeAndNil(ref tmp);
                    FKeyMaterial = (TElSymmetricKeyMaterial)tmp;
                }
                FDisposed = true;
            }
        }
        /// <summary>
        /// Routes calls made through IDisposable, such as a using block, to the same cleanup.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Dispose();
        }
        protected internal TSBProgressEvent FOnProgress;
        protected internal bool FDisposed;
        /// <summary>
        /// Count 0 means everything from the source's current position to its end; otherwise the
        /// smaller of Count and that remainder, so with Length 1000, Position 200 and Count 500
        /// FTotalIn is 500, and with Count 0 it is 800. Manager is passed to both the factory and
        /// the key material.
        /// </summary>
        public TElChunkedEncryptingStream(Stream SourceStream, int Algorithm, byte[] Key, byte[] IV, long Count =  0, TElCustomCryptoProviderManager Manager =  null)
        {
            TElSymmetricCryptoFactory Factory;
            Factory = new TElSymmetricCryptoFactory();
            // The factory is freed in finally whether or not CreateInstance throws; the cipher it
            // created is kept in FCrypto.
            try {
                Factory.CryptoProviderManager = Manager;
                if ((int)(Algorithm) != (int)(28673))
                {
                    FCrypto = Factory.CreateInstance(Algorithm, TSBSymmetricCryptoMode.cmCBC);
                }
                else
                {
                    FCrypto = Factory.CreateInstance(Algorithm, TSBSymmetricCryptoMode.cmDefault);
                }
            }
            finally {
                {
                        object tmp = Factory;
                        SBUtils.__Global.FreeAndNil(ref tmp);
                        Factory = (TElSymmetricCryptoFactory)tmp;
                }
            }
            if (FCrypto != null)
            {
                FKeyMaterial = new TElSymmetricKeyMaterial(Manager, (TElCustomCryptoProvider)null);
                FKeyMaterial.Key = Key;
                FKeyMaterial.IV = IV;
                FCrypto.KeyMaterial = FKeyMaterial;
                FCrypto.Padding = TSBSymmetricCipherPadding.cpPKCS5;
            }
            else
            {
                // A null cipher from the factory means the algorithm is not available, reported
                // before key material or counters are set.
                throw new EElMessageError(string.Format("Unsupported algorithm: {0}", Algorithm));
            }
            // Encryption is initialised only after key, IV and padding are in place, so the first
            // Read can call EncryptUpdate directly.
            FCrypto.InitializeEncryption();
            FSourceStream = SourceStream;
            FRead = 0;
            FWritten = 0;
            SBUtils.__Global.SetLength(ref
                    FSpool, 0);
            if (Count == 0)
            {
                FTotalIn = (long)(SourceStream.Length - SourceStream.Position);
            }
            else
            {
                FTotalIn = (long)(SBUtils.__Global.Min((long)(Count), (long)(SourceStream.Length - SourceStream.Position)));
            }
            // PKCS5 padding always adds between 1 and BlockSize bytes, so output is input rounded
            // up to the next full block: 100 bytes with 16-byte blocks give (6 + 1) * 16 = 112,
            // and exactly 32 bytes give 48. Block size 0 or 1 is treated as no padding, so output
            // length equals input.
            if ((FCrypto.BlockSize != 1) && (FCrypto.BlockSize != 0))
                FTotalOut = (FTotalIn / FCrypto.BlockSize + 1) * FCrypto.BlockSize;
            else
                FTotalOut = FTotalIn;
            FFinalized = false;
            FDisposed = false;
        }
        public override bool CanRead
        {
            get
            {
                bool result;
                result = true;
                return result;
            }
        }

        public override bool CanSeek
        {
            get
            {
                bool result;
                result = true;
                return result;
            }
        }

        public override bool CanWrite
        {
            get
            {
                bool result;
                result = true;
                return result;
            }
        }

        public override long Length
        {
            get
            {
                long result;
                result = FTotalOut;
                return result;
            }
        }

        public override long Position
        {
            get
            {
                long result;
                result = FWritten;
                return result;
            }
            // Assignments are ignored; Position only advances through Read.
            set
            {
            }
        }

        public override void Flush()
        {
        }
        /// <summary>
        /// Only reports positions: End with offset 0 gives the total output length and Current with
        /// offset 0 the bytes delivered so far; every other request returns 0 and moves nothing.
        /// </summary>
        public override long Seek(long Offset, SeekOrigin Origin)
        {
            long result;
            if ((Origin == SeekOrigin.End) && (Offset == 0))
            {
                result = FTotalOut;
            }
            else
            {
                if ((Origin == SeekOrigin.Current) && (Offset == 0))
                {
                    result = FWritten;
                }
                else
                {
                    result = 0;
                }
            }
            return result;
        }
        public override void SetLength(long Value)
        {
        }
        /// <summary>
        /// Delivers up to Count encrypted bytes into Buffer at Offset and returns how many were
        /// written; fewer than Count come back only after the final block has been produced and the
        /// spool is empty.
        /// </summary>
        public override int Read(byte[] Buffer, int Offset, int Count)
        {
            byte[] InBuf;
            byte[] OutBuf = null;
            int OutSize;
            int ProcessedSize;
            int BufLen;
            TSBBoolean Dummy;
            int I;
            int Result;
            Result = 0;
            InBuf = new byte[32768];

            // try to get data from spool
            BufLen = Count;
            I = Offset;
            // Leftover output from the previous call goes out first so bytes stay in order.
            OutSize = ReadFromSpool(Buffer, I, BufLen);
            I = I + OutSize;
            BufLen = BufLen - OutSize;
            FWritten = FWritten + OutSize;
            Result = Result + OutSize;

            while (BufLen > 0)
            {
                // read next chunk
                OutSize = FSourceStream.Read(InBuf, 0, (int)SBUtils.__Global.Min(SBUtils.__Global.GetLength(InBuf), FTotalIn - FRead));
                FRead = FRead + OutSize;
                Dummy = false;

                // The handler receives total and consumed source byte counts and may set the flag
                // to cancel, which aborts the read with an exception.
                if (FOnProgress != null)
                    FOnProgress(this, FTotalIn, FRead, ref Dummy);

                if (Dummy)
                    throw new EElMessageError("Cancelled by user");

                if (OutSize > 0)
                {
                    ProcessedSize = 0;
                    // The first call, made with zero output room, is used only for the size it
                    // leaves in ProcessedSize; OutBuf is resized to that and the same input is
                    // passed again. BlockSize is the fallback size when the first call reports
                    // zero.
                    FCrypto.EncryptUpdate(InBuf, 0, OutSize, ref OutBuf, 0, ref ProcessedSize);
                    if (ProcessedSize == 0)

                        ProcessedSize = FCrypto.BlockSize;
                    SBUtils.__Global.SetLength(ref OutBuf, ProcessedSize);
                    FCrypto.EncryptUpdate(InBuf, 0, OutSize, ref OutBuf, 0, ref ProcessedSize);
                }
                else
                {
                    // Once the source is exhausted the final padded block is produced a single
                    // time; later iterations yield nothing and only let the loop reach its end
                    // test.
                    if (FFinalized)
                        ProcessedSize = 0;
                    else
                    {
                        ProcessedSize = FCrypto.BlockSize;
                        SBUtils.__Global.SetLength(ref OutBuf, ProcessedSize);
                        FCrypto.FinalizeEncryption(ref OutBuf, 0, ref ProcessedSize);
                        FFinalized = true;
                    }
                }
                // copy next chunk of processed data
                    OutSize = (int)(SBUtils.__Global.Min(ProcessedSize, BufLen));
                    SBUtils.__Global.Move(OutBuf, 0, Buffer, I, OutSize);
                    I = I + OutSize;
                    FWritten = FWritten + OutSize;
                    Result = Result + OutSize;
                    BufLen = BufLen - OutSize;
                // write the rest into spool
                if (ProcessedSize > OutSize)
                    WriteToSpool(OutBuf, OutSize, ProcessedSize - OutSize);

                // The loop ends early only when nothing more can come: the final block has been
                // produced and the spool is drained.
                if (FFinalized && (SBUtils.__Global.GetLength(FSpool) == 0))
                    break;
            }

            return Result;
        }
        /// <summary>
        /// Writes are ignored.
        /// </summary>
        public override void Write(byte[] Buffer, int Offset, int Count)
        {
        }
        /// <summary>
        /// Handlers are combined into FOnProgress, which Read invokes after each source read.
        /// </summary>
        public event TSBProgressEvent OnProgress
        {
            add
            {
                FOnProgress = (TSBProgressEvent)Delegate.Combine(FOnProgress, value);
            }
            remove
            {
                FOnProgress = (TSBProgressEvent)Delegate.Remove(FOnProgress, value);
            }
        }

    }

    /// <summary>
    /// Inflates zlib data while the caller reads, taking input either from a stream or from the
    /// compressed content parts of a TElPKCS7CompressedData, and collecting inflated bytes in the
    /// spool through a callback.
    /// </summary>
    internal class TElZlibDecompressingStream : Stream, IDisposable
    {
        private Stream FSourceStream;
        private TElPKCS7CompressedData FSourceData;
        private int FCurrentContentPart;
        private long FCurrentContentPartRead;
        private TZlibContext FZLibCtx;
        private long FRead;
        private long FWritten;
        private byte[] FSpool;
        private long FTotalIn;
        private long FTotalOut;
        private bool FFinalized;

        private int ReadFromSpool(byte[] Buffer, int StartIndex, int Size)
        {
            int Result;
            Result = (int)(SBUtils.__Global.Min(Size, SBUtils.__Global.GetLength(FSpool)));
            SBUtils.__Global.Move(FSpool, 0, Buffer, StartIndex, Result);
            SBUtils.__Global.Move(FSpool, Result, FSpool, 0, SBUtils.__Global.GetLength(FSpool) - Result);
            SBUtils.__Global.SetLength(ref FSpool, SBUtils.__Global.GetLength(FSpool) - Result);
            return Result;
        }

        private void WriteToSpool(byte[] Buffer, int StartIndex, int Size)
        {
            int BufLen;
            BufLen = SBUtils.__Global.GetLength(FSpool);
            SBUtils.__Global.SetLength(ref FSpool, BufLen + Size);
            SBUtils.__Global.Move(Buffer, StartIndex, FSpool, BufLen, Size);
        }
        /// <summary>
        /// Callback handed to DecompressEx: each inflated chunk it receives is appended to the
        /// spool, and true is returned so decompression keeps going.
        /// </summary>
        private bool ZLibOutput(byte[] Buffer, int Size, object Param)
        {
            bool Continue;
            Continue = true;
            WriteToSpool(Buffer, 0, Size);
            return Continue;
        }
        /// <summary>
        /// Finalizes the zlib context only if Read has not already done so, so it is finalized once
        /// whether the stream was read to the end or abandoned.
        /// </summary>
        protected internal void Dispose()
        {
            if (!FDisposed)
            {
                if (!FFinalized)
                    SBZlib.__Global.FinalizeDecompressionEx(ref FZLibCtx);
                FDisposed = true;
            }
        }
        void IDisposable.Dispose()
        {
            this.Dispose();
        }
        protected internal TSBProgressEvent FOnProgress;
        protected internal bool FDisposed;
        /// <summary>
        /// FTotalIn follows the same Count rule as the cipher stream. FTotalOut starts at 1 because
        /// the inflated size is unknown until input runs out; Read keeps raising it.
        /// </summary>
        public TElZlibDecompressingStream(Stream SourceStream, int Count = 0)
        {
            FSourceData = null;
            FSourceStream = SourceStream;
            FRead = 0;
            FWritten = 0;
            SBUtils.__Global.SetLength(ref
                    FSpool, 0);
            if (Count == 0)
            {
                FTotalIn = (long)(SourceStream.Length - SourceStream.Position);
            }
            else
            {
                FTotalIn = (long)(SBUtils.__Global.Min((long)(Count), (long)(SourceStream.Length - SourceStream.Position)));
            }
            FTotalOut = (long)(1);
            FFinalized = false;
            FOnProgress = null;
            FDisposed = false;
            SBZlib.__Global.InitializeDecompressionEx(ref FZLibCtx, true);
        }

        /// <summary>
        /// Input comes from the parts of Source in order; FTotalIn is the sum of their sizes, and
        /// FCurrentContentPart with FCurrentContentPartRead track which part is being read and how
        /// far into it.
        /// </summary>
        public TElZlibDecompressingStream(TElPKCS7CompressedData Source)
        {
            int I;
            FSourceData = Source;
            FCurrentContentPart = 0;
            FSourceStream = null;
            FRead = 0;
            FCurrentContentPartRead = 0;
            FWritten = 0;
            SBUtils.__Global.SetLength(ref
                    FSpool, 0);
            FTotalIn = 0;
            for (I = 0; I <= Source.CompressedContentPartCount - 1; I++)
            {
                FTotalIn = FTotalIn + Source[I].Size;
            }
            FTotalOut = 1;
            FFinalized = false;
            FOnProgress = null;
            FDisposed = false;
            SBZlib.__Global.InitializeDecompressionEx(ref FZLibCtx, true);
        }

        public override bool CanRead
        {
            get
            {
                bool result;
                result = true;
                return result;
            }
        }

        public override bool CanSeek
        {
            get
            {
                bool result;
                result = true;
                return result;
            }
        }

        public override bool CanWrite
        {
            get
            {
                bool result;
                result = false;
                return result;
            }
        }

        public override long Length
        {
            get
            {
                long result;
                result = FTotalOut;
                return result;
            }
        }

        public override long Position
        {
            get
            {
                long result;
                result = FWritten;
                return result;
            }
            set
            {
            }
        }

        public override void Flush()
        {
        }
        public override long Seek(long Offset, SeekOrigin Origin)
        {
            long result;
            if ((Origin == SeekOrigin.End) && (Offset == 0))
            {
                result = FTotalOut;
            }
            else
            {
                if ((Origin == SeekOrigin.Current) && (Offset == 0))
                {
                    result = FWritten;
                }
                else
                {
                    result = 0;
                }
            }
            return result;
        }
        public override void SetLength(long Value)
        {
        }
        /// <summary>
        /// Fills Buffer from the spool, then keeps feeding input to zlib until Count bytes are
        /// delivered or decompression has finished and the spool is empty.
        /// </summary>
        public override int Read(byte[] Buffer, int Offset, int Count)
        {
            byte[] InBuf = null;
            int OutSize;
            int BufLen;
            TSBBoolean Dummy;
            int I;
            int Result;
            Result = 0;
            SBUtils.__Global.SetLength(ref InBuf, 32768);

            // try to get data from spool
            BufLen = Count;
            I = Offset;
            OutSize = ReadFromSpool(Buffer, I, BufLen);
            I = I + OutSize;
            BufLen = BufLen - OutSize;
            FWritten = FWritten + OutSize;
            Result = Result + OutSize;

            while (BufLen > 0)
            {
                if (!FFinalized)
                {
                    // read next chunk
                    if (FSourceStream != null)
                        OutSize = FSourceStream.Read(InBuf, 0, (int)SBUtils.__Global.Min(SBUtils.__Global.GetLength(InBuf), FTotalIn - FRead));
                    else
                    {
                        // A fully read part moves the cursor to the next part at offset 0; past
                        // the last part the read size is 0, which finalizes decompression.
                        if (FCurrentContentPartRead >= FSourceData[FCurrentContentPart].Size)
                        {
                            FCurrentContentPart++;
                            FCurrentContentPartRead = 0;
                        }
                        if (FCurrentContentPart < FSourceData.CompressedContentPartCount)
                        {
                            // Each part is read from the offset reached in it so far, capped by
                            // the bytes still expected overall.
                            OutSize = FSourceData[FCurrentContentPart].Read(InBuf, 0, (int)(SBUtils.__Global.Min(SBUtils.__Global.GetLength(InBuf), FTotalIn - FRead)), FCurrentContentPartRead);
                            FCurrentContentPartRead = FCurrentContentPartRead + OutSize;
                        }
                        else
                            OutSize = 0;
                    }
                    FRead = FRead + OutSize;
                    Dummy = false;
                    if (OutSize > 0)
                    {
                        // Inflated output arrives only through ZLibOutput, which appends it to the
                        // spool; nothing is copied into Buffer in this step.
                        SBZlib.__Global.DecompressEx(ref FZLibCtx, InBuf, (uint)OutSize, ZLibOutput, null);
                    }
                    else
                    {
                        // No more input: the context is finalized and no further source reads are
                        // made, so later iterations only drain the spool.
                        SBZlib.__Global.FinalizeDecompressionEx(ref FZLibCtx);
                        FFinalized = true;
                    }

                    if (FOnProgress != null)
                        FOnProgress(this, FTotalIn, FRead, ref Dummy);

                    if (Dummy)
                        throw new EElMessageError("Cancelled by user");
                }
                // copy next chunk of processed data
                OutSize = SBUtils.__Global.GetLength(FSpool);
                OutSize = (int)(SBUtils.__Global.Min(OutSize, BufLen));
                ReadFromSpool(Buffer, I, BufLen);
                I = I + OutSize;
                FWritten = FWritten + OutSize;
                Result = Result + OutSize;
                BufLen = BufLen - OutSize;

                // Until finalization Length is one byte beyond what is known, so callers see data
                // still pending: with 500 bytes delivered and 200 spooled it is 701. After
                // finalization it becomes the exact count delivered.
                if (FFinalized)
                    FTotalOut = FWritten;
                else
                    FTotalOut = FWritten + SBUtils.__Global.GetLength(FSpool) + 1;

                if (FFinalized && (SBUtils.__Global.GetLength(FSpool) == 0))
                    break;
            }

            return Result;
        }

        public override void Write(byte[] Buffer, int Offset, int Count)
        {
        }
        public event TSBProgressEvent OnProgress
        {
            add
            {
                FOnProgress = (TSBProgressEvent)Delegate.Combine(FOnProgress, value);
            }
            remove
            {
                FOnProgress = (TSBProgressEvent)Delegate.Remove(FOnProgress, value);
            }
        }

    }

    /// <summary>
    /// Deflates data while the caller reads, from a stream or from a TElASN1DataSource read at
    /// increasing offsets, using the same spool and length estimate scheme as the decompressing
    /// stream.
    /// </summary>
    internal class TElZlibCompressingStream : Stream, IDisposable
    {
        private Stream FSourceStream;
        private TElASN1DataSource FDataSource;
        private TZlibContext FZLibCtx;
        private long FRead;
        private long FWritten;
        private byte[] FSpool;
        private long FTotalIn;
        private long FTotalOut;
        private bool FFinalized;

        private int ReadFromSpool(byte[] Buffer, int StartIndex, int Size)
        {
            int Result;
            Result = (int)(SBUtils.__Global.Min(Size, SBUtils.__Global.GetLength(FSpool)));
            SBUtils.__Global.Move(FSpool, 0, Buffer, StartIndex, Result);
            SBUtils.__Global.Move(FSpool, Result, FSpool, 0, SBUtils.__Global.GetLength(FSpool) - Result);
            SBUtils.__Global.SetLength(ref FSpool, SBUtils.__Global.GetLength(FSpool) - Result);
            return Result;
        }

        private void WriteToSpool(byte[] Buffer, int StartIndex, int Size)
        {
            int BufLen;
            BufLen = SBUtils.__Global.GetLength(FSpool);
            SBUtils.__Global.SetLength(ref FSpool, BufLen + Size);
            SBUtils.__Global.Move(Buffer, StartIndex, FSpool, BufLen, Size);
        }

        /// <summary>
        /// Flushes what zlib still holds into a 65536-byte buffer, of which OutBufSize bytes are
        /// reported as used, appends them to the spool and marks the stream finalized; the
        /// FFinalized check makes repeated calls do nothing.
        /// </summary>
        private void FinalizeCompression()
        {
            byte[] OutBuf = null;
            uint OutBufSize;
            if (!FFinalized)
            {
                SBUtils.__Global.SetLength(ref
                    OutBuf, 65536);
                OutBufSize = (uint)SBUtils.__Global.GetLength(OutBuf);
                SBZlib.__Global.FinalizeCompressionEx(ref FZLibCtx, ref OutBuf, ref OutBufSize);
                WriteToSpool(OutBuf, 0, (int)OutBufSize);
                FFinalized = true;
            }
        }
        /// <summary>
        /// Finishes compression if Read has not, so the zlib context is finalized even when the
        /// stream was not read to the end.
        /// </summary>
        protected internal void Dispose()
        {
            if (!FDisposed)
            {
                FinalizeCompression();
                FDisposed = true;
            }
        }
        void IDisposable.Dispose()
        {
            this.Dispose();
        }
        protected internal TSBProgressEvent FOnProgress;
        protected internal bool FDisposed;
        /// <summary>
        /// Compression level defaults to 6; Count follows the same 0-means-rest rule as the other
        /// streams. The zlib context is set up after all counters are reset.
        /// </summary>
        public TElZlibCompressingStream(Stream SourceStream, int CompressionLevel = 6, int Count = 0)
        {
            FDataSource = null;
            FSourceStream = SourceStream;
            FRead = 0;
            FWritten = 0;
            SBUtils.__Global.SetLength(ref
                    FSpool, 0);
            if (Count == 0)
            {
                FTotalIn = (long)(SourceStream.Length - SourceStream.Position);
            }
            else
            {
                FTotalIn = (long)(SBUtils.__Global.Min(Count, (long)(SourceStream.Length - SourceStream.Position)));
            }
            FTotalOut = 1;
            FFinalized = false;
            FOnProgress = null;
            FDisposed = false;
            SBZlib.__Global.InitializeCompressionEx(ref FZLibCtx, CompressionLevel, -13);
        }

        /// <summary>
        /// The whole data source, Source.Size bytes, is the input to compress.
        /// </summary>
        public TElZlibCompressingStream(TElASN1DataSource Source, int CompressionLevel = 6)
        {
            FDataSource = Source;
            FSourceStream = null;
            FRead = 0;
            FWritten = 0;
            SBUtils.__Global.SetLength(ref
                    FSpool, 0);
            FTotalIn = Source.Size;
            FTotalOut = 1;
            FFinalized = false;
            FOnProgress = null;
            FDisposed = false;
            SBZlib.__Global.InitializeCompressionEx(ref FZLibCtx, CompressionLevel, -13);
        }

        public override bool CanRead
        {
            get
            {
                bool result;
                result = true;
                return result;
            }
        }

        public override bool CanSeek
        {
            get
            {
                bool result;
                result = true;
                return result;
            }
        }

        public override bool CanWrite
        {
            get
            {
                bool result;
                result = false;
                return result;
            }
        }
        public override long Length
        {
            get
            {
                long result;
                result = FTotalOut;
                return result;
            }
        }

        public override long Position
        {
            get
            {
                long result;
                result = FWritten;
                return result;
            }
            set
            {
            }
        }

        public override void Flush()
        {
        }
        public override long Seek(long Offset, SeekOrigin Origin)
        {
            long result;
            if ((Origin == SeekOrigin.End) && (Offset == 0))
            {
                result = FTotalOut;
            }
            else
            {
                if ((Origin == SeekOrigin.Current) && (Offset == 0))
                {
                    result = FWritten;
                }
                else
                {
                    result = 0;
                }
            }
            return result;
        }
        public override void SetLength(long Value)
        {
        }
        /// <summary>
        /// Input goes through a 32768-byte buffer and CompressEx writes into a 40000-byte one, with
        /// OutBufSize set to the room before the call and read back as the bytes produced.
        /// </summary>
        public override int Read(byte[] Buffer, int Offset, int Count)
        {
            byte[] InBuf = null;
            byte[] OutBuf = null;
            int InSize;
            uint OutBufSize;
            int OutSize;
            int BufLen;
            TSBBoolean Dummy;
            int I;
            int Result;
            Result = 0;
            SBUtils.__Global.SetLength(ref InBuf, 32768);
            SBUtils.__Global.SetLength(ref OutBuf, 40000);

            // try to get data from spool
            BufLen = Count;
            I = Offset;
            OutBufSize = (uint)ReadFromSpool(Buffer, I, BufLen);
            I = I + (int)OutBufSize;
            BufLen = BufLen - (int)OutBufSize;
            FWritten = FWritten + (int)OutBufSize;
            Result = Result + (int)OutBufSize;

            while (BufLen > 0)
            {
                if (!FFinalized)
                {
                    // read next chunk
                    if (FSourceStream != null)
                        InSize = FSourceStream.Read(InBuf, 0, (int)(SBUtils.__Global.Min(SBUtils.__Global.GetLength(InBuf), FTotalIn - FRead)));
                    else
                        InSize = FDataSource.Read(InBuf, 0, (int)(SBUtils.__Global.Min(SBUtils.__Global.GetLength(InBuf), FTotalIn - FRead)), FRead);

                    FRead = FRead + InSize;
                    Dummy = false;

                    if (FOnProgress != null)
                        FOnProgress(this, FTotalIn, FRead, ref Dummy);

                    if (Dummy)
                        throw new EElMessageError("Cancelled by user");

                    if (InSize > 0)
                    {
                        OutBufSize = (uint)SBUtils.__Global.GetLength(OutBuf);
                        SBZlib.__Global.CompressEx(ref FZLibCtx, InBuf, (uint)InSize, ref OutBuf, ref OutBufSize);
                        WriteToSpool(OutBuf, 0, (int)OutBufSize);

                    }
                    else
                        FinalizeCompression();
                }
                // copy next chunk of processed data
                OutBufSize = (uint)SBUtils.__Global.GetLength(FSpool);
                OutSize = (int)(SBUtils.__Global.Min(OutBufSize, (uint)BufLen));
                ReadFromSpool(Buffer, I, BufLen);
                I = I + OutSize;
                FWritten = FWritten + OutSize;
                Result = Result + OutSize;
                BufLen = BufLen - OutSize;

                // Length stays one past the known output while compression is pending and becomes
                // the exact delivered count once finalized.
                if (FFinalized)
                    FTotalOut = FWritten;
                else
                    FTotalOut = FWritten + SBUtils.__Global.GetLength(FSpool) + 1;

                if (FFinalized && (SBUtils.__Global.GetLength(FSpool) == 0))
                    break;
            }

            return Result;
        }

        public override void Write(byte[] Buffer, int Offset, int Count)
        {
        }
        public event TSBProgressEvent OnProgress
        {
            add
            {
                FOnProgress = (TSBProgressEvent)Delegate.Combine(FOnProgress, value);
            }
            remove
            {
                FOnProgress = (TSBProgressEvent)Delegate.Remove(FOnProgress, value);
            }
        }

    }

    /// <summary>
    /// Adds nothing to TElPKCS7Issuer beyond a public parameterless constructor.
    /// </summary>
    internal class TElPKCS7FakedIssuer : TElPKCS7Issuer
    {
        public TElPKCS7FakedIssuer() : base() {}
    }
} // namespace SBMessages
