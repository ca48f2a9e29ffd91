/*
 * Keeps the parts of a signed-and-enveloped structure: a version, encrypted content, a certificate
 * store and two ordered lists, one of recipients and one of signers. AddRecipient and AddSigner
 * create empty entries and return their index; callers then fill the entries in through the
 * getters. Removing an entry shifts later ones down by one, so an index taken earlier may then
 * point at a different entry. Dispose frees the content and the store, then empties and frees both
 * lists.
 */
using SBUtils;
using System;
using System.Runtime.CompilerServices;


namespace SBPKCS7
{

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TElPKCS7SignedAndEnvelopedData : IDisposable
	{
		internal int FVersion;
		
		internal ArrayList FRecipientList;
		
		internal ArrayList FSignerList;
		
		internal TElPKCS7EncryptedContent FEncryptedContent;
		
		internal SBCustomCertStorage.TElMemoryCertStorage FCertStorage;
		
		internal bool FDisposed;
		
		public TElPKCS7SignedAndEnvelopedData()
		{
			FEncryptedContent = new TElPKCS7EncryptedContent();
			FCertStorage = new SBCustomCertStorage.TElMemoryCertStorage(null);
			FRecipientList = new ArrayList();
			FSignerList = new ArrayList();
			FDisposed = false;
		}
		
		public virtual void  Dispose()
		{
			if (!FDisposed)
			{
				{
					object __temp_FreeAndNil0 = FEncryptedContent; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil0); FEncryptedContent = __temp_FreeAndNil0 as TElPKCS7EncryptedContent;
				}
				{
					object __temp_FreeAndNil1 = FCertStorage; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil1); FCertStorage = __temp_FreeAndNil1 as SBCustomCertStorage.TElMemoryCertStorage;
				}
				FRecipientList.Clear();
				FSignerList.Clear();
				{
					object __temp_FreeAndNil2 = FRecipientList; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil2); FRecipientList = __temp_FreeAndNil2 as ArrayList;
				}
				{
					object __temp_FreeAndNil3 = FSignerList; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil3); FSignerList = __temp_FreeAndNil3 as ArrayList;
				}
				FDisposed = true;
			}
		}
		
		public TElPKCS7Recipient GetRecipient(int Index)
		{
			// Indexes at or past Count give null instead of an exception.
			if (Index < FRecipientList.Count)
				return FRecipientList[Index] as TElPKCS7Recipient;
			else
				return null;
		}
		
		public int GetRecipientCount()
		{
			return FRecipientList.Count;
		}
		
		public TElPKCS7Signer GetSigner(int Index)
		{
			if (Index < FSignerList.Count)
				return FSignerList[Index] as TElPKCS7Signer;
			else
				return null;
		}
		
		public int GetSignerCount()
		{
			return FSignerList.Count;
		}
		
		public int AddRecipient()
		{
			// ArrayList.Add returns the new recipient's position, which is the index to use with
			// GetRecipient or the Recipients indexer.
			return FRecipientList.Add(new TElPKCS7Recipient());
		}
		
		public int AddSigner()
		{
			return FSignerList.Add(new TElPKCS7Signer());
		}
		
		public bool RemoveRecipient(int Index)
		{
			// Returns false and leaves the list unchanged when Index is at or past Count.
			if (Index < FRecipientList.Count)
			{
				FRecipientList.RemoveAt(Index);
				return true;
			}
			else
				return false;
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
		
		[IndexerName("Recipients")]
		public TElPKCS7Recipient this[int Index]
		{
			get
			{
				TElPKCS7SignedAndEnvelopedData _self = this;
				return _self.GetRecipient(Index);
			}
		}
		
		public int RecipientCount
		{
			get
			{
				TElPKCS7SignedAndEnvelopedData _self = this;
				return _self.GetRecipientCount();
			}
		}
		
		public TElPKCS7EncryptedContent EncryptedContent
		{
			get
			{
				return FEncryptedContent;
			}
		}
		
		public SBCustomCertStorage.TElMemoryCertStorage Certificates
		{
			get
			{
				return FCertStorage;
			}
		}
		
		/// <summary>
		/// The special name lets this getter serve as the read side of an indexed Signers property;
		/// it forwards to GetSigner, so indexes past the end give null.
		/// </summary>
		[SpecialName]
		public TElPKCS7Signer get_Signers(int Index)
		{
			TElPKCS7SignedAndEnvelopedData _self = this;
			return _self.GetSigner(Index);
		}
		
		public int SignerCount
		{
			get
			{
				TElPKCS7SignedAndEnvelopedData _self = this;
				return _self.GetSignerCount();
			}
		}
	}
}
