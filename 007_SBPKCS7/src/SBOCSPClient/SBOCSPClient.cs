/*
 * Supplies helpers for building OCSP client requests. A shared manager is reference counted:
 * OCSPClientManagerAddRef creates it on first use and counts each caller, and
 * OCSPClientManagerRelease frees it when the count returns to zero. The hashing helpers serialize
 * an issuer name or public key and digest it to form the hashes of an OCSP certificate ID. The
 * Write helpers assemble ASN.1 sequences for the nonce extension, general extensions and algorithm
 * identifiers.
 */
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBASN1Tree;
using SBASN1;
using SBTypes;
using SBMessages;
using SBSHA;
using SBX509;
using SBOCSPCommon;
using SBHashFunction;
using SBStrUtils;
using SBPKCS7;
using SBX509Ext;

namespace SBOCSPClient
{
	[ StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto) ]
	public class __Global
	{
		/// <summary>
		/// Bit flags with distinct values, so both options can be requested together as 0x3.
		/// </summary>
		public const int ocoIncludeVersion = 0x1;

		public const int ocoIncludeSupportedResponseTypes = 0x2;

		/// <summary>
		/// Creates the manager only when none exists, then counts the caller; with two callers the
		/// count reaches 2, and one later Release leaves the manager alive.
		/// </summary>
		public static TElOCSPClientManager OCSPClientManagerAddRef()
		{

			if (OCSPClientManager == null)
			{
				OCSPClientManager = new TElOCSPClientManager();
			}
			OCSPClientManagerUseCount++;
			return OCSPClientManager;
		}

		/// <summary>
		/// Frees the manager only when the count drops to exactly zero, so each AddRef needs one
		/// matching Release before the instance goes away.
		/// </summary>
		public static void OCSPClientManagerRelease()
		{

			OCSPClientManagerUseCount--;
			if (OCSPClientManagerUseCount == 0)
			{
				// FreeAndNil takes an object by reference, so the field is copied to a local and
				// set back from it afterwards.
				object ManagerObj = OCSPClientManager;
				SBUtils.__Global.FreeAndNil(ref ManagerObj);
				OCSPClientManager = ManagerObj as TElOCSPClientManager;
			}
		}

		/// <summary>
		/// Returns the 160-bit SHA-1 digest of the whole buffer as a 20-byte array.
		/// </summary>
		internal static byte[] SHA1Digest(byte[] d)
		{
			byte[] result;
			TMessageDigest160 Digest;

			Digest = SBSHA.__Global.HashSHA1(d);
			result = SBUtils.__Global.DigestToByteArray160(Digest);
			return result;
		}

		/// <summary>
		/// Hashes the encoded issuer name of cert with the algorithm named by Hash_OID; the hash
		/// object is released even if hashing throws.
		/// </summary>
		internal static byte[] issuerNameHash(TElX509Certificate cert, byte[] Hash_OID)
		{
			byte[] result;
			TElASN1ConstrainedTag tag;
			byte[] tmp;
			int tmpLen;
			TElHashFunction Digest;
			object Obj;

			tag = new TElASN1ConstrainedTag();
			cert.IssuerRDN.SaveToTag(tag);
			tmp = null;
			tmpLen = 0;
			// The first call runs with a null buffer and zero length so tmpLen reports the size
			// needed; the buffer is then sized, filled by the second call and trimmed to the
			// written length.
			tag.SaveToBuffer(ref tmp, ref tmpLen);
			SBUtils.__Global.SetLength(ref tmp, tmpLen);
			tag.SaveToBuffer(ref tmp, ref tmpLen);
			SBUtils.__Global.SetLength(ref tmp, tmpLen);
			Digest = new TElHashFunction(Hash_OID, (SBCryptoProv.TElCustomCryptoProvider) null);
			try
			{
				Digest.Update(tmp, 0, tmpLen);
				result = Digest.Finish();
			}
			finally
			{
				Obj = Digest;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Digest = Obj as TElHashFunction;
			}
			Obj = tag;
			SBUtils.__Global.FreeAndNil(ref Obj);
			tag = Obj as TElASN1ConstrainedTag;
			return result;
		}

		/// <summary>
		/// Always uses SHA-1 over the certificate's public key blob, whatever hash the caller uses
		/// elsewhere.
		/// </summary>
		internal static byte[] publicKeyHash(TElX509Certificate cert)
		{
			byte[] result;
			byte[] PublicKey;

			cert.GetPublicKeyBlob(out PublicKey);
			result = SHA1Digest(PublicKey);
			return result;
		}

		/// <summary>
		/// Produces a sequence holding one extension, an inner sequence of the nonce OID and the
		/// value as an octet string; the array is cut to one slot and reused so the outer sequence
		/// wraps the inner one.
		/// </summary>
		internal static byte[] WriteNonce(byte[] value)
		{
			byte[] result;
			byte[][] Sequence = null;

			SBUtils.__Global.SetLength(ref Sequence, 2);
			Sequence[0] = SBASN1.__Global.WriteOID((byte[]) SBOCSPCommon.__Global.SB_OCSP_OID_NONCE);
			Sequence[1] = SBASN1.__Global.WriteOctetString(value);
			result = SBASN1.__Global.WriteSequence(Sequence);
			SBUtils.__Global.SetLength(ref Sequence, 1);
			Sequence[0] = result;
			result = SBASN1.__Global.WriteSequence(Sequence);
			return result;
		}

		/// <summary>
		/// A valueType of zero inserts value unchanged, so it must already be encoded; any other
		/// value is wrapped as a primitive with that tag byte, e.g. 4 yields an octet string.
		/// </summary>
		internal static byte[] WriteExtension(byte[] oid, byte[] value, int valueType)
		{
			byte[] result;
			byte[][] Sequence = null;

			SBUtils.__Global.SetLength(ref Sequence, 2);
			Sequence[0] = SBASN1.__Global.WriteOID(oid);
			if (valueType != 0)
			{
				Sequence[1] = SBASN1.__Global.WritePrimitive((byte) valueType, value);
			}
			else
			{
				Sequence[1] = value;
			}
			result = SBASN1.__Global.WriteSequence(Sequence);
			return result;
		}

		internal static byte[] WriteHashAlgorithm(byte[] Hash_Oid)
		{
			byte[] result;
			byte[][] Sequence = null;

			SBUtils.__Global.SetLength(ref Sequence, 2);
			Sequence[0] = SBASN1.__Global.WriteOID(Hash_Oid);
			Sequence[1] = SBASN1.__Global.WriteNULL();
			result = SBASN1.__Global.WriteSequence(Sequence);
			return result;
		}

		/// <summary>
		/// Computes the two issuer hashes of a certificate ID: the name hash over Cert's issuer
		/// name and the key hash over the Issuer certificate's public key, both with DigestAlg.
		/// Without an Issuer, or with an empty key blob, IssuerKeyHash is the empty buffer.
		/// </summary>
		internal static void GetOCSPCertID(TElX509Certificate Cert, TElX509Certificate Issuer, int DigestAlg, ref byte[] IssuerNameHash, ref byte[] IssuerKeyHash)
		{
			TElHashFunction Hash;
			TElASN1ConstrainedTag CertIssuerNameTag;
			byte[] Buf = null;
			int CopiedLen;
			byte[] KeyBlob = null;
			object Obj;

			CertIssuerNameTag = new TElASN1ConstrainedTag();
			try
			{
				Cert.IssuerRDN.SaveToTag(CertIssuerNameTag);
				CopiedLen = 0;
				CertIssuerNameTag.SaveToBuffer(ref Buf, ref CopiedLen);
				SBUtils.__Global.SetLength(ref Buf, CopiedLen);
				CertIssuerNameTag.SaveToBuffer(ref Buf, ref CopiedLen);
				SBUtils.__Global.SetLength(ref Buf, CopiedLen);
			}
			finally
			{
				Obj = CertIssuerNameTag;
				SBUtils.__Global.FreeAndNil(ref Obj);
				CertIssuerNameTag = Obj as TElASN1ConstrainedTag;
			}
			if (Issuer != null)
			{
				CopiedLen = 0;
				Issuer.GetPublicKeyBlob(ref KeyBlob, ref CopiedLen);
				SBUtils.__Global.SetLength(ref KeyBlob, CopiedLen);
				Issuer.GetPublicKeyBlob(ref KeyBlob, ref CopiedLen);
				SBUtils.__Global.SetLength(ref KeyBlob, CopiedLen);
			}
			else
			{
				SBUtils.__Global.SetLength(ref KeyBlob, 0);
			}
			Hash = new TElHashFunction(DigestAlg, (SBCryptoProv.TElCustomCryptoProvider) null);
			try
			{
				Hash.Update(Buf, 0, (Buf != null) ? Buf.Length : 0);
				IssuerNameHash = Hash.Finish();
				// Reset clears the name bytes from the hash state, so the key hash covers only the
				// key blob.
				Hash.Reset();
				if (((KeyBlob != null) ? KeyBlob.Length : 0) > 0)
				{
					Hash.Update(KeyBlob, 0, (KeyBlob != null) ? KeyBlob.Length : 0);
					IssuerKeyHash = Hash.Finish();
				}
				else
				{
					IssuerKeyHash = SBUtils.__Global.EmptyBuffer;
				}
			}
			finally
			{
				Obj = Hash;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Hash = Obj as TElHashFunction;
			}
		}

		/// <summary>
		/// Same steps as the certificate overload, except that the issuer name comes from the
		/// PKCS#7 signer's Issuer, so no signer certificate is needed.
		/// </summary>
		internal static void GetOCSPCertID(TElPKCS7Issuer Signer, TElX509Certificate Issuer, int DigestAlg, ref byte[] IssuerNameHash, ref byte[] IssuerKeyHash)
		{
			TElHashFunction Hash;
			TElASN1ConstrainedTag CertIssuerNameTag;
			byte[] Buf = null;
			int CopiedLen;
			byte[] KeyBlob = null;
			object Obj;

			CertIssuerNameTag = new TElASN1ConstrainedTag();
			try
			{
				Signer.Issuer.SaveToTag(CertIssuerNameTag);
				CopiedLen = 0;
				CertIssuerNameTag.SaveToBuffer(ref Buf, ref CopiedLen);
				SBUtils.__Global.SetLength(ref Buf, CopiedLen);
				CertIssuerNameTag.SaveToBuffer(ref Buf, ref CopiedLen);
				SBUtils.__Global.SetLength(ref Buf, CopiedLen);
			}
			finally
			{
				Obj = CertIssuerNameTag;
				SBUtils.__Global.FreeAndNil(ref Obj);
				CertIssuerNameTag = Obj as TElASN1ConstrainedTag;
			}
			if (Issuer != null)
			{
				CopiedLen = 0;
				Issuer.GetPublicKeyBlob(ref KeyBlob, ref CopiedLen);
				SBUtils.__Global.SetLength(ref KeyBlob, CopiedLen);
				Issuer.GetPublicKeyBlob(ref KeyBlob, ref CopiedLen);
				SBUtils.__Global.SetLength(ref KeyBlob, CopiedLen);
			}
			else
			{
				SBUtils.__Global.SetLength(ref KeyBlob, 0);
			}
			Hash = new TElHashFunction(DigestAlg, (SBCryptoProv.TElCustomCryptoProvider) null);
			try
			{
				Hash.Update(Buf, 0, (Buf != null) ? Buf.Length : 0);
				IssuerNameHash = Hash.Finish();
				Hash.Reset();
				if (((KeyBlob != null) ? KeyBlob.Length : 0) > 0)
				{
					Hash.Update(KeyBlob, 0, (KeyBlob != null) ? KeyBlob.Length : 0);
					IssuerKeyHash = Hash.Finish();
				}
				else
				{
					IssuerKeyHash = SBUtils.__Global.EmptyBuffer;
				}
			}
			finally
			{
				Obj = Hash;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Hash = Obj as TElHashFunction;
			}
		}

		/// <summary>
		/// Shared state of AddRef and Release: the single manager instance and the number of
		/// callers holding it.
		/// </summary>
		internal static TElOCSPClientManager OCSPClientManager = null;
		internal static int OCSPClientManagerUseCount = 0;

	}

	[ StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto) ]
	public class Unit : __Global
	{
	}

}
