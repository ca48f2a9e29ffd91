/*
 * Wraps data in a PKCS#7 compressed-data message, either from a byte array or from a stream. The
 * byte-array path compresses the whole input into FCompressedContent through CompressContent,
 * which keeps the last input so that identical bytes reuse the earlier output, then hands that
 * buffer to a TElPKCS7Message for encoding. The stream path wraps the input in a compressing
 * stream given to the message as its data source, and relays that stream's progress to
 * FOnProgress. Content type, fragment size and undefined-size encoding from the properties are
 * applied to each message before saving.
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
	public class TElMessageCompressor : TElMessageProcessor
	{
    private bool FUseUndefSize;
    /// <summary>
    /// Last input passed to CompressContent; the next call compares its input against this to
    /// decide whether FCompressedContent can be reused.
    /// </summary>
    private byte[] FContentToCompress;
    /// <summary>
    /// Compressed form of FContentToCompress; it stays empty until the first byte-array
    /// compression.
    /// </summary>
    private byte[] FCompressedContent;
    private byte[] FContentType;
    private int FCompressionLevel;
    private int FFragmentSize;

    protected void CompressContent(byte[] InBuffer, int CompressionLevel)
    {
       TZlibContext CTX = new TZlibContext();
       uint DestLen;
       uint Count;
       int Ln = SBUtils.__Global.Length(InBuffer);

       // Skips all work when earlier output exists and the new input has the same length and the
       // same bytes.
       if (SBUtils.__Global.Length(FCompressedContent) > 0 && Ln == SBUtils.__Global.Length(FContentToCompress) &&
          SBUtils.__Global.CompareMem(InBuffer, 0, FContentToCompress, 0, Ln))
          return;

       SBUtils.__Global.SetLength(ref FContentToCompress, Ln);
       SBUtils.__Global.Move(InBuffer, 0, FContentToCompress, 0, Ln);

       // Sizes the output with headroom over the input: a 1000-byte input gets 1000 + 200 + 128 =
       // 1328 bytes.
       SBUtils.__Global.SetLength(ref FCompressedContent, (int)Ln + ((int)Ln / 5) + 128);
       DestLen = (uint)SBUtils.__Global.Length(FCompressedContent);

       SBZlib.__Global.InitializeCompressionEx(ref CTX, CompressionLevel, -13);
       // DestLen goes in as the capacity and is used afterwards as the count of bytes already
       // written.
       SBZlib.__Global.CompressEx(ref CTX, InBuffer, (uint)Ln, ref FCompressedContent, ref DestLen);
       byte[] TmpBuf = new byte[] {};
       // The flush output goes to a separate buffer sized to the space still free after the first
       // DestLen bytes.
       SBUtils.__Global.SetLength(ref TmpBuf, SBUtils.__Global.Length(FCompressedContent) - (int)DestLen);
       Count = (uint)SBUtils.__Global.Length(TmpBuf);
       
       SBZlib.__Global.FinalizeCompressionEx(ref CTX, ref TmpBuf, ref Count);
       SBUtils.__Global.Move(TmpBuf, 0, FCompressedContent, (int)DestLen, (int)Count);
       // Trims to the real size; for example, 400 bytes from CompressEx plus 12 from the flush
       // leaves 412 of the 1328.
       SBUtils.__Global.SetLength(ref FCompressedContent, (int)(DestLen + Count));
    }

    protected override void Dispose(bool Disposing)
		{
      // The flag makes a repeated Dispose call do nothing, and base.Dispose sits in finally so it
      // runs even if the guarded block throws.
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
		protected Stream CreateCompressingStream(Stream Source)
    {
      Stream Result;

      Result = new TElZlibCompressingStream(Source, FCompressionLevel, 0);
      (Result as TElZlibCompressingStream).OnProgress += new TSBProgressEvent(this.OnCompressingStreamProgress);
      
      return Result;
    }
  
    protected void OnCompressingStreamProgress(object Sender, Int64 Total, Int64 Current, ref TSBBoolean Cancel)
    {
      // Cancel starts false on every call, so without an FOnProgress handler the compressing
      // stream is never cancelled; a handler may set it to true.
      Cancel = (TSBBoolean)false;
      if (FOnProgress != null)
      {
        FOnProgress(this, Total, Current, ref Cancel);
      }
    }

    public TElMessageCompressor(SBUtils.Component AOwner)
    {
			// Defaults: level 6, 65536-byte fragments, undefined-size encoding on and an empty
			// content type.
			FCompressionLevel = 6;
			FFragmentSize = 65536;
      FContentType = SBUtils.__Global.EmptyBuffer;
      FUseUndefSize = true;      
      SBUtils.__Global.SetLength(ref FContentToCompress, 0);
      SBUtils.__Global.SetLength(ref FCompressedContent, 0);
      FDisposed = false;
    }

    public int Compress(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
    {
      int Result;
      TElMessageCompressor This;
			This = this;
			SBUtils.__Global.CheckLicenseKey();
			// Pauses 1.5 seconds unless GetVersion returns zero and the user name equals the
			// company name.
			if ((SBUtils.__Global.GetVersion() != 0) || (SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName()))
				Thread.Sleep(1500);

			TElPKCS7Message CD = new TElPKCS7Message();

			CD.ContentType = TSBPKCS7ContentType.ctCompressedData;
      try
      {
        CD.CompressedData.ContentType = SBUtils.__Global.CloneBuffer(FContentType);
			  CD.CompressedData.FragmentSize = FFragmentSize;
        CD.UseUndefSize = FUseUndefSize;

        // Fills FCompressedContent, which the data source reads next, so this must run before
        // Init.
        This.CompressContent(InBuffer, FCompressionLevel);

			  CD.CompressedData.DataSource.Init(FCompressedContent);
      
        // OutSize carries the caller's capacity in; a false return from SaveToBuffer yields the
        // 8192 | 0x4 code.
        if (CD.SaveToBuffer(ref OutBuffer, ref OutSize))
          Result = 0;
        else
          Result = (int) (8192 | 0x4);
      }
      finally
      {
        // CD is freed on success and on exception alike; FreeAndNil takes an object reference,
        // hence the round trip through Obj.
        object Obj = CD;
        SBUtils.__Global.FreeAndNil(ref Obj);
        CD = Obj as TElPKCS7Message;
      }

      return Result;
    }

    public int Compress(byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex, ref int OutSize)
    {
      int Result;
      TElMessageCompressor This;
			This = this;

      byte[] ES;
      // Copies only when a sub-range is requested; a whole-array call passes InBuffer itself.
      if (InStartIndex > 0 || InSize != SBUtils.__Global.Length(InBuffer))
			{
        ES = new byte[] {};
        SBUtils.__Global.SetLength(ref ES, InSize);
				SBUtils.__Global.Move(InBuffer, InStartIndex, ES, 0, InSize);
			}
      else
        ES = InBuffer;

      byte[] Buffer = new byte[] {};
      // The scratch buffer is OutSize bytes long, so OutSize is the capacity the first overload
      // works against.
      SBUtils.__Global.SetLength(ref Buffer, OutSize);
      Result = This.Compress(ES, ref Buffer, ref OutSize);
			
			// OutBuffer is written only on success, starting at OutStartIndex, so it needs OutSize
			// free bytes from there.
			if (Result == 0 && OutSize > 0)
				SBUtils.__Global.Move(Buffer, 0, OutBuffer, OutStartIndex, OutSize);

			return Result;
    }

		public int Compress(Stream InStream, Stream OutStream, Int64 InCount = 0)
    {
      int Result;
      TElMessageCompressor This;
			This = this;
			SBUtils.__Global.CheckLicenseKey();
			if ((SBUtils.__Global.GetVersion() != 0) || (SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName()))
				Thread.Sleep(1500);

			TElPKCS7Message CD = new TElPKCS7Message();

			CD.ContentType = TSBPKCS7ContentType.ctCompressedData;

			// CCS wraps InStream and becomes the message's data source; it and CD are both freed
			// in the finally block.
			Stream CCS = This.CreateCompressingStream(InStream);
			try
			{
				CD.CompressedData.ContentType = SBUtils.__Global.CloneBuffer(FContentType);
				CD.CompressedData.FragmentSize = FFragmentSize;
				CD.UseUndefSize = FUseUndefSize;

        CD.CompressedData.DataSource.Init(CCS, true);

				CD.SaveToStream(OutStream);
			}
			finally
			{
				object Obj = CD;
				SBUtils.__Global.FreeAndNil(ref Obj);
				CD = Obj as TElPKCS7Message;
				Obj = CCS;
				SBUtils.__Global.FreeAndNil(ref Obj);
				CCS = Obj as Stream;
			}

			// Returns 0 whenever SaveToStream completes without throwing; this path has no other
			// result code.
			Result = 0;
      
      return Result;
    }
    /// <summary>
    /// Stored as given; each Compress call puts it into the message as the compressed-data content
    /// type.
    /// </summary>
    public byte[] ContentType
    {
      get
      {
        return FContentType;
      }
      set
      {
        FContentType = value;
      }
    }
    public int CompressionLevel
    {
      get
      {
        return FCompressionLevel;
      }
      set
      {
				FCompressionLevel = value;
      }
    }
    public int FragmentSize
    {
      get
      {
        return FFragmentSize;
      }
      set
      {
        FFragmentSize = value;
      }
    }
    public bool UseUndefSize
    {
      get
      {
        return FUseUndefSize;
      }
      set
      {
        FUseUndefSize = value;
      }
    }

  }
}
