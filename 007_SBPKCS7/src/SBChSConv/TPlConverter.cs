/*
 * Converts text between two charsets by decoding each source character to a code point and
 * re-encoding it. The source charset reads through fInBuffer and the destination writes into
 * fOutBuffer, which is flushed to the output stream after every character. Byte-array and string
 * overloads wrap their data in cached memory streams and call the stream Convert. The Options bits
 * control state reuse, error handling, BOM output and line framing. The IsConvert variants force
 * bit 4 and turn the resulting exception into a false result.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace SBChSConv
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlConverter : System.IDisposable
	{
	    /// <summary>
	    /// Input buffer shared with fSrc; cleared after each character, so pushed-back bytes only
	    /// survive within one character.
	    /// </summary>
	    private SBChSConvBase.IPlConvBuffer fInBuffer;
	    /// <summary>
	    /// Output buffer shared with fDst; the charset writes here and Convert flushes it to the
	    /// destination stream.
	    /// </summary>
	    private SBChSConvBase.IPlConvBuffer fOutBuffer;
	    /// <summary>
	    /// Tracks whether a line is open, so that consecutive CR/LF characters produce only one
	    /// WriteLineEnd.
	    /// </summary>
	    private SBUtils.TElSet fLineStates;
	    private SBChSConvBase.IPlCharset fSrc;
	    private SBChSConvBase.IPlCharset fDst;
	    /// <summary>
	    /// Cached wrapper streams are reused across calls and released by Dispose.
	    /// </summary>
	    private System.IO.Stream fSrcAnsi;
	    private System.IO.Stream fDstAnsi;
	    private System.IO.Stream fSrcWide;
	    private System.IO.Stream fDstWide;
	    protected string GetDstName()
	    {
			string result = default(string);
			result = this.fDst.GetName();
			return result;
	    }
	    
	    protected string GetSrcName()
	    {
			string result = default(string);
			result = this.fSrc.GetName();
			return result;
	    }
	    
	    /// <summary>
	    /// Creates a new charset by name and binds it to the output buffer. The converter uses the
	    /// new charset from then on.
	    /// </summary>
	    protected void SetDstName( string Value )
	    {
			SBChSConvBase.IPlCharset tmp = __Global.CreateCharset(Value);
	        tmp.SetBuffer(this.fOutBuffer);
	        this.fDst = tmp;
	    }
	    
	    protected void SetSrcName( string Value )
	    {
			SBChSConvBase.IPlCharset tmp = __Global.CreateCharset(Value);
	        tmp.SetBuffer(this.fInBuffer);
	        this.fSrc = tmp;
	    }
	    
	    /// <summary>
	    /// Binds the source charset to a fresh input buffer and the destination charset to a fresh
	    /// output buffer. The same object can hold both roles, and then the last SetBuffer call
	    /// wins.
	    /// </summary>
	    public TPlConverter( SBChSConvBase.IPlCharset SrcCharset, SBChSConvBase.IPlCharset DstCharset ) 
	    {
	        this.fInBuffer = new TPlConvBuffer();
	        this.fOutBuffer = new TPlConvBuffer();
	        this.fSrc = SrcCharset;
	        this.fSrc.SetBuffer(this.fInBuffer);
	        this.fDst = DstCharset;
	        this.fDst.SetBuffer(this.fOutBuffer);
	        object[] tmp = new object[0];
			this.fLineStates = (SBUtils.TElSet)(tmp);
	    }
	    
	    /// <summary>
	    /// Releases the four cached streams; the charsets and buffers are left untouched.
	    /// </summary>
	    public virtual void Dispose()
	    {
			object tmp = this.fSrcAnsi;
	        SBUtils.__Global.FreeAndNil(ref tmp);
	        this.fSrcAnsi = tmp as System.IO.Stream;
	        tmp = this.fDstAnsi;
	        SBUtils.__Global.FreeAndNil(ref tmp);
	        this.fDstAnsi = tmp as System.IO.Stream;
	        tmp = this.fSrcWide;
	        SBUtils.__Global.FreeAndNil(ref tmp);
	        this.fSrcWide = tmp as System.IO.Stream;
	        tmp = this.fDstWide;
	        SBUtils.__Global.FreeAndNil(ref tmp);
	        this.fDstWide = tmp as System.IO.Stream;
	    }
	    
	    /// <summary>
	    /// An empty or null Source yields EmptyBuffer. When source and destination are the same
	    /// object, the bytes are copied without decoding.
	    /// </summary>
	    public void Convert( byte[] Source, out byte[] Dest, short Options )
	    {
			TPlConverter self = this;
	        byte[] tobj1 = Source;
			int tobj2;
			if ((Source != null))
			    tobj2 = ((System.Array)tobj1).Length;
			else
			    tobj2 = 0;
			if (tobj2 == 0)
			{
			    Dest = SBUtils.__Global.EmptyBuffer;
			    return;
			};
			if (object.ReferenceEquals(this.fSrc, this.fDst))
			{
			    byte[] tobj3 = Source;
				int tobj4;
				if ((Source != null))
				    tobj4 = ((System.Array)tobj3).Length;
				else
				    tobj4 = 0;
				Dest = null;
				SBUtils.__Global.SetLength(ref Dest, tobj4);
				System.Array tmp = Source as System.Array;
				int tmp1 = 0;
				System.Array tmp2 = Dest as System.Array;
				int tmp3 = 0;
				byte[] tobj5 = Source;
				int tobj6;
				if ((Source != null))
				    tobj6 = ((System.Array)tobj5).Length;
				else
				    tobj6 = 0;
				System.Array.Copy(tmp, tmp1, tmp2, tmp3, tobj6);
				return;
			};
			if (this.fSrcAnsi == null)
			    this.fSrcAnsi = new TPlAnsiStringStream();
			(this.fSrcAnsi as TPlAnsiStringStream).Data = Source;
			if (this.fDstAnsi == null)
			    this.fDstAnsi = new TPlAnsiStringStream();
			(this.fDstAnsi as TPlAnsiStringStream).Clear();
			// MaxChars 0 means no character limit.
			self.Convert(this.fSrcAnsi, this.fDstAnsi, Options, 0);
			Dest = (this.fDstAnsi as TPlAnsiStringStream).fData;
			(this.fDstAnsi as TPlAnsiStringStream).Clear();
	    }
	    
	    /// <summary>
	    /// Options bits: 1 keeps decoder state (only the input buffer restarts), 2 drops
	    /// unencodable characters silently, 4 throws EPlConvError, 8 forces a BOM, 16 opens a line
	    /// first, and 32 closes the line at the end.
	    /// </summary>
	    public void Convert( System.IO.Stream Source, System.IO.Stream Dest, short Options, [System.Runtime.InteropServices.DefaultParameterValue(0)] int MaxChars )
	    {
			uint Ch = default(uint);
			int Res = default(int);
			int Cnt = default(int);
			// Returns without output when either stream is null, or the source is empty or already
			// at its end.
			if (!(Source != null && Dest != null && Source.Length != 0) || Source.Length - Source.Position == 0)
			    return;
			if (MaxChars == 0)
			    MaxChars = System.Int32.MaxValue;
			Cnt = 0;
			if ((Options & 1) != 0)
			    this.fInBuffer.Restart();
			else
			{
			    this.fSrc.Reset();
			    this.fDst.Reset();
			};
			// A FileStream at position 0 gets a BOM even without bit 8. The header sits in
			// fOutBuffer until the first Flush.
			if ((Options & 8) != 0 || (Dest is System.IO.FileStream && Dest.Position == 0))
			    this.fDst.WriteFileHeader();
			object[] tobj1;
			if ((Options & 16) != 0)
			{
			    this.fDst.WriteLineBegin();
			    tobj1 = new object[1];
				tobj1[0] = TPlConverterLineState.lsStarted;
				this.fLineStates = (SBUtils.TElSet)(tobj1);
			};
			while (true)
			{
			    // End of input is signalled by a zero return together with 65533. A nonzero return
			    // with 65533 is a bad character, handled below.
			    if (this.fSrc.ConvertToUCS(Source, out Ch) == 0 && Ch == 65533)
			        break;
			    // Any run of CR or LF closes the open line once. The next other character,
			    // including a BOM marker, reopens it.
			    if (Ch == 13 || Ch == 10)
			    {
			        if (!SBUtils.TElSet.op_In((object)TPlConverterLineState.lsFinished, this.fLineStates))
			        {
			            this.fDst.WriteLineEnd();
			            tobj1 = new object[1];
			            tobj1[0] = TPlConverterLineState.lsFinished;
			            this.fLineStates = (SBUtils.TElSet)(tobj1);
			        }
			    }
			    else
			        if (!SBUtils.TElSet.op_In((object)TPlConverterLineState.lsStarted, this.fLineStates))
			        {
			            this.fDst.WriteLineBegin();
			            tobj1 = new object[1];
			            tobj1[0] = TPlConverterLineState.lsStarted;
			            this.fLineStates = (SBUtils.TElSet)(tobj1);
			        };
			    // 65533 from the decoder counts as failure. 65535 is a BOM or skipped unit and
			    // writes nothing.
			    if (Ch == 65533)
			        Res = -1;
			    else
			        if (Ch == 65535)
			            Res = 0;
			        else
			            Res = this.fDst.ConvertFromUCS(Ch);
			    // Bit 4 takes priority over bit 2. A decode failure blames fSrc and an encode
			    // failure blames fDst.
			    if (Res < 0)
			    {
			        if ((Options & 4) != 0)
			            if (Ch == 65533)
			                throw new SBChSConv.EPlConvError(false, this.fSrc, "Illegal character");
			            else
			                throw new SBChSConv.EPlConvError(true, this.fDst, "Illegal character");
			        else
			            if ((Options & 2) == 0)
			                this.fDst.WriteDefaultChar();
			    };
			    this.fInBuffer.Clear();
			    this.fOutBuffer.Flush(Dest);
			    // Counts every decoded unit, including BOMs and failures, against MaxChars.
			    Cnt++;
			    if (Cnt >= MaxChars)
			        break;
			};
			// The closing line end needs its own Flush, because the loop's last Flush has already
			// run.
			if ((Options & 32) != 0)
			{
			    this.fDst.WriteLineEnd();
			    tobj1 = new object[1];
				tobj1[0] = TPlConverterLineState.lsFinished;
				this.fLineStates = (SBUtils.TElSet)(tobj1);
			    this.fOutBuffer.Flush(Dest);
			};
	    }
	    
	    /// <summary>
	    /// Bit 4 makes any illegal character throw, and the catch turns that into false with a null
	    /// Dest.
	    /// </summary>
	    public bool IsConvert( byte[] Source, out byte[] Dest, short Options )
	    {
			bool result = default(bool);
			TPlConverter self = this;
			try
			{
			    self.Convert(Source, out Dest, (short)(Options | 4));
			    result = true;
			}
			catch (SBChSConv.EPlConvError)
			{
			    Dest = null;
			    result = false;
			}
			return result;
	    }
	    
	    /// <summary>
	    /// Same as the byte-array check, except Dest may already hold the bytes converted before
	    /// the error.
	    /// </summary>
	    public bool IsConvert( System.IO.Stream Source, System.IO.Stream Dest, short Options, [System.Runtime.InteropServices.DefaultParameterValue(0)] int MaxChars )
	    {
			bool result = default(bool);
			TPlConverter self = this;
			try
			{
			    self.Convert(Source, Dest, (short)(Options | 4), MaxChars);
			    result = true;
			}
			catch (SBChSConv.EPlConvError)
			{
			    result = false;
			}
			return result;
	    }
	    
	    /// <summary>
	    /// The string is read through a wide-string stream, so fSrc must be a charset that matches
	    /// that stream's bytes.
	    /// </summary>
	    public void ConvertFromUnicode( string Source, out byte[] Dest, short Options )
	    {
			TPlConverter self = this;
	        if (this.fSrcWide == null)
			    this.fSrcWide = new TPlWideStringStream();
	        (this.fSrcWide as TPlWideStringStream).Data = Source;
			if (this.fDstAnsi == null)
			    this.fDstAnsi = new TPlAnsiStringStream();
			(this.fDstAnsi as TPlAnsiStringStream).Clear();
			self.Convert(this.fSrcWide, this.fDstAnsi, Options, 0);
			Dest = (this.fDstAnsi as TPlAnsiStringStream).fData;
			(this.fDstAnsi as TPlAnsiStringStream).Clear();
	    }
	    
	    /// <summary>
	    /// The result is built from the wide stream's bytes through WideStringOf, so fDst must
	    /// produce what that routine expects.
	    /// </summary>
	    public void ConvertToUnicode( byte[] Source, out string Dest, short Options )
	    {
			TPlConverter self = this;
	        if (this.fSrcAnsi == null)
			    this.fSrcAnsi = new TPlAnsiStringStream();
			(this.fSrcAnsi as TPlAnsiStringStream).Data = Source;
	        if (this.fDstWide == null)
			    this.fDstWide = new TPlWideStringStream();
			(this.fDstWide as TPlWideStringStream).Clear();
			self.Convert(this.fSrcAnsi, this.fDstWide, Options, 0);
			Dest = SBUtils.__Global.WideStringOf((this.fDstWide as TPlWideStringStream).fData);
			(this.fDstWide as TPlWideStringStream).Clear();
	    }
	    
	    /// <summary>
	    /// Catches every exception, not only EPlConvError, and reports it as false.
	    /// </summary>
	    public bool IsConvertFromUnicode( string Source, out byte[] Dest, short Options )
	    {
			bool result = default(bool);
			TPlConverter self = this;
			try
			{
			    self.ConvertFromUnicode(Source, out Dest, (short)(Options | 4));
			    result = true;
			}
			catch (System.Exception)
			{
			    Dest = null;
			    result = false;
			}
			return result;
	    }
	    
	    public bool IsConvertToUnicode( byte[] Source, out string Dest, short Options )
	    {
			bool result = default(bool);
			TPlConverter self = this;
			try
			{
			    self.ConvertToUnicode(Source, out Dest, (short)(Options | 4));
			    result = true;
			}
			catch (System.Exception)
			{
			    Dest = null;
			    result = false;
			}
			return result;
	    }
	    
	    public SBChSConvBase.IPlCharset DstCharset
	    {
	        get
	        {
				return this.fDst;
	        }
	    }
	    
	    public string DstCharsetName
	    {
	        get
	        {
				TPlConverter self = this;
				return self.GetDstName();
	        }
	        set
	        {
				TPlConverter self = this;
	            self.SetDstName(value);
	        }
	    }
	    
	    public SBChSConvBase.IPlCharset SrcCharset
	    {
	        get
	        {
				return this.fSrc;
	        }
	    }
	    
	    /// <summary>
	    /// Setting a name replaces fSrc with a new charset from the registry, bound to fInBuffer.
	    /// </summary>
	    public string SrcCharsetName
	    {
	        get
	        {
				TPlConverter self = this;
				return self.GetSrcName();
	        }
	        set
	        {
				TPlConverter self = this;
	            self.SetSrcName(value);
	        }
	    }

	}

}
