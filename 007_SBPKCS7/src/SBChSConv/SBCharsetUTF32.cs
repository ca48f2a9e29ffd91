/*
 * Reads and writes UTF-32 for the converter, one 4-byte unit per code point with no surrogate
 * handling. TPlUTF32 writes low byte first, and TPlUTF32BE byte-swaps each value before the base
 * write. Both decoders detect the BOM in either byte order, set fByteOrderBE from it, and report
 * it as 0xFFFF so TPlConverter writes nothing for it. Static constructors register each variant
 * with the global charset registry.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace SBChSConv
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlUTF32 : TPlCustomUTF
	{
		/// <summary>
		/// Factory that the charset registry uses to create TPlUTF32 objects.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TPlCustomUTF.MetaClass
		{
			protected internal MetaClass() 
			{
			}
			
			public static new TPlUTF32.MetaClass Instance
			{
				get { return TPlUTF32.MetaClass.instance; }
			}
			internal static new readonly TPlUTF32.MetaClass instance = new TPlUTF32.MetaClass();
			public override System.Type ActualType
			{
				get
				{
					return (typeof (TPlUTF32));
				}
			}
			
			public override object @new( bool NoInit )
			{
				return new TPlUTF32(NoInit);
			}
			
			public override object @new( int Shift )
			{
				return new TPlUTF32(Shift);
			}
			
			public override object @new()
			{
				return new TPlUTF32();
			}
		}


		/// <summary>
		/// Adds UTF-32 to the global charset registry the first time the type is used.
		/// </summary>
		static TPlUTF32() 	
		{
			SBChSConvBase.__Global.RegisterCharset(TPlUTF32.MetaClass.Instance);
		}
		
	    /// <summary>
	    /// Writes 0xFEFF through the virtual WriteChar, giving FF FE 00 00 here and 00 00 FE FF in
	    /// the big-endian subclass. Returns the 4 bytes written.
	    /// </summary>
	    protected internal override uint WriteFileHeader()
	    {
			uint result = default(uint);
	        this.WriteChar(0xFEFF);
	        result = 4;
			return result;
	    }
	    
	    /// <summary>
	    /// Emits the four bytes least significant first.
	    /// </summary>
	    protected internal virtual void WriteChar( uint Char )
	    {
			TPlUTF32 self = this;
			self.Buffer.Put((System.Byte[])(System.Object)(new byte[] { (byte)(Char & 0xFF), (byte)((Char >> 8) & 0xFF), (byte)((Char >> 16) & 0xFF), (byte)((Char >> 24) & 0xFF) }), 0, 4);
	    }
	    
	    protected internal override string GetAliases(  )
	    {
			string result = default(string);
			result = "utf-32,utf-32LE,utf32";
			return result;
	    }
	    
	    /// <summary>
	    /// Rejects values above 0x10FFFF with -1. Every other value, including surrogate code
	    /// points, is written directly as 4 bytes.
	    /// </summary>
	    public override int ConvertFromUCS( uint Char )
	    {
			int result = default(int);
	        if (Char > 0x10FFFF)
	            result = -1;
	        else
	        {
	            this.WriteChar(Char);
	            result = 4;
	        }
			return result;
	    }
	    
	    /// <summary>
	    /// Returns 4 after a full unit was read, or 0 with 65533 when fewer than 4 bytes remain,
	    /// which stops TPlConverter.
	    /// </summary>
	    public override int ConvertToUCS( System.IO.Stream Stream, out uint Char )
	    {
			int result = default(int);
	        SBUtils.TSBBoolean OK = (SBUtils.TSBBoolean)false;
			TPlUTF32 self = this;
	        uint Ch = self.Buffer.GetLong(Stream, ref OK);
	        if ((bool)(OK))
	        {
	            result = 4;
	            if (Ch == 65279)
	            {
	                this.fByteOrderBE = false;
	                Ch = 0xFFFF;
	            }
	            else
	                if (Ch == 4294836224)
	                {
	                    this.fByteOrderBE = true;
	                    Ch = 0xFFFF;
	                }
	                else
	                    if (this.fByteOrderBE)
	                        Ch = __Global.SwapLong(Ch);
	            Char = Ch;
	        }
	        else
	        {
	            Char = 65533;
	            result = 0;
	        };
			return result;
	    }
	    
	    public override string GetDescription()
	    {
			string result = default(string);
			result = "Unicode (UTF-32)";
			return result;
	    }
	    
	    public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
	    {
			SBChSConv.TPlUTF32.MetaClass result = default(SBChSConv.TPlUTF32.MetaClass);
			result = SBChSConv.TPlUTF32.MetaClass.instance;
			return result;
	    }
	    
	    public TPlUTF32() 
	    {
	    }
	    
	    public TPlUTF32( int Shift ) : base(Shift)
	    {
	    }
	    
	    public TPlUTF32( bool NoInit ) : base(NoInit)
	    {
	    }

	}
	
	/// <summary>
	/// Big-endian UTF-32, differing from TPlUTF32 only in output byte order and initial decode
	/// order.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlUTF32BE : TPlUTF32
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TPlUTF32.MetaClass
		{
			protected internal MetaClass() 
			{
			}
			
			public static new TPlUTF32BE.MetaClass Instance
			{
				get { return TPlUTF32BE.MetaClass.instance; }
			}
			internal static new readonly TPlUTF32BE.MetaClass instance = new TPlUTF32BE.MetaClass();
			public override System.Type ActualType
			{
				get
				{
					return (typeof (TPlUTF32BE));
				}
			}
			
			public override object @new( int Shift )
			{
				return new TPlUTF32BE(Shift);
			}
			
			public override object @new( bool NoInit )
			{
				return new TPlUTF32BE(NoInit);
			}
			
			public override object @new()
			{
				return new TPlUTF32BE();
			}
		}


		/// <summary>
		/// Registers the big-endian variant with the charset registry.
		/// </summary>
		static TPlUTF32BE() 	
		{
			SBChSConvBase.__Global.RegisterCharset(TPlUTF32BE.MetaClass.Instance);
		}
		
	    /// <summary>
	    /// The base Reset clears fByteOrderBE, so setting it afterwards makes big-endian the
	    /// starting order.
	    /// </summary>
	    protected internal override void Reset(  )
	    {
	        base.Reset();
	        this.fByteOrderBE = true;
	    }
	    
	    /// <summary>
	    /// Swapping before the base write puts the most significant byte first.
	    /// </summary>
	    protected internal override void WriteChar( uint Char )
	    {
	        base.WriteChar(__Global.SwapLong(Char));
	    }
	    
	    protected internal override string GetAliases(  )
	    {
			string result = default(string);
			result = "utf-32BE,utf32BE";
			return result;
	    }
	    
	    /// <summary>
	    /// Big-endian mode at construction lets decoding work even before Reset is called.
	    /// </summary>
	    public TPlUTF32BE() 
	    {
	        this.fByteOrderBE = true;
	    }
	    
	    public TPlUTF32BE( bool NoInit ) : base(NoInit)
	    {
	    }
	    
	    public TPlUTF32BE( int Shift ) : base(Shift)
	    {
	    }
	    
	    public override string GetDescription()
	    {
			string result = default(string);
			result = "Unicode (UTF-32 Big Endian)";
			return result;
	    }
	    
	    public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
	    {
			SBChSConv.TPlUTF32BE.MetaClass result = default(SBChSConv.TPlUTF32BE.MetaClass);
			result = SBChSConv.TPlUTF32BE.MetaClass.instance;
			return result;
	    }

	}

}
