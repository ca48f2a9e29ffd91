using SBUtils;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace SBPKCS7
{
	/// <summary>
	/// Holds the parts of an enveloped message: recipients, encrypted content, originator
	/// certificates and CRLs, and unprotected attributes. Saving goes through FOwner, so an
	/// instance without an owner cannot save itself.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TElPKCS7EnvelopedData : IDisposable
	{
		internal int FVersion;
		
		internal ArrayList FRecipientList;
		
		internal TElPKCS7EncryptedContent FEncryptedContent;
		
		internal int FContentEncryptionAlgorithm;
		
		internal bool FCMSFormat;
		
		internal SBCustomCertStorage.TElMemoryCertStorage FOriginatorCertificates;
		
		internal SBCRLStorage.TElMemoryCRLStorage FOriginatorCRLs;
		
		internal SBPKCS7Utils.TElPKCS7Attributes FUnprotectedAttributes;
		
		internal bool FDisposed;
		
		/// <summary>
		/// Set from outside this class. SaveToBuffer dereferences it without a null check.
		/// </summary>
		internal TElPKCS7Message FOwner;
		
		internal int GetRecipientCount()
		{
			return FRecipientList.Count;
		}
		
		/// <summary>
		/// Empties the recipient list and the originator stores but keeps the objects, so the
		/// properties still return the same instances afterwards.
		/// </summary>
		internal void  Clear()
		{
			FRecipientList.Clear();
			FOriginatorCertificates.Clear();
			FOriginatorCRLs.Clear();
			FUnprotectedAttributes.Count = 0;
		}
		
		/// <summary>
		/// Gets the recipient.
		/// </summary>
		/// <param name="Index">The index.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElPKCS7Recipient GetRecipient(int Index)
		{
			// Only the upper bound is checked. An index past the end gives null, but a negative
			// index reaches the ArrayList and throws.
			if (Index < FRecipientList.Count)
				return (TElPKCS7Recipient) FRecipientList[Index];
			else
				return null;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TElPKCS7EnvelopedData"/> class.
		/// </summary>
		public TElPKCS7EnvelopedData()
		{
			FEncryptedContent = new TElPKCS7EncryptedContent();
			FRecipientList = new ArrayList();
			FCMSFormat = false;
			FOriginatorCertificates = new SBCustomCertStorage.TElMemoryCertStorage(null);
			FOriginatorCRLs = new SBCRLStorage.TElMemoryCRLStorage();
			FUnprotectedAttributes = new SBPKCS7Utils.TElPKCS7Attributes();
			FDisposed = false;
		}
		
		public virtual void  Dispose()
		{
			TElPKCS7EnvelopedData _self = this;
			// The flag makes a second Dispose call do nothing. Clear runs first so the lists are
			// emptied before their containers are released.
			if (!FDisposed)
			{
				_self.Clear();
				{
					
					object __temp_FreeAndNil0 = FRecipientList; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil0); FRecipientList = __temp_FreeAndNil0 as ArrayList;
				}
				{
					
					object __temp_FreeAndNil1 = FEncryptedContent; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil1); FEncryptedContent = __temp_FreeAndNil1 as TElPKCS7EncryptedContent;
				}
				{
					
					object __temp_FreeAndNil2 = FOriginatorCertificates; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil2); FOriginatorCertificates = __temp_FreeAndNil2 as SBCustomCertStorage.TElMemoryCertStorage;
				}
				{
					
					object __temp_FreeAndNil3 = FOriginatorCRLs; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil3); FOriginatorCRLs = __temp_FreeAndNil3 as SBCRLStorage.TElMemoryCRLStorage;
				}
				{
					
					object __temp_FreeAndNil4 = FUnprotectedAttributes; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil4); FUnprotectedAttributes = __temp_FreeAndNil4 as SBPKCS7Utils.TElPKCS7Attributes;
				}
				FDisposed = true;
			}
		}
		
		/// <summary>
		/// Adds the recipient.
		/// </summary>
		public int AddRecipient()
		{
			// Returns the index of the new empty recipient, which the caller fills in through the
			// indexer.
			return FRecipientList.Add(new TElPKCS7Recipient());
		}
		
		/// <summary>
		/// Removes the recipient.
		/// </summary>
		/// <param name="Index">The index.</param>
		public bool RemoveRecipient(int Index)
		{
			// Returns false for an index past the end. A negative index is not caught here and
			// throws from RemoveAt.
			if (Index < FRecipientList.Count)
			{
				FRecipientList.RemoveAt(Index);
				return true;
			}
			else
				return false;
		}

        /// <summary>
        /// Saves to buffer.
        /// </summary>
        /// <param name="Buffer">The buffer.</param>
        /// <param name="StartIndex">Start index.</param>
        /// <param name="Size">The size.</param>
        public bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
        {
            SBASN1Tree.TElASN1ConstrainedTag tag;
            byte[] pBuf = default;
            bool result = false;
            tag = new SBASN1Tree.TElASN1ConstrainedTag();
            try
            {
                // The owner writes the whole structure into the tag. Only the first field is
                // emitted, and an empty tag leaves the result false.
                FOwner.SaveEnvelopedData(tag);
                if (tag.Count > 0)
                {
                    // Size comes in as the caller's capacity and goes out as the encoded length.
                    // The encoding goes to a scratch buffer first, so Buffer is written only when
                    // the save reports success.
                    SBUtils.__Global.SetLength(ref pBuf, Size);
                    result = tag.GetField(0).SaveToBuffer(ref pBuf, ref Size);
                    if (result)
                        SBUtils.__Global.Move(pBuf as Array, 0, (Array)Buffer, StartIndex, Size);
                }
            }
            finally
            {
                // The tag is released even if the owner's save throws.
                object __temp_FreeAndNil0 = tag; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil0); tag = __temp_FreeAndNil0 as SBASN1Tree.TElASN1ConstrainedTag;
            }
            return result;
        }
		
		/// <summary>
		/// Gets or sets the version.
		/// </summary>
		/// <value>The version.</value>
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
		
		/// <summary>
		/// Gets the <see cref="SBPKCS7.TElPKCS7Recipient"/> with the specified index.
		/// </summary>
		[IndexerName("Recipients")]
		public TElPKCS7Recipient this[int Index]
		{
			get
			{
				TElPKCS7EnvelopedData _self = this;
				return _self.GetRecipient(Index);
			}
		}
		
		/// <summary>
		/// Gets the recipient count.
		/// </summary>
		/// <value>The recipient count.</value>
		public int RecipientCount
		{
			get
			{
				TElPKCS7EnvelopedData _self = this;
				return _self.GetRecipientCount();
			}
		}
		
		/// <summary>
		/// Gets or sets the encrypted content.
		/// </summary>
		/// <value>The encrypted content.</value>
		public TElPKCS7EncryptedContent EncryptedContent
		{
			get
			{
				return FEncryptedContent;
			}
			
			set
			{
				FEncryptedContent = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the content encryption algorithm.
		/// </summary>
		/// <value>The content encryption algorithm.</value>
		public int ContentEncryptionAlgorithm
		{
			get
			{
				return FContentEncryptionAlgorithm;
			}
			
			set
			{
				FContentEncryptionAlgorithm = value;
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether [CMS format].
		/// </summary>
		/// <value><c>true</c> if [CMS format]; otherwise, <c>false</c>.</value>
		public bool CMSFormat
		{
			get
			{
				return FCMSFormat;
			}
			
			set
			{
				FCMSFormat = value;
			}
		}
		
		/// <summary>
		/// Gets the originator certificates.
		/// </summary>
		/// <value>The originator certificates.</value>
		public SBCustomCertStorage.TElMemoryCertStorage OriginatorCertificates
		{
			get
			{
				return FOriginatorCertificates;
			}
		}
		
		/// <summary>
		/// Gets the originator CRLs.
		/// </summary>
		/// <value>The originator CRLs.</value>
		public SBCRLStorage.TElMemoryCRLStorage OriginatorCRLs
		{
			get
			{
				return FOriginatorCRLs;
			}
		}
		
		/// <summary>
		/// Gets the unprotected attributes.
		/// </summary>
		/// <value>The unprotected attributes.</value>
		public SBPKCS7Utils.TElPKCS7Attributes UnprotectedAttributes
		{
			get
			{
				return FUnprotectedAttributes;
			}
		}
	}
}
