/*
 * Encodes and decodes UTF-8 with lead-byte sequences of up to six bytes. Lengths, lead markers and
 * masks come from the lookup tables in __Global. The encoder builds each sequence back to front in
 * a scratch array and writes it to the Buffer. The decoder reads the lead byte, picks the sequence
 * length and appends 6 bits per following byte. WriteFileHeader writes the three-byte UTF-8 byte
 * order mark, and the decoder reports a decoded BOM as 0xFFFF so the converter skips it.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace SBChSConv
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlUTF8 : SBChSConvBase.TPlCharset
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : SBChSConvBase.TPlCharset.MetaClass
		{
			protected internal MetaClass() 
			{
			}
			
			public static TPlUTF8.MetaClass Instance
			{
				get { return TPlUTF8.MetaClass.instance; }
			}
			internal static readonly TPlUTF8.MetaClass instance = new TPlUTF8.MetaClass();
			public override System.Type ActualType
			{
				get
				{
					return (typeof (TPlUTF8));
				}
			}
			
			public override object @new( bool NoInit )
			{
				return new TPlUTF8(NoInit);
			}
			
			public override object @new( int Shift )
			{
				return new TPlUTF8(Shift);
			}
			
			public override object @new()
			{
				return new TPlUTF8();
			}
		}


	    /// <summary>
	    /// The UTF-8 byte order mark EF BB BF, set up once in the static constructor.
	    /// </summary>
	    private static readonly byte[] kw;
	    static TPlUTF8() 	
	    {
			byte[] tmp = new byte[3];
			tmp[0] = 0xEF;
			tmp[1] = 0xBB;
			tmp[2] = 0xBF;
			TPlUTF8.kw = tmp;
	        SBChSConvBase.__Global.RegisterCharset(TPlUTF8.MetaClass.Instance);
	    }
	
	    protected internal override uint WriteFileHeader()
	    {
			uint result = default(uint);
	        this.Buffer.Put(TPlUTF8.kw, 0, 3);
	        result = 3;
			return result;
	    }
	    
	    protected internal override string GetAliases(  )
	    {
			string result = default(string);
			result = "utf-8,iso-10646-utf-8,utf8,unicode-1-1-utf-8,unicode-2-0-utf-8,x-unicode-2-0-utf-8,65001";
			return result;
	    }
	    
	    /// <summary>
	    /// Returns the sequence length, or -1 above 0x7FFFFFFF. The length Cnt is the highest table
	    /// index whose UTF8Ranges entry is at or below Char.
	    /// </summary>
	    public override int ConvertFromUCS( uint Char )
	    {
			TPlUTF8 self = this;
			byte Res;
			uint I;
			byte[] Buf = new byte[7];
			int Cnt;
			if (Char > 2147483647U)
			    Cnt = -1;
			else
			{
			    Cnt = 6;
			    while (true)
			    {
			        if (Char >= __Global.UTF8Ranges[Cnt])
			            break;
			        Cnt--;
			    };
			    I = (uint)(Cnt - 1);
			    // Fills Buf from index Cnt-1 down to 0, taking 6 bits per byte. For 0xE9 in a
			    // two-byte sequence, Buf[1] is 0x29|0x80 = 0xA9, and Buf[0] is the remaining 0x03
			    // ORed with UT8LeadBytes[2].
			    while (true)
			    {
			        Res = (byte)(Char);
			        Char >>= 6;
			        if (I == 0)
			            Res |= __Global.UT8LeadBytes[Cnt];
			        else
			            Res = (byte)((Res & 0x3F) | 0x80);
			        Buf[(int)(I)] = Res;
			        if (I == 0)
			            break;
			        I--;
			    };
			    self.Buffer.Put(Buf, 0, Cnt);
			};
			return Cnt;
	    }
	    
	    /// <summary>
	    /// Returns the sequence length or, when input ends mid-sequence, 0 with 65533 after putting
	    /// the bytes read back in the buffer.
	    /// </summary>
	    public override int ConvertToUCS( System.IO.Stream Stream, out uint Char )
	    {
			TPlUTF8 self = this;
		    byte Ch;
		    int BytesRead;
		    SBUtils.TSBBoolean OK = (SBUtils.TSBBoolean)false;
		    Char = 0;
		    BytesRead = 0;
		    int Res = 0;
		    Ch = self.Buffer.GetByte(Stream, ref OK);
		    if ((bool)(OK))
		    {
		        Res = 6;
		        // The sequence length is the highest index whose UT8LeadBytes entry is at or below
		        // the lead byte.
		        while (true)
		        {
		            if (Ch >= __Global.UT8LeadBytes[Res])
		                break;
		            Res--;
		        };
		        BytesRead = 1;
		        Char = (uint)(Ch & __Global.UT8LeadMasks[Res]);
		        while (true)
		        {
		            if (BytesRead >= Res)
		                break;
		            Ch = self.Buffer.GetByte(Stream, ref OK);
		            if (!(bool)(OK))
		                break;
		            // Each following byte supplies its low 6 bits; the 10xxxxxx marker itself is
		            // not checked.
		            Char = (uint)((Char << 6) | (uint)(Ch & 0x3F));
		            BytesRead++;
		        }
		    }
		    if (!(bool)(OK))
		    {
		        if (BytesRead > 0)
		            self.Buffer.ReturnBytes(BytesRead);
		        Char = 65533;
		        Res = 0;
		    }
		    else
		        if (Char == 65534 || Char == 65279)
		            Char = 65535;
			return Res;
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
			result = "Unicode (UTF-8)";
			return result;
	    }
	    
	    public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
	    {
			SBChSConv.TPlUTF8.MetaClass result = default(SBChSConv.TPlUTF8.MetaClass);
			result = SBChSConv.TPlUTF8.MetaClass.instance;
			return result;
	    }
	    
	    public TPlUTF8() 
	    {
	    }
	    
	    public TPlUTF8( int Shift ) : base(Shift)
	    {
	    }
	    
	    public TPlUTF8( bool NoInit ) : base(NoInit)
	    {
	    }

	}

}
