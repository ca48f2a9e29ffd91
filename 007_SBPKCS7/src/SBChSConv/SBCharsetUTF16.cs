/*
 * Reads and writes UTF-16 for the charset converter: each charset writes code units into its
 * shared Buffer and pulls them back out of a stream. TPlUTF16 writes low byte first. TPlUTF16BE
 * only byte-swaps each unit before the base write, and starts decoding in big-endian mode. Both
 * decoders switch byte order when they read a BOM, and report that BOM as 0xFFFF, which
 * TPlConverter treats as "write nothing". Each static constructor registers its metaclass
 * singleton, so the charset becomes available through the registry in SBChSConvBase.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace SBChSConv
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlUTF16 : TPlCustomUTF
	{
		/// <summary>
		/// Factory that the charset registry uses to create TPlUTF16 objects through any of the
		/// three constructors.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TPlCustomUTF.MetaClass
		{
			protected internal MetaClass() 
			{
			}
			
			public static new TPlUTF16.MetaClass Instance
			{
				get { return TPlUTF16.MetaClass.instance; }
			}
			/// <summary>
			/// Singleton passed to RegisterCharset and returned by GetMetaClass.
			/// </summary>
			internal static new readonly TPlUTF16.MetaClass instance = new TPlUTF16.MetaClass();
			public override System.Type ActualType
			{
				get
				{
					return (typeof (TPlUTF16));
				}
			}
			
			public override object @new( bool NoInit )
			{
				return new TPlUTF16(NoInit);
			}
			
			public override object @new( int Shift )
			{
				return new TPlUTF16(Shift);
			}
			
			public override object @new()
			{
				return new TPlUTF16();
			}
		}


		/// <summary>
		/// Runs once, before the type is first used, and adds UTF-16 to the global charset
		/// registry.
		/// </summary>
		static TPlUTF16() 	
		{
			SBChSConvBase.__Global.RegisterCharset(TPlUTF16.MetaClass.Instance);
		}
		
	    /// <summary>
	    /// Writes the BOM through WriteChar, so the subclass's byte order applies, and returns the
	    /// 2 bytes written.
	    /// </summary>
	    protected internal override uint WriteFileHeader()
	    {
			uint result = default(uint);
	        this.WriteChar(0xFEFF);
	        result = 2;
			return result;
	    }
	    
	    /// <summary>
	    /// Emits the low byte first, so 0xFEFF becomes FF FE; TPlUTF16BE swaps the value beforehand
	    /// to get FE FF.
	    /// </summary>
	    protected internal virtual void WriteChar( ushort Char )
	    {
			TPlUTF16 self = this;
			self.Buffer.Put((System.Byte[])(System.Object)(new byte[] { (byte)(Char & 0xFF), (byte)((Char >> 8) & 0xFF) }), 0, 2);
	    }
	    
	    protected internal override string GetAliases(  )
	    {
			string result = default(string);
			result = "utf-16,,utf-16LE,unicode,iso-10646-utf-16,utf16,1200";
			return result;
	    }
	    
	    /// <summary>
	    /// Returns the number of bytes written, or -1 when the value is above 0x10FFFF. Values
	    /// above 0xFFFF become a surrogate pair; for example, 0x1F600 minus 0x10000 is 0xF600,
	    /// which gives high unit 0x3D|0xD800 = 0xD83D and low unit 0x200|0xDC00 = 0xDE00.
	    /// </summary>
	    public override int ConvertFromUCS( uint Char )
	    {
			int result = default(int);
	        if (Char > 0x10FFFF)
	            result = -1;
	        else
	        {
	            if (Char > 0xFFFF)
	            {
	                Char -= 0x10000;
	                this.WriteChar((ushort)((Char >> 10) & 0x3FF | 0xD800));
	                this.WriteChar((ushort)(Char & 0x3FF | 0xDC00));
	                result = 4;
	            }
	            else
	            {
	                this.WriteChar((ushort)(Char));
	                result = 2;
	            }
	        };
			return result;
	    }
	    
	    /// <summary>
	    /// Returns the bytes consumed (2 or 4), or 0 with 65533 at the end of input, which ends
	    /// TPlConverter's loop.
	    /// </summary>
	    public override int ConvertToUCS( System.IO.Stream Stream, out uint Char )
	    {
			int result = default(int);
	        SBUtils.TSBBoolean OK = (SBUtils.TSBBoolean)false;
	        uint Ch;
			uint Ch2;
			TPlUTF16 self = this;
	        Ch = self.Buffer.GetWide(Stream, ref OK);
	        if ((bool)(OK))
	        {
	            result = 2;
	            // A 0xFEFF unit means little-endian and a 0xFFFE unit means big-endian. Either one
	            // is reported as 0xFFFF, so the BOM is consumed without producing output.
	            if (Ch == 65279)
	            {
	                this.fByteOrderBE = false;
	                Ch = 0xFFFF;
	            }
	            else
	                if (Ch == 65534)
	                {
	                    this.fByteOrderBE = true;
	                    Ch = 0xFFFF;
	                }
	                else
	                {
	                    if (this.fByteOrderBE)
	                        Ch = __Global.SwapWord((ushort)Ch);
	                    // A high surrogate needs a second unit. A lone low surrogate is not
	                    // checked and passes through as is.
	                    if ((Ch & 0xFC00) == 0xD800)
	                    {
	                        Ch2 = self.Buffer.GetWide(Stream, ref OK);
	                        if ((bool)(OK))
	                        {
	                            if (this.fByteOrderBE)
	                                Ch2 = __Global.SwapWord((ushort)Ch2);
	                            // When the next unit is not a low surrogate, 2 bytes go back to
	                            // the buffer so that unit is decoded on the next call. The high
	                            // surrogate yields 0xFFFF and nothing is written.
	                            if ((Ch2 & 0xFC00) != 0xDC00)
	                            {
	                                Ch = 0xFFFF;
	                                self.Buffer.ReturnBytes(2);
	                            }
	                            else
	                            {
	                                result += 2;
	                                // Addition binds tighter than |. This is still correct because
	                                // the 10-bit shift leaves the low 10 bits zero: 0xD83D, 0xDE00
	                                // gives (0x10000+0xF400)|0x200 = 0x1F600.
	                                Ch = 0x10000 + ((Ch & 0x3FF) << 10) | (Ch2 & 0x3FF);
	                            }
	                        }
	                        else
	                        {
	                            // Input ended after a high surrogate. The buffer gets 2 bytes back
	                            // and the call reports end of input.
	                            self.Buffer.ReturnBytes(2);
	                            Ch = 65533;
	                            result = 0;
	                        }
	                    }
	                }
	        }
	        else
	        {
	            Ch = 65533;
	            result = 0;
	        };
			Char = Ch;
			return result;
	    }
	    
	    public override string GetDescription()
	    {
			string result = default(string);
			result = "Unicode (UTF-16)";
			return result;
	    }
	    
	    public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
	    {
			SBChSConv.TPlUTF16.MetaClass result = default(SBChSConv.TPlUTF16.MetaClass);
			result = SBChSConv.TPlUTF16.MetaClass.instance;
			return result;
	    }
	    
	    public TPlUTF16() 
	    {
	    }
	    
	    public TPlUTF16( int Shift ) : base(Shift)
	    {
	    }
	    
	    public TPlUTF16( bool NoInit ) : base(NoInit)
	    {
	    }

	}
	
	/// <summary>
	/// Big-endian UTF-16. It reuses all of TPlUTF16's logic and only swaps unit order on output and
	/// the initial decode order.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlUTF16BE : TPlUTF16
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TPlUTF16.MetaClass
		{
			protected internal MetaClass() 
			{
			}
			
			public static new TPlUTF16BE.MetaClass Instance
			{
				get { return TPlUTF16BE.MetaClass.instance; }
			}
			internal static new readonly TPlUTF16BE.MetaClass instance = new TPlUTF16BE.MetaClass();
			public override System.Type ActualType
			{
				get
				{
					return (typeof (TPlUTF16BE));
				}
			}
			
			public override object @new( int Shift )
			{
				return new TPlUTF16BE(Shift);
			}
			
			public override object @new( bool NoInit )
			{
				return new TPlUTF16BE(NoInit);
			}
			
			public override object @new()
			{
				return new TPlUTF16BE();
			}
		}


		/// <summary>
		/// Registers the big-endian variant under its own aliases.
		/// </summary>
		static TPlUTF16BE() 	
		{
			SBChSConvBase.__Global.RegisterCharset(TPlUTF16BE.MetaClass.Instance);
		}
		
	    /// <summary>
	    /// Starts each conversion assuming big-endian input. A leading 0xFEFF can still switch
	    /// decoding to little-endian.
	    /// </summary>
	    protected internal override void Reset(  )
	    {
	        this.fByteOrderBE = true;
	    }
	    
	    /// <summary>
	    /// Swapping before the base write, which emits the low byte first, puts the high byte on
	    /// the wire first.
	    /// </summary>
	    protected internal override void WriteChar( ushort Char )
	    {
	        base.WriteChar(__Global.SwapWord(Char));
	    }
	    
	    protected internal override string GetAliases(  )
	    {
			string result = default(string);
			result = "utf-16BE,unicodeFFFE,1201";
			return result;
	    }
	    
	    /// <summary>
	    /// Sets big-endian mode at construction too, so decoding works before any Reset.
	    /// </summary>
	    public TPlUTF16BE() 
	    {
	        this.fByteOrderBE = true;
	    }
	    
	    public TPlUTF16BE( bool NoInit ) : base(NoInit)
	    {
	    }
	    
	    public TPlUTF16BE( int Shift ) : base(Shift)
	    {
	    }
	    
	    public override string GetDescription()
	    {
			string result = default(string);
			result = "Unicode (UTF-16 Big Endian)";
			return result;
	    }
	    
	    public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
	    {
			SBChSConv.TPlUTF16BE.MetaClass result = default(SBChSConv.TPlUTF16BE.MetaClass);
			result = SBChSConv.TPlUTF16BE.MetaClass.instance;
			return result;
	    }

	}

}
