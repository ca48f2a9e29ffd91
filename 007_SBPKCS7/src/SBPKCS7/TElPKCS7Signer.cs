/*
 * Holds one signer's data: issuer, digest and signature algorithms with their parameters,
 * authenticated and unauthenticated attributes, the signature value and encoded forms. The
 * authenticated attributes are also kept as an encoded buffer. That buffer is built on first read
 * and reused until RecalculateAuthenticatedAttributes empties and rebuilds it. Recalculate goes
 * further: it encodes the whole signer with SaveSignerInfo and reads the result back into this
 * object with ProcessSignerInfo. Content and the encoded values have getters only.
 */
using SBUtils;
using System;


namespace SBPKCS7
{

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TElPKCS7Signer : IDisposable
	{
		internal int FVersion;
		
		internal TElPKCS7Issuer FIssuer;
		
		internal byte[] FDigestAlgorithm;
		
		internal byte[] FDigestAlgorithmParams;
		
		internal SBPKCS7Utils.TElPKCS7Attributes FAuthenticatedAttributes;
		
		internal SBPKCS7Utils.TElPKCS7Attributes FUnauthenticatedAttributes;
		
		internal byte[] FDigestEncryptionAlgorithm;
		
		internal byte[] FDigestEncryptionAlgorithmParams;
		
		internal byte[] FEncryptedDigest;
		
		/// <summary>
		/// Cache of the encoded authenticated attributes; a null or empty array means it has not
		/// been built yet.
		/// </summary>
		internal byte[] FAuthenticatedAttributesPlain;
		
		internal byte[] FContent;
		
		internal byte[] FEncodedValue;
		
		internal byte[] FArchivalEncodedValue;
		
		internal bool FWriteNullInDigestEncryptionAlgID;
		
		internal bool FDisposed;
		
		protected byte[] GetAuthenticatedAttributesPlain()
		{
			// A non-empty cache is returned as it is, so attribute edits made after it was built
			// are not seen until RecalculateAuthenticatedAttributes runs.
			int length = (FAuthenticatedAttributesPlain != null) ? FAuthenticatedAttributesPlain.Length : 0;
			if (length > 0)
				return FAuthenticatedAttributesPlain;
			else
			{
				int size;
				SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
				// Encodes the attributes under the outer tag 0x31, the DER SET tag.
				SBPKCS7Utils.__Global.SaveAttributes(tag, FAuthenticatedAttributes, 0x31);
				// Two passes: the first save, made with size 0 into an empty buffer, is used to
				// learn the needed size. That size then sets the buffer length for the second
				// save, which writes the bytes.
				size = 0;
				SBUtils.__Global.SetLength(ref FAuthenticatedAttributesPlain, size);
				tag.SaveToBuffer(ref FAuthenticatedAttributesPlain, ref size);
				SBUtils.__Global.SetLength(ref FAuthenticatedAttributesPlain, size);
				tag.SaveToBuffer(ref FAuthenticatedAttributesPlain, ref size);
				return FAuthenticatedAttributesPlain;
			}
		}
		
		public TElPKCS7Signer()
		{
			FAuthenticatedAttributes = new SBPKCS7Utils.TElPKCS7Attributes();
			FUnauthenticatedAttributes = new SBPKCS7Utils.TElPKCS7Attributes();
			FIssuer = new TElPKCS7Issuer();
			// Defaults to true; Assign carries the flag over from the source signer.
			FWriteNullInDigestEncryptionAlgID = true;
			FDisposed = false;
		}
		
		public virtual void  Dispose()
		{
			if (!FDisposed)
			{
				FDigestAlgorithm = null;
				FDigestAlgorithmParams = null;
				FDigestEncryptionAlgorithm = null;
				FDigestEncryptionAlgorithmParams = null;
				FEncryptedDigest = null;
				FAuthenticatedAttributesPlain = null;
				FContent = null;
				FEncodedValue = null;
				FArchivalEncodedValue = null;
				{
					object __temp_FreeAndNil0 = FAuthenticatedAttributes; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil0); FAuthenticatedAttributes = __temp_FreeAndNil0 as SBPKCS7Utils.TElPKCS7Attributes;
				}
				{
					object __temp_FreeAndNil1 = FUnauthenticatedAttributes; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil1); FUnauthenticatedAttributes = __temp_FreeAndNil1 as SBPKCS7Utils.TElPKCS7Attributes;
				}
				{
					object __temp_FreeAndNil2 = FIssuer; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil2); FIssuer = __temp_FreeAndNil2 as TElPKCS7Issuer;
				}
				FDisposed = true;
			}
		}
		
		public void  RecalculateAuthenticatedAttributes()
		{
			TElPKCS7Signer _self = this;
			_self.RecalculateAuthenticatedAttributes(false);
		}
		
		public void  RecalculateAuthenticatedAttributes(bool Reorder)
		{
			TElPKCS7Signer _self = this;
			// Sorting first makes the rebuilt encoding follow the lexicographic order of the
			// attributes.
			if (Reorder)
				FAuthenticatedAttributes.SortLexicographically();
			// Emptying the cache forces GetAuthenticatedAttributesPlain to re-encode from the
			// current attributes.
			SBUtils.__Global.SetLength(ref FAuthenticatedAttributesPlain, 0);
			_self.GetAuthenticatedAttributesPlain();
		}
		
		public void  Recalculate()
		{
			SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				// Order matters: ProcessSignerInfo reads the tag that SaveSignerInfo has just
				// filled, so this signer's fields are refreshed from its own encoding.
				__Global.SaveSignerInfo(tag, this);
				__Global.ProcessSignerInfo(tag, this);
			}
			finally
			{
				object __temp_FreeAndNil0 = tag; SBUtils.__Global.FreeAndNil(ref __temp_FreeAndNil0); tag = __temp_FreeAndNil0 as SBASN1Tree.TElASN1ConstrainedTag;
			}
		}
		
		public void  Assign(TElPKCS7Signer Source)
		{
			FVersion = Source.FVersion;
			FIssuer.Assign(Source.FIssuer);
			// Byte arrays assigned directly here share the source's array objects, so changing the
			// bytes of one changes both signers. The attributes are instead copied into this
			// signer's own collections through Copy.
			FDigestAlgorithm = Source.FDigestAlgorithm;
			FDigestAlgorithmParams = Source.FDigestAlgorithmParams;
			Source.FAuthenticatedAttributes.Copy(FAuthenticatedAttributes);
			Source.FUnauthenticatedAttributes.Copy(FUnauthenticatedAttributes);
			FDigestEncryptionAlgorithm = Source.FDigestEncryptionAlgorithm;
			FDigestEncryptionAlgorithmParams = Source.FDigestEncryptionAlgorithmParams;
			FEncryptedDigest = Source.FEncryptedDigest;
			FAuthenticatedAttributesPlain = Source.FAuthenticatedAttributesPlain;
			FContent = SBUtils.__Global.CloneArray(Source.FContent);
			FEncodedValue = SBUtils.__Global.CloneBuffer(Source.FEncodedValue);
			FArchivalEncodedValue = SBUtils.__Global.CloneBuffer(Source.FArchivalEncodedValue);
			FWriteNullInDigestEncryptionAlgID = Source.FWriteNullInDigestEncryptionAlgID;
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
		
		public TElPKCS7Issuer Issuer
		{
			get
			{
				return FIssuer;
			}
		}
		
		public byte[] DigestAlgorithm
		{
			get
			{
				return FDigestAlgorithm;
			}
			
			set
			{
				FDigestAlgorithm = value;
			}
		}
		
		public byte[] DigestAlgorithmParams
		{
			get
			{
				return FDigestAlgorithmParams;
			}
			
			set
			{
				FDigestAlgorithmParams = value;
			}
		}
		
		public byte[] DigestEncryptionAlgorithm
		{
			get
			{
				return FDigestEncryptionAlgorithm;
			}
			
			set
			{
				FDigestEncryptionAlgorithm = value;
			}
		}
		
		public byte[] DigestEncryptionAlgorithmParams
		{
			get
			{
				return FDigestEncryptionAlgorithmParams;
			}
			
			set
			{
				FDigestEncryptionAlgorithmParams = value;
			}
		}
		
		public SBPKCS7Utils.TElPKCS7Attributes AuthenticatedAttributes
		{
			get
			{
				return FAuthenticatedAttributes;
			}
		}
		
		public SBPKCS7Utils.TElPKCS7Attributes UnauthenticatedAttributes
		{
			get
			{
				return FUnauthenticatedAttributes;
			}
		}
		
		public byte[] EncryptedDigest
		{
			get
			{
				return FEncryptedDigest;
			}
			
			set
			{
				FEncryptedDigest = value;
			}
		}
		
		public byte[] AuthenticatedAttributesPlain
		{
			get
			{
				TElPKCS7Signer _self = this;
				return _self.GetAuthenticatedAttributesPlain();
			}
		}
		
		public byte[] Content
		{
			get
			{
				return FContent;
			}
		}
		
		public byte[] EncodedValue
		{
			get
			{
				return FEncodedValue;
			}
		}
		
		public byte[] ArchivalEncodedValue
		{
			get
			{
				return FArchivalEncodedValue;
			}
		}
	}
}
