/*
 * Holds an encrypted content block: the content type, the encryption algorithm and its parameters
 * as raw bytes, and the encrypted bytes spread over a list of TElASN1DataSource parts. The
 * EncryptedContent property joins all parts into one buffer on read and replaces the whole list
 * with a single part on write. Parts can also be built up one by one through the internal
 * AddContentPart overloads, and read through the indexer or DataSource. Dispose drops the byte
 * fields and frees the part list, doing nothing on a repeated call.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections;

namespace SBPKCS7
{
	/* TElPKCS7EncryptedContent */
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPKCS7EncryptedContent : System.IDisposable
	{
		#region Internal
		internal byte[] FContentType;
		internal byte[] FContentEncryptionAlgorithm;
		internal byte[] FContentEncryptionAlgorithmParams;
		internal bool FUseImplicitContentEncoding;
		internal SBUtils.ArrayList FEncryptedContentParts;
		internal bool FDisposed;
		#endregion
		
		/// <summary>
		/// Stores a new item filled by DataSource.Clone, not the caller's own instance, and returns
		/// the new part's index in the list.
		/// </summary>
		internal int AddContentPart(SBASN1Tree.TElASN1DataSource DataSource)
		{
			int Result = 0;
			SBASN1Tree.TElASN1DataSource Item = new SBASN1Tree.TElASN1DataSource();
			DataSource.Clone(Item);
			Result = FEncryptedContentParts.Add(Item);
			return Result;
		}
		
		/// <summary>
		/// Wraps Value in a new data source through Init and appends it as the last part, returning
		/// its index.
		/// </summary>
		internal int AddContentPart(byte[] Value)
		{
			int Result = 0;
			SBASN1Tree.TElASN1DataSource Item = new SBASN1Tree.TElASN1DataSource();
			Item.Init( Value);
			Result = FEncryptedContentParts.Add(Item);
			return Result;
		}
		
		internal void ClearContentParts()
		{
			FEncryptedContentParts.Clear();
		}
		
		internal int GetEncryptedContentPartCount()
		{
			return FEncryptedContentParts.Count;
		}
		
		internal byte[] GetEncryptedContent()
		{
			byte[] Result = SBUtils.__Global.EmptyBuffer;
			int LastIndex = FEncryptedContentParts.Count - 1;
			// Appends each part's buffer in list order, so parts of 3 and 5 bytes give an 8-byte
			// result; with no parts the empty buffer is returned.
			for (int i = 0; i <= LastIndex; i++)
			{
				Result = (byte[]) ((SBUtils.TBufferTypeConst) Result + (FEncryptedContentParts[i] as SBASN1Tree.TElASN1DataSource).ToBuffer());
			}
			return Result;
		}
		
		internal void SetEncryptedContent(byte[] Value)
		{
			SBPKCS7.TElPKCS7EncryptedContent pthis = this;
			// Clearing first makes the assigned value the only part, discarding any parts added
			// before.
			pthis.ClearContentParts();
			pthis.AddContentPart(Value);
		}
		
		
		internal SBASN1Tree.TElASN1DataSource GetDataSource()
		{
			SBASN1Tree.TElASN1DataSource Result = null;
			SBPKCS7.TElPKCS7EncryptedContent pthis = this;
			// With no parts, an empty data source is added so that part 0 always exists; reading
			// DataSource can therefore raise the part count from 0 to 1.
			if (pthis.GetEncryptedContentPartCount() == 0)
				FEncryptedContentParts.Add(new SBASN1Tree.TElASN1DataSource());
			Result = pthis.GetEncryptedContentPart(0);
			return Result;
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public SBASN1Tree.TElASN1DataSource GetEncryptedContentPart(int Index)
		{
			SBASN1Tree.TElASN1DataSource Result = FEncryptedContentParts[Index] as SBASN1Tree.TElASN1DataSource;
			return Result;
		}
		
		public TElPKCS7EncryptedContent() : base()
		{
			FEncryptedContentParts = new SBUtils.ArrayList();
			FUseImplicitContentEncoding = false;
			FDisposed = false;
		}
		
		public virtual void Dispose()
		{
			SBPKCS7.TElPKCS7EncryptedContent pthis = this;
			// FDisposed makes later calls skip the body, so the part list is freed only once.
			if (!FDisposed)
			{
				FContentType = null;
				FContentEncryptionAlgorithm = null;
				FContentEncryptionAlgorithmParams = null;
				pthis.ClearContentParts();
				{
					object PartsObject = FEncryptedContentParts;
					SBUtils.__Global.FreeAndNil(ref PartsObject);
					FEncryptedContentParts = PartsObject as SBUtils.ArrayList;
				}
				
				FDisposed = true;
			}
		}
		
		
		#region Properties
		public byte[] ContentType
		{
			get { return FContentType; }
			set { FContentType = value; }
		}
		
		public byte[] ContentEncryptionAlgorithm
		{
			get { return FContentEncryptionAlgorithm; }
			set { FContentEncryptionAlgorithm = value; }
		}
		
		public byte[] ContentEncryptionAlgorithmParams
		{
			get { return FContentEncryptionAlgorithmParams; }
			set { FContentEncryptionAlgorithmParams = value; }
		}
		
		public byte[] EncryptedContent
		{
			get
			{
				SBPKCS7.TElPKCS7EncryptedContent pthis = this;
				return pthis.GetEncryptedContent();
			}

			 
			set
			{
				SBPKCS7.TElPKCS7EncryptedContent pthis = this;
				pthis.SetEncryptedContent(value);
			}
		}
		
		[IndexerName("EncryptedContentParts")]
		public SBASN1Tree.TElASN1DataSource this[int Index]
		{
			get
			{
				SBPKCS7.TElPKCS7EncryptedContent pthis = this;
				return pthis.GetEncryptedContentPart(Index);
			}
		}
		
		public int EncryptedContentPartCount
		{
			get
			{
				SBPKCS7.TElPKCS7EncryptedContent pthis = this;
				return pthis.GetEncryptedContentPartCount();
			}
		}
		
		public SBASN1Tree.TElASN1DataSource DataSource
		{
			get
			{
				SBPKCS7.TElPKCS7EncryptedContent pthis = this;
				return pthis.GetDataSource();
			}
		}
		
		public bool UseImplicitContentEncoding
		{
			get { return FUseImplicitContentEncoding; }
			set { FUseImplicitContentEncoding = value; }
		}
		#endregion
	
	}
	
	
}
