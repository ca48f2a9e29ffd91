/*
 * Holds the parts of a compressed-data structure: a version, a content type and a list of content
 * parts, each an ASN.1 data source. Setting the content as one whole buffer replaces every part
 * with a single part. Reading it back joins all parts in list order. DataSource hands callers the
 * first part, creating an empty one first if the list is empty. FOwner and FFragmentSize are
 * stored but not read in this class.
 */
using SBUtils;
using System;
using System.Runtime.CompilerServices;


namespace SBPKCS7
{

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TElPKCS7CompressedData : IDisposable
	{
		internal int FVersion;
		
		internal byte[] FContentType;
		
		/// <summary>
		/// Ordered list of TElASN1DataSource parts; GetCompressedContent joins them in this order.
		/// </summary>
		internal ArrayList FCompressedContentParts;
		
		internal TElPKCS7Message FOwner;
		
		internal int FFragmentSize;
		
		internal bool FDisposed;
		
		internal int AddContentPart(SBASN1Tree.TElASN1DataSource DataSource)
		{
			// Clones into a fresh source so the list never holds the caller's own object.
			SBASN1Tree.TElASN1DataSource part = new SBASN1Tree.TElASN1DataSource();
			DataSource.Clone(part);
			return FCompressedContentParts.Add(part);
		}
		
		internal int AddContentPart(byte[] Value)
		{
			SBASN1Tree.TElASN1DataSource part = new SBASN1Tree.TElASN1DataSource();
			part.Init(Value);
			return FCompressedContentParts.Add(part);
		}
		
		internal void  ClearContentParts()
		{
			FCompressedContentParts.Clear();
		}
		
		internal int GetCompressedContentPartCount()
		{
			return FCompressedContentParts.Count;
		}
		
		internal byte[] GetCompressedContent()
		{
			// Starts from EmptyBuffer, so with no parts the result is an empty buffer; with parts
			// of 3 and 5 bytes, the loop adds 3 then 5 bytes for an 8-byte result.
			byte[] result = SBUtils.__Global.EmptyBuffer;
			int count = FCompressedContentParts.Count;
			for (int i = 0; i < count; i++)
				result = (byte[])((TBufferTypeConst)result + (FCompressedContentParts[i] as SBASN1Tree.TElASN1DataSource).ToBuffer());
			return result;
		}
		
		internal void  SetCompressedContent(byte[] Value)
		{
			TElPKCS7CompressedData _self = this;
			// Clearing first makes the new buffer the only part.
			_self.ClearContentParts();
			_self.AddContentPart(Value);
		}
		
		internal SBASN1Tree.TElASN1DataSource GetDataSource()
		{
			TElPKCS7CompressedData _self = this;
			// Adding an empty part when none exist guarantees part 0 is there to return; that new
			// part then counts in CompressedContentPartCount.
			if (_self.GetCompressedContentPartCount() == 0)
				FCompressedContentParts.Add(new SBASN1Tree.TElASN1DataSource());
			return _self.GetCompressedContentPart(0);
		}
		
		internal SBASN1Tree.TElASN1DataSource GetCompressedContentPart(int Index)
		{
			// Both bounds are checked, so -1 or Count gives null rather than an exception.
			if ((Index >= 0) && (Index < FCompressedContentParts.Count))
				return FCompressedContentParts[Index] as SBASN1Tree.TElASN1DataSource;
			else
				return null;
		}
		
		public TElPKCS7CompressedData()
		{
			FVersion = 0;
			FContentType = SBUtils.__Global.EmptyBuffer;
			FCompressedContentParts = new ArrayList();
			// Default fragment size of 65536 bytes, read and changed through FragmentSize.
			FFragmentSize = 65536;
			FOwner = null;
		}
		
		public virtual void  Dispose()
		{
			TElPKCS7CompressedData _self = this;
			// The flag makes a second Dispose call do nothing.
			if (!FDisposed)
			{
				FContentType = null;
				_self.ClearContentParts();
				{
					object __temp_FreeAndNil0 = FCompressedContentParts; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil0); FCompressedContentParts = __temp_FreeAndNil0 as ArrayList;
				}
				FDisposed = true;
			}
		}
		
		public bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			return false;
		}
		
		public int Version
		{
			get
			{
				return FVersion;
			}
			
			set
			{
				FVersion = value;
			}
		}
		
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
		
		public byte[] CompressedContent
		{
			get
			{
				TElPKCS7CompressedData _self = this;
				return _self.GetCompressedContent();
			}
			
			set
			{
				TElPKCS7CompressedData _self = this;
				_self.SetCompressedContent(value);
			}
		}
		
		[IndexerName("CompressedContentParts")]
		public SBASN1Tree.TElASN1DataSource this[int Index]
		{
			get
			{
				TElPKCS7CompressedData _self = this;
				return _self.GetCompressedContentPart(Index);
			}
		}
		
		public int CompressedContentPartCount
		{
			get
			{
				TElPKCS7CompressedData _self = this;
				return _self.GetCompressedContentPartCount();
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
		
		public SBASN1Tree.TElASN1DataSource DataSource
		{
			get
			{
				TElPKCS7CompressedData _self = this;
				return _self.GetDataSource();
			}
		}
	}
}
