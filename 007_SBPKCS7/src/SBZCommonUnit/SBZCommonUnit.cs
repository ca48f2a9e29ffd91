using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBZCommonUnit
{
	public class Unit : __Global
	{
	}

	public class __Global
	{
	
		/// <summary>
		/// Doubles as the shift width that splits the adler32 value into its two 16-bit sums.
		/// </summary>
		public const int MAX_WBITS = 16;
		
		public const int Z_RLE = 3;
		public const int Z_FIXED = 4;
		public const int Z_DEFLATED = 8;
		
		public const int PRESET_DICT = 0x20; /* preset dictionary flag in zlib header */
		
		/// <summary>
		/// Both running sums are reduced modulo this prime.
		/// </summary>
		internal const int BASE = 65521; /* largest prime smaller than 65536 */
		/// <summary>
		/// Largest block length whose byte sums cannot overflow a 32-bit accumulator before the
		/// next modulo, so each block needs only one reduction.
		/// </summary>
		internal const int NMAX = 5552;
		public const int MAX_PTR = 10;
		/// <summary>
		/// Sized MAX_PTR + 1, so indices 0..MAX_PTR are valid.
		/// </summary>
		public static ptr_table_s[] table = new ptr_table_s[ 10 + 1 ];
		public const int ENOUGH = 2048;
		public const int MAXD = 592;
		/* number of length codes, not counting the special END_BLOCK code */
		
		public const int LENGTH_CODES = 29;
		/* number of literal bytes 0..255 */
		
		public const int LITERALS = 256;
		/* number of Literal or Length codes, including the END_BLOCK code */
		
		public const int L_CODES = LITERALS + 1 + LENGTH_CODES;
		
		/* maximum heap size */
		public const int HEAP_SIZE = ( 2 * L_CODES + 1 );
		
		public const int D_CODES = 30;
		public const int BL_CODES = 19;
		
		public const int MAX_BITS = 15;

		public const int ZLIB_VERNUM = 0x1220;
		public static readonly byte[] ZLIB_VERSION = { (byte)'1', (byte)'.', (byte)'2', (byte)'.', (byte)'3' };
		public static readonly byte[] Z_NULL = new byte[ 0 ];
		
		public const int Z_NO_FLUSH = 0;
		public const int Z_PARTIAL_FLUSH = 1;
		public const int Z_SYNC_FLUSH = 2;
		public const int Z_FULL_FLUSH = 3;
		public const int Z_FINISH = 4;
		public const int Z_BLOCK = 5;
		
		public const int Z_OK = 0;
		public const int Z_STREAM_END = 1;
		public const int Z_NEED_DICT = 2;
		public const int Z_STREAM_ERROR = ( -2 );
		public const int Z_DATA_ERROR = ( -3 );
		public const int Z_MEM_ERROR = ( -4 );
		public const int Z_BUF_ERROR = ( -5 );
		public const int Z_VERSION_ERROR = ( -6 );
		/// <summary>
		/// Continues a checksum from a previous value: the low 16 bits hold s1 and the high 16 bits
		/// hold s2. For example, a starting value of 1 and the single byte 0x61 give s1 = 0x62 and
		/// s2 = 0x62, returning 0x00620062. Reads len bytes starting at index.
		/// </summary>
		public static uint adler32( uint adler, byte[] buf, uint index, uint len )
		{   
		    uint s1 = adler & 0xFFFF;
			uint s2 = ( adler >> MAX_WBITS ) & 0xFFFF;
			int len1;

		    // A null or empty buffer returns 1, the initial checksum value, and discards the
		    // incoming adler.
		    if ( ( buf == null ) || ( buf.Length == 0 ) )
				 return 1;

		    /* in case user likes doing a byte at a time, keep it fast */
		    if ( len == 1 )
			{
				s1 += buf[ (int)index ];
				s2 += s1;
				s1 %= BASE;
				s2 %= BASE;
				return ( s2 << MAX_WBITS ) | s1;
			}

		    /* do length NMAX blocks -- requires just one modulo operation */
		    int bufIndex = (int)index;
		    // Each pass takes at most NMAX bytes and reduces both sums once at the end of the
		    // pass.
		    while ( len > 0 )
			{
				if ( len < NMAX )
					len1 = (int)len;
				else
					len1 = (int)NMAX;

		        len -= (uint)len1;
				// Unrolled step that adds 16 consecutive bytes per call.
				while ( len1 >= 16 )
				{
					s2_win32_sse2_MACRO( ref s1, buf, bufIndex, ref s2 );
					bufIndex += 16;
					len1 -= 16;
				}

		        // Handles the 0..15 bytes that remain after the 16-byte steps.
		        if ( len1 != 0 )
					do
					{
						s1 += buf[ bufIndex ];
						bufIndex ++;
						s2 += s1;
						len1 --;
					} while ( len1 != 0 );

				s1 %= BASE;
				s2 %= BASE;
			}

		    /* return recombined sums */
			return ( s2 << MAX_WBITS ) | s1;
		}

		public static uint adler32( uint adler, byte[] buf, uint len )
		{
			return __Global.adler32( adler, buf, 0, len );
		}

		/// <summary>
		/// AppData is ignored. The size is Items * Size bytes and is not checked for overflow.
		/// </summary>
		public static byte[] zlibAllocMem( byte[] AppData, int Items, int Size )
		{
			return new byte[ Items * Size ];
		}

		public static void zlibFreeMem( byte[] AppData, byte[] Block )
		{
			SBUtils.__Global.SetLength( ref Block, 0 );
		}

		/// <summary>
		/// Passes non-negative zlib codes through unchanged and turns any negative code into an
		/// exception carrying that code.
		/// </summary>
		public static int CCheck( int code )
		{
			int Result = code;
			if ( code < 0 )
				throw new Exception( "Compression error " + code.ToString() );
			return Result;
		}

		/// <summary>
		/// Copies count bytes from the start of source to the start of dest.
		/// </summary>
		public static void ZlibMemCpy( byte[] dest, byte[] source, int count )
		{
			SBUtils.__Global.Move( source, 0, dest, 0, count );
		}

		/* s1+=b[i] */
		/* s2+=s1 */
		private static void s2_win32_sse2_MACRO( ref uint s1, byte[] buf, int bufIndex, ref uint s2 )
		{
			s2_win32_sse2_MACRO_LEVEL1( 0, ref s1, buf, bufIndex, ref s2 );
			s2_win32_sse2_MACRO_LEVEL1( 8, ref s1, buf, bufIndex, ref s2 );
		}

		private static void s2_win32_sse2_MACRO_LEVEL1( byte i, ref uint s1, byte[] buf, int bufIndex, ref uint s2 )
		{
			s2_win32_sse2_MACRO_LEVEL2( i, ref s1, buf, bufIndex, ref s2 );
			s2_win32_sse2_MACRO_LEVEL2( (byte)( i + 4 ), ref s1, buf, bufIndex, ref s2 );
		}

		private static void s2_win32_sse2_MACRO_LEVEL2( byte i, ref uint s1, byte[] buf, int bufIndex, ref uint s2 )
		{
			s2_win32_sse2_MACRO_LEVEL3( i, ref s1, buf, bufIndex, ref s2 );
			s2_win32_sse2_MACRO_LEVEL3( (byte)( i + 2 ), ref s1, buf, bufIndex, ref s2 );
		}

		private static void s2_win32_sse2_MACRO_LEVEL3( byte i, ref uint s1, byte[] buf, int bufIndex, ref uint s2 )
		{
			s2_win32_sse2_MACRO_LEVEL4( i, ref s1, buf, bufIndex, ref s2 );
			s2_win32_sse2_MACRO_LEVEL4( (byte)( i + 1 ), ref s1, buf, bufIndex, ref s2 );
		}

		private static void s2_win32_sse2_MACRO_LEVEL4( byte i, ref uint s1, byte[] buf, int bufIndex, ref uint s2 )
		{
			s1 = s1 + buf[ bufIndex + i ];
			s2 = s2 + s1;
		}
	}

	/// <summary>
	/// Freq overlaps Code and Dad overlaps Len, so a node holds frequency data while a tree is
	/// built and code/length data once codes are assigned. Writing one field of a pair overwrites
	/// the other.
	/// </summary>
	[StructLayout( LayoutKind.Explicit )]
	public struct ct_data_s
	{
		[FieldOffset( 0 )]
		public int Freq;
		[FieldOffset( 4 )]
		public int Dad;
		[FieldOffset( 0 )]
		public int Code;
		[FieldOffset( 4 )]
		public int Len;
		/// <summary>
		/// Sets Code and Len, which are the same storage as Freq and Dad.
		/// </summary>
		public ct_data_s( int Value1, int Value2 ) : this()
		{
			Code = Value1;
			Len = Value2;
		}
	}
	public struct static_tree_desc_s
	{
		public ct_data_s[] static_tree; /* static tree or NULL */
		public int[] extra_bits; /* extra bits for each code or NULL */
		public int extra_base; /* base index for extra_bits */
		public int elems; /* max number of elements in the tree */
		public int max_length; /* max bit length for the codes */
	}
	public struct tree_desc_s
	{
		public ct_data_s[] dyn_tree; /* the dynamic tree */
		public int max_code; /* largest code with non zero frequency */
		public static_tree_desc_s stat_desc; /* the corresponding static tree */
	}
	public class TZStreamRec
	{
		public byte[] next_in; /* next input byte */
		public uint next_in_index;
		public int avail_in; /* number of bytes available at next_in */
		public int total_in; /* total nb of input bytes read so far */
		public byte[] next_out; /* next output byte should be put there */
		public uint next_out_index; /* next output byte should be put there */
		public int avail_out; /* remaining free space at next_out */
		public int total_out; /* total nb of bytes output so far */
		public string msg; /* last error message, NULL if no error */
		public object @internal; /* not visible by applications */
		public TAlloc zalloc; /* used to allocate the internal state */
		public TFree zfree; /* used to free the internal state */
		public byte[] AppData; /* private data object passed to zalloc and zfree */
		public int data_type; /* best guess about the data type: ascii or binary */
		public uint adler; /* adler32 value of the uncompressed data */
		public int reserved; /* reserved for future use */
		public bool deflate64; /* for special use in Zip */
	}
	public struct ptr_table_s
	{
		public int org_ptr;
		public int new_ptr;
	}
}
