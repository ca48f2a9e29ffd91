/*
 * Reads a PKCS#7 compressed-data message and recovers its decompressed content, either into a
 * caller's byte array or into a stream. The array path parses the message, then DecompressContent
 * runs the compressed content through the ZLibOutput callback, which gathers output in FZLibSpool
 * up to the caller's capacity and keeps counting past it so the needed size can be reported. The
 * stream path reads through a decompressing stream in 32768-byte chunks and relays progress to
 * FOnProgress. Both paths record the message's content type, which ContentType exposes afterwards.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using SBUtils;
using SBPKCS7;
using SBZlib;

namespace SBMessages
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElMessageDecompressor : TElMessageProcessor
	{
		private byte[] FZLibSpool;
		private byte[] FContentType;
		/// <summary>
		/// Capacity taken from the caller's OutSize; FZLibTotal counts every decompressed byte,
		/// including those past this limit.
		/// </summary>
		private int FZLibSpoolLimit;
		private long FZLibTotal;

		private bool ZLibOutput(byte[] Buffer, int Size, object Param)
		{
			int Ln;

			FZLibTotal += Size;
			// Once the total passes the limit the spool is emptied, yet true is still returned so
			// decoding continues and the full size is counted; with limit 100 and chunks of 60 and
			// 60, the second chunk brings the total to 120 and empties the spool.
			if (FZLibTotal > FZLibSpoolLimit)
			{
				SBUtils.__Global.SetLength(ref FZLibSpool, 0);
				return true;
			}

			Ln = SBUtils.__Global.Length(FZLibSpool);
			SBUtils.__Global.SetLength(ref FZLibSpool, Ln + Size);
			SBUtils.__Global.Move(Buffer, 0, FZLibSpool, Ln, (int) Size);

			return true;
		}

		protected bool DecompressContent(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
		{
			TZlibContext CTX = new TZlibContext();
			bool Result;

			SBUtils.__Global.SetLength(ref FZLibSpool, 0);
			FZLibSpoolLimit = OutSize;
			FZLibTotal = 0;
			SBZlib.__Global.InitializeDecompressionEx(ref CTX, true);
			SBZlib.__Global.DecompressEx(ref CTX, InBuffer, (uint) SBUtils.__Global.Length(InBuffer), new TSBZLibOutputFunc(ZLibOutput), null);
			SBZlib.__Global.FinalizeDecompressionEx(ref CTX);

			// On overflow OutSize reports the needed size, capped at int.MaxValue, and OutBuffer
			// is left untouched.
			if (FZLibTotal > OutSize)
			{
				OutSize = (int) Math.Min(FZLibTotal, (long) int.MaxValue);

				Result = false;
			}
			else
			{
				OutSize = SBUtils.__Global.Length(FZLibSpool);
				SBUtils.__Global.Move(FZLibSpool, 0, OutBuffer, 0, OutSize);

				Result = true;
			}

			// Clears the spool so decompressed data is not held between calls.
			SBUtils.__Global.SetLength(ref FZLibSpool, 0);

			return Result;
		}

		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
					}
				}
				finally
				{
					FDisposed = true;

					base.Dispose(Disposing);
				}
			}
		}

		protected Stream CreateDecompressingStream(TElPKCS7CompressedData Source)
		{
			Stream Result;

			Result = new TElZlibDecompressingStream(Source);
			(Result as TElZlibDecompressingStream).OnProgress += new TSBProgressEvent(this.OnDecompressingStreamProgress);

			return Result;
		}

		protected void OnDecompressingStreamProgress(object Sender, Int64 Total, Int64 Current, ref TSBBoolean Cancel)
		{
			// Cancel is reset to false on every call, so only an FOnProgress handler can stop the
			// decompressing stream.
			Cancel = (TSBBoolean)false;
			if (FOnProgress != null)
			{
				FOnProgress(this, Total, Current, ref Cancel);
			}
		}

		public TElMessageDecompressor(SBUtils.Component AOwner)
		{
			FDisposed = false;
		}

		public int Decompress(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
		{
			int Result;
			TElMessageDecompressor This;
			This = this;

			// Treats the whole InBuffer as input and writes from index 0 of OutBuffer.
			Result = This.Decompress(InBuffer, 0, (int) SBUtils.__Global.Length(InBuffer), OutBuffer, 0, ref OutSize);
			return Result;
		}

		public int Decompress(byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex, ref int OutSize)
		{
			int Result;
			TElMessageDecompressor This;
			This = this;
			SBUtils.__Global.CheckLicenseKey();
			if ((SBUtils.__Global.GetVersion() != 0) || (SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName()))
				Thread.Sleep(1500);

			TElPKCS7Message CD = new TElPKCS7Message();
			object Obj;

			byte[] ES = new byte[]{};
			// Copies the requested range so the parser sees only those InSize bytes.
			SBUtils.__Global.SetLength(ref ES, InSize);
			SBUtils.__Global.Move(InBuffer, InStartIndex, ES, 0, InSize);

			// A parse failure is reported as 8192 | 0x6 in place of the parser's own code.
			Result = CD.LoadFromBuffer(ES);
			if (Result != 0)
			{
				Obj = CD;
				SBUtils.__Global.FreeAndNil(ref Obj);
				CD = Obj as TElPKCS7Message;
				Result = (int) (8192 | 0x6);

				return Result;
			}

			// Any other PKCS#7 content type gives 8192 | 0x1e.
			if (CD.ContentType != TSBPKCS7ContentType.ctCompressedData)
			{
				Result = (int) (8192 | 0x1e);
				Obj = CD;
				SBUtils.__Global.FreeAndNil(ref Obj);
				CD = Obj as TElPKCS7Message;

				return Result;
			}

			FContentType = SBUtils.__Global.CloneBuffer(CD.CompressedData.ContentType);

			// ES is reused as the output buffer, sized to the caller's capacity.
			SBUtils.__Global.SetLength(ref ES, OutSize);

			// On failure the result is 8192 | 0x4 and OutSize holds the size needed, so a caller
			// can enlarge OutBuffer and retry.
			if (This.DecompressContent(CD.CompressedData.CompressedContent, ref ES, ref OutSize))
			{
				SBUtils.__Global.Move(ES, 0, OutBuffer, OutStartIndex, OutSize);
				Result = 0;
			}
			else
				Result = (int) (8192 | 0x4);

			Obj = CD;
			SBUtils.__Global.FreeAndNil(ref Obj);
			CD = Obj as TElPKCS7Message;


			return Result;
		}

		public int Decompress(Stream InStream, Stream OutStream, Int64 InCount = 0)
		{
			int Result;
			TElMessageDecompressor This;
			This = this;
			SBUtils.__Global.CheckLicenseKey();
			if ((SBUtils.__Global.GetVersion() != 0) || (SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName()))
				Thread.Sleep(1500);

			TElPKCS7Message CD = new TElPKCS7Message();
			object Obj;

			try
			{
				// InCount is narrowed to int for the loader; the early returns below still pass
				// through the finally that frees CD.
				Result = CD.LoadFromStream(InStream, (int) InCount);
				if (Result != 0)
				{
					Result = (int) (8192 | 0x6);

					return Result;
				}

				if (CD.ContentType != TSBPKCS7ContentType.ctCompressedData)
				{
					Result = (int) (8192 | 0x1e);

					return Result;
				}

				FContentType = SBUtils.__Global.CloneBuffer(CD.CompressedData.ContentType);

				Stream DS = null;

				byte[] Buffer = new byte[]{};
				int Ln;

				try
				{
					DS = This.CreateDecompressingStream(CD.CompressedData);
					SBUtils.__Global.SetLength(ref Buffer, 32768);

					// Reads until the decompressing stream returns 0, writing each nonempty chunk
					// straight to OutStream.
					do
					{
						Ln = DS.Read(Buffer, 0, 32768);
						if(Ln > 0)
							OutStream.Write(Buffer, 0, Ln);
					}
					while(Ln != 0);
				}
				finally
				{
					Obj = DS;
					SBUtils.__Global.FreeAndNil(ref Obj);
					DS = Obj as Stream;
				}
			}
			finally
			{
				Obj = CD;
				SBUtils.__Global.FreeAndNil(ref Obj);
				CD = Obj as TElPKCS7Message;
			}

			// Returns 0 once all decompressed data has been written.
			Result = 0;

			return Result;
		}
		/// <summary>
		/// Set only after a message parses as compressed data; a failed call leaves the earlier
		/// value, or null before any success.
		/// </summary>
		public byte[] ContentType
		{
			get
			{
				return FContentType;
			}
		}

	}
}
