/*
 * Holds a signed-data structure: version, content type, content parts, signers, and the
 * certificate and CRL stores. Content is kept as a list of ASN.1 data sources: setting Content
 * replaces the list with one part, and reading it joins every part in order. Encoding is
 * delegated: SaveToBuffer and SaveToStream hand an empty tag to the owning message's
 * SaveSignedData and write out only its first field. FOwner therefore has to be set before either
 * is called. The encoded certificate, CRL and prefix/postfix buffers have getters only, and this
 * class only ever sets them to null.
 */
using SBUtils;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace SBPKCS7
{

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TElPKCS7SignedData : IDisposable
	{
		internal int FVersion;
		
		internal ArrayList FSignerList;
		
		internal SBCustomCertStorage.TElMemoryCertStorage FCertStorage;
		
		internal SBCRLStorage.TElMemoryCRLStorage FCRLStorage;
		
		internal TElPKCS7Message FOwner;
		
		internal byte[] FEncodedCertificates;
		
		internal byte[] FEncodedCRLs;
		
		internal byte[] FEnvelopedContentPrefix;
		
		internal byte[] FEnvelopedContentPostfix;
		
		internal bool FDisposed;
		
		internal byte[] FContentType;
		
		internal ArrayList FContentParts;
		
		/// <summary>
		/// Clones into a new source so later changes to the caller's DataSource do not reach the
		/// stored part.
		/// </summary>
		internal int AddContentPart(SBASN1Tree.TElASN1DataSource DataSource)
		{
			SBASN1Tree.TElASN1DataSource part = new SBASN1Tree.TElASN1DataSource();
			DataSource.Clone(part);
			return FContentParts.Add(part);
		}
		
		internal int AddContentPart(byte[] Data)
		{
			SBASN1Tree.TElASN1DataSource part = new SBASN1Tree.TElASN1DataSource();
			part.Init(Data);
			return FContentParts.Add(part);
		}
		
		/// <summary>
		/// Makes a part from Size bytes of Buffer starting at StartIndex.
		/// </summary>
		internal int AddContentPart(byte[] Buffer, int StartIndex, int Size)
		{
			SBASN1Tree.TElASN1DataSource part = new SBASN1Tree.TElASN1DataSource();
			part.Init(Buffer, StartIndex, Size);
			return FContentParts.Add(part);
		}
		
		internal int GetSignerCount()
		{
			return FSignerList.Count;
		}
		
		internal int GetContentPartCount()
		{
			return FContentParts.Count;
		}
		
		internal byte[] GetContent()
		{
			TElPKCS7SignedData _self = this;
			byte[] result = SBUtils.__Global.EmptyBuffer;
			// Goes through the public accessors, which index without bounds checks; with no parts
			// the result stays EmptyBuffer.
			int count = _self.ContentPartCount;
			for (int i = 0; i < count; i++)
				result = (byte[])((TBufferTypeConst)result + _self.get_ContentParts(i).ToBuffer());
			return result;
		}
		
		internal void  SetContent(byte[] Value)
		{
			TElPKCS7SignedData _self = this;
			_self.ClearContentParts();
			_self.AddContentPart(Value);
		}
		
		internal SBASN1Tree.TElASN1DataSource GetDataSource()
		{
			TElPKCS7SignedData _self = this;
			// Adds an empty part when the list is empty so GetContentPart(0) cannot go out of
			// range; the added part then counts in ContentPartCount.
			if (_self.GetContentPartCount() == 0)
				FContentParts.Add(new SBASN1Tree.TElASN1DataSource());
			return _self.GetContentPart(0);
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElPKCS7Signer GetSigner(int Index)
		{
			// No bounds check here: an index outside 0..Count-1 makes ArrayList throw
			// ArgumentOutOfRangeException, whereas RemoveSigner returns false for indexes past the
			// end.
			return FSignerList[Index] as TElPKCS7Signer;
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public SBASN1Tree.TElASN1DataSource GetContentPart(int Index)
		{
			return FContentParts[Index] as SBASN1Tree.TElASN1DataSource;
		}
		
		public TElPKCS7SignedData()
		{
			FCertStorage = new SBCustomCertStorage.TElMemoryCertStorage(null);
			FCRLStorage = new SBCRLStorage.TElMemoryCRLStorage();
			FSignerList = new ArrayList();
			FContentParts = new ArrayList();
			FDisposed = false;
		}
		
		public virtual void  Dispose()
		{
			TElPKCS7SignedData _self = this;
			if (!FDisposed)
			{
				// The part list is emptied before it is freed; the byte-array fields further down
				// are dropped by setting them to null.
				_self.ClearContentParts();
				{
					object __temp_FreeAndNil0 = FContentParts; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil0); FContentParts = __temp_FreeAndNil0 as ArrayList;
				}
				{
					object __temp_FreeAndNil1 = FCertStorage; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil1); FCertStorage = __temp_FreeAndNil1 as SBCustomCertStorage.TElMemoryCertStorage;
				}
				{
					object __temp_FreeAndNil2 = FCRLStorage; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil2); FCRLStorage = __temp_FreeAndNil2 as SBCRLStorage.TElMemoryCRLStorage;
				}
				FSignerList.Clear();
				{
					object __temp_FreeAndNil3 = FSignerList; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil3); FSignerList = __temp_FreeAndNil3 as ArrayList;
				}
				FEncodedCertificates = null;
				FEncodedCRLs = null;
				FEnvelopedContentPrefix = null;
				FEnvelopedContentPostfix = null;
				FContentType = null;
				FDisposed = true;
			}
		}
		
		/// <summary>
		/// Appends an empty part and returns its index for use with get_ContentParts.
		/// </summary>
		public int AddContentPart()
		{
			return FContentParts.Add(new SBASN1Tree.TElASN1DataSource());
		}
		
		public void  ClearContentParts()
		{
			FContentParts.Clear();
		}
		
		public int AddSigner()
		{
			return FSignerList.Add(new TElPKCS7Signer());
		}
		
		public bool RemoveSigner(int Index)
		{
			if (Index < FSignerList.Count)
			{
				FSignerList.RemoveAt(Index);
				return true;
			}
			else
				return false;
		}
		
		public bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			SBASN1Tree.TElASN1ConstrainedTag tag;
			byte[] pBuf = default;
			bool result = false;
			tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				// The owner encodes the whole structure into tag. Field 0 is saved into a scratch
				// buffer of the caller's Size, which is the capacity on entry, and is copied into
				// Buffer at StartIndex only on success.
				FOwner.SaveSignedData(tag);
				if (tag.Count > 0)
				{
					SBUtils.__Global.SetLength(ref pBuf, Size);
					result = tag.GetField(0).SaveToBuffer(ref pBuf, ref Size);
					if (result)
						SBUtils.__Global.Move(pBuf as Array, 0, (Array)Buffer, StartIndex, Size);
				}
			}
			finally
			{
				// The finally block frees the tag even when encoding throws.
				object __temp_FreeAndNil0 = tag; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil0); tag = __temp_FreeAndNil0 as SBASN1Tree.TElASN1ConstrainedTag;
			}
			return result;
		}
		
		public void  SaveToStream(System.IO.Stream Stream)
		{
			SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				// Uses the same owner encoding as SaveToBuffer, but field 0 goes straight to
				// Stream; nothing is written when the tag is empty.
				FOwner.SaveSignedData(tag);
				if (tag.Count > 0)
					tag.GetField(0).SaveToStream(Stream);
			}
			finally
			{
				object __temp_FreeAndNil0 = tag; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil0); tag = __temp_FreeAndNil0 as SBASN1Tree.TElASN1ConstrainedTag;
			}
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
		
		[IndexerName("Signers")]
		public TElPKCS7Signer this[int Index]
		{
			get
			{
				TElPKCS7SignedData _self = this;
				return _self.GetSigner(Index);
			}
		}
		
		public int SignerCount
		{
			get
			{
				TElPKCS7SignedData _self = this;
				return _self.GetSignerCount();
			}
		}
		
		public SBCustomCertStorage.TElMemoryCertStorage Certificates
		{
			get
			{
				return FCertStorage;
			}
		}
		
		public SBCRLStorage.TElMemoryCRLStorage CRLs
		{
			get
			{
				return FCRLStorage;
			}
		}
		
		public byte[] Content
		{
			get
			{
				TElPKCS7SignedData _self = this;
				return _self.GetContent();
			}
			
			set
			{
				TElPKCS7SignedData _self = this;
				_self.SetContent(value);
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
		
		/// <summary>
		/// Special-name getter for the indexed ContentParts property; out-of-range indexes throw
		/// from the ArrayList.
		/// </summary>
		[SpecialName]
		public SBASN1Tree.TElASN1DataSource get_ContentParts(int Index)
		{
			TElPKCS7SignedData _self = this;
			return _self.GetContentPart(Index);
		}
		
		public int ContentPartCount
		{
			get
			{
				TElPKCS7SignedData _self = this;
				return _self.GetContentPartCount();
			}
		}
		
		public SBASN1Tree.TElASN1DataSource DataSource
		{
			get
			{
				TElPKCS7SignedData _self = this;
				return _self.GetDataSource();
			}
		}
		
		public byte[] EncodedCertificates
		{
			get
			{
				return FEncodedCertificates;
			}
		}
		
		public byte[] EncodedCRLs
		{
			get
			{
				return FEncodedCRLs;
			}
		}
		
		public byte[] EnvelopedContentPrefix
		{
			get
			{
				return FEnvelopedContentPrefix;
			}
		}
		
		public byte[] EnvelopedContentPostfix
		{
			get
			{
				return FEnvelopedContentPostfix;
			}
		}
	}
}
