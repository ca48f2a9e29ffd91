/*
 * Encodes and decodes UTF-7. ASCII characters in the direct set are written as they are, and other
 * BMP characters go inside '+' ... '-' runs of base64 digits carrying 16 bits each. fState, fTail
 * and fTailBits keep the open run and any leftover bits across calls, so characters must be
 * converted in order. WriteLineEnd closes a run, and the converter also calls it at line ends. The
 * decoder works on local copies of this state and restores it if the input ends mid-character.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace SBChSConv
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlUTF7 : SBChSConvBase.TPlCharset
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : SBChSConvBase.TPlCharset.MetaClass
		{
			protected internal MetaClass() 
			{
			}
			
			public static TPlUTF7.MetaClass Instance
			{
				get { return TPlUTF7.MetaClass.instance; }
			}
			internal static readonly TPlUTF7.MetaClass instance = new TPlUTF7.MetaClass();
			public override System.Type ActualType
			{
				get
				{
					return (typeof (TPlUTF7));
				}
			}
			
			/// <summary>
			/// Maps a base64 digit to its 6-bit value: 'A'-'Z' to 0-25, 'a'-'z' to 26-51, '0'-'9'
			/// to 52-61, '+' to 62 and '/' to 63. Any other byte gives -1, for example 'c' (99)
			/// gives 99-97+26 = 28.
			/// </summary>
			protected internal int GetBase64( byte Char )
			{
				int result = default(int);
			    switch (Char)
			    {
			        case 43:
			            result = 62;
			            return result;
			        case 47:
			            result = 63;
			            return result;
			        default:
			            if (Char >= 48 & Char <= 57)
			            {
			                result = Char - 48 + 52;
			                return result;
			            }
			            if (Char >= 65 & Char <= 90)
			            {
			                result = Char - 65;
			                return result;
			            }
			            if (Char >= 97 & Char <= 122)
			            {
			                result = Char - 97 + 26;
			                return result;
			            }
			            result = -1;
			            return result;
			    };
			}
			
			public override object @new( bool NoInit )
			{
				return new TPlUTF7(NoInit);
			}
			
			public override object @new( int Shift )
			{
				return new TPlUTF7(Shift);
			}
			
			public override object @new()
			{
				return new TPlUTF7();
			}
		}


	    /// <summary>
	    /// usDirect outside a run, usShift just after a '+' while decoding, and usBase64 inside a
	    /// run.
	    /// </summary>
	    private TPlUTF7State fState;
	    /// <summary>
	    /// Holds the last encoded or decoded bits. Only the low fTailBits of it are still pending.
	    /// </summary>
	    private int fTail;
	    private int fTailBits;
	    static TPlUTF7() 	
	    {
	        SBChSConvBase.__Global.RegisterCharset(TPlUTF7.MetaClass.Instance);
	    }
	    
	    /// <summary>
	    /// Returns the bytes written. When fTailBits is 4, the pending bits are shifted left by 2
	    /// to pad one last digit with zeros, and then '-' ends the run.
	    /// </summary>
	    protected internal override uint WriteLineEnd(  )
	    {
			uint result = default(uint);
			TPlUTF7 self = this;
	        result = 0;
	        if (this.fState == TPlUTF7State.usBase64)
	        {
	            if (this.fTailBits > 0)
	            {
	                result = 1;
	                self.Buffer.PutByte((byte)(__Global.Base64Chars[((this.fTail << (6 - this.fTailBits)) & 63)]));
	                this.fTailBits = 0;
	            };
	            self.Buffer.PutByte(45);
	            result++;
	        };
	        this.fState = TPlUTF7State.usDirect;
			return result;
	    }
	    
	    protected internal override string GetAliases(  )
	    {
			string result = default(string);
			result = "unicode-1-1-utf-7,utf-7,csUnicode11,UTF7,x-unicode-2-0-utf-7,65000";
			return result;
	    }
	    
	    /// <summary>
	    /// Returns the bytes written, or -1 for values above 0xFFFF, since no surrogate pairs are
	    /// produced.
	    /// </summary>
	    public override int ConvertFromUCS( uint Char )
	    {
			TPlUTF7 self = this;
			int shift;
			bool isDirect;
			int Res;
			if (Char > 0xFFFF)
			    Res = -1;
			else
			{
			    Res = 0;
			    // Only values up to 122 are tested against DirectSet. Anything higher always goes
			    // into base64.
			    if (Char <= 122)
			        isDirect = g.Set<byte>.op_In((byte)(Char), __Global.DirectSet);
			    else
			        isDirect = false;
			    if (this.fState == TPlUTF7State.usDirect && !isDirect)
			    {
			        self.Buffer.PutByte(43);
			        Res++;
			        // A literal '+' is written as "+-": Char becomes '-' and the state stays
			        // direct.
			        if (Char == 43)
			            Char = 45;
			        else
			            this.fState = TPlUTF7State.usBase64;
			    }
			    else
			        if (this.fState == TPlUTF7State.usBase64 && isDirect)
			        {
			            Res += (int)(this.WriteLineEnd());
			            this.fState = TPlUTF7State.usDirect;
			        };
			    if (this.fState == TPlUTF7State.usBase64)
			    {
			        // Prepends the pending tail bits above the new 16 bits. Digits are then taken
			        // from bit shift down in steps of 6. With no tail, shift starts at 10, so bits
			        // 15-10 and 9-4 are emitted and 4 bits stay pending. The next character then
			        // starts at shift 14, and a third at 12, which flushes exactly.
			        Char = (uint)(Char | (this.fTail << 16));
			        shift = 10 + this.fTailBits;
			        while (true)
			        {
			            if (shift < 0)
			                break;
			            {
			                self.Buffer.PutByte((byte)(__Global.Base64Chars[(int)((Char >> shift) & 63)]));
			                Res++;
			            };
			            shift -= 6;
			        };
			        shift += 6;
			        // Stores the whole combined value, because only its low fTailBits bits are
			        // used on the next call.
			        this.fTail = (int)(Char);
			        this.fTailBits = shift;
			    }
			    else
			    {
			        self.Buffer.PutByte((byte)(Char));
			        Res++;
			    }
			};
			return Res;
	    }
	    
	    /// <summary>
	    /// Returns the bytes consumed and the decoded character. At end of input it returns 0 with
	    /// 65533, puts every byte read back in the buffer and restores the starting state.
	    /// </summary>
	    public override int ConvertToUCS( System.IO.Stream Stream, out uint Char )
	    {
			TPlUTF7 self = this;
		    byte Ch;
		    int I;
		    int Tail;
		    int TailBits;
		    SBUtils.TSBBoolean OK = (SBUtils.TSBBoolean)false;
		    int BytesRead = 0;
		    Char = 65533;
		    Tail = this.fTail;
		    TailBits = this.fTailBits;
		    TPlUTF7State StartState = this.fState;
		    while (true)
		    {
		        Ch = self.Buffer.GetByte(Stream, ref OK);
		        if (!(bool)(OK))
		            break;
		        BytesRead++;
		        if (this.fState == TPlUTF7State.usDirect)
		            if (Ch == 43)
		                this.fState = TPlUTF7State.usShift;
		            else
		            {
		                Char = Ch;
		                break;
		            }
		        else
		        {
		            if (this.fState == TPlUTF7State.usShift)
		            {
		                // '-' right after '+' decodes to a literal '+'.
		                if (Ch == 45)
		                {
		                    Char = 43;
		                    this.fState = TPlUTF7State.usDirect;
		                    break;
		                }
		                this.fState = TPlUTF7State.usBase64;
		            };
		            I = ((object)this.GetMetaClass() as TPlUTF7.MetaClass).GetBase64(Ch);
		            if (I >= 0)
		            {
		                Tail = (Tail << 6) | I;
		                TailBits += 6;
		                // A character is complete once 16 bits are collected. With TailBits 18
		                // after three digits, bits 17-2 are emitted and 2 bits are kept.
		                if (TailBits >= 16)
		                {
		                    TailBits -= 16;
		                    Char = (uint)((Tail >> TailBits) & 0xFFFF);
		                    break;
		                }
		            }
		            else
		            {
		                // Any non-base64 byte ends the run and drops leftover bits. A '-' is
		                // consumed, while any other byte goes back so the loop reads it as a
		                // direct character.
		                if (Ch != 45)
		                {
		                    self.Buffer.ReturnByte();
		                    BytesRead--;
		                }
		                this.fState = TPlUTF7State.usDirect;
		                Tail = 0;
		                TailBits = 0;
		            }
		        }
		    };
		    if (!(bool)(OK))
		    {
		        if (BytesRead > 0)
		            self.Buffer.ReturnBytes(BytesRead);
		        BytesRead = 0;
		        this.fState = StartState;
		    }
		    else
		    {
		        this.fTail = Tail;
		        this.fTailBits = TailBits;
		    }
			return BytesRead;
	    }
	    
	    public override string GetCategory()
	    {
			string result = default(string);
			result = "Unicode";
			return result;
	    }
	    
	    public override string GetDescription()
	    {
			string result = default(string);
			result = "Unicode (UTF-7)";
			return result;
	    }
	    
	    public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
	    {
			SBChSConv.TPlUTF7.MetaClass result = default(SBChSConv.TPlUTF7.MetaClass);
			result = SBChSConv.TPlUTF7.MetaClass.instance;
			return result;
	    }
	    
	    protected internal static int GetBase64( byte Char )
	    {
			int result = default(int);
			result = SBChSConv.TPlUTF7.MetaClass.instance.GetBase64(Char);
			return result;
	    }
	    
	    public TPlUTF7() 
	    {
	    }
	    
	    public TPlUTF7( int Shift ) : base(Shift)
	    {
	    }
	    
	    public TPlUTF7( bool NoInit ) : base(NoInit)
	    {
	    }

	}
}
