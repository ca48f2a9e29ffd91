/*
 * Base class for the UTF-16 and UTF-32 charsets. It adds the byte-order flag their decoders share
 * and reports the "Unicode" category. Reset returns the flag to little-endian before each new
 * conversion, and the big-endian subclasses override that default.
 */
using System;
using System.Runtime.InteropServices;

namespace SBChSConv
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPlCustomUTF : SBChSConvBase.TPlCharset
	{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : SBChSConvBase.TPlCharset.MetaClass
		{
			protected internal MetaClass() 
			{
			}
			
			public static TPlCustomUTF.MetaClass Instance
			{
				get { return TPlCustomUTF.MetaClass.instance; }
			}
			internal static readonly TPlCustomUTF.MetaClass instance = new TPlCustomUTF.MetaClass();
			public override System.Type ActualType
			{
				get
				{
					return (typeof (TPlCustomUTF));
				}
			}
			
			public override object @new( bool NoInit )
			{
				return new TPlCustomUTF(NoInit);
			}
			
			public override object @new( int Shift )
			{
				return new TPlCustomUTF(Shift);
			}
			
			public override object @new()
			{
				return new TPlCustomUTF();
			}
		}


	    /// <summary>
	    /// True when input units must be byte-swapped. A decoded BOM sets it, and subclasses and
	    /// Reset initialise it.
	    /// </summary>
	    internal bool fByteOrderBE;
	    /// <summary>
	    /// Calls the base reset first, then defaults to little-endian until a BOM or subclass says
	    /// otherwise.
	    /// </summary>
	    protected internal override void Reset()
	    {
	        base.Reset();
	        this.fByteOrderBE = false;
	    }
	    
	    /// <summary>
	    /// Groups all UTF charsets under "Unicode".
	    /// </summary>
	    public override string GetCategory()
	    {
			string result = default(string);
			result = "Unicode";
			return result;
	    }
	    
	    public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
	    {
			SBChSConv.TPlCustomUTF.MetaClass result = default(SBChSConv.TPlCustomUTF.MetaClass);
			result = SBChSConv.TPlCustomUTF.MetaClass.instance;
			return result;
	    }
	    
	    public TPlCustomUTF() 
	    {
	    }
	    
	    public TPlCustomUTF( int Shift ) : base(Shift)
	    {
	    }
	    
	    public TPlCustomUTF( bool NoInit ) : base(NoInit)
	    {
	    }

	}

}
