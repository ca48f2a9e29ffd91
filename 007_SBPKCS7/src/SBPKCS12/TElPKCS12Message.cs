/*
 * Reads and writes PKCS#12 containers. LoadFromBuffer parses the outer PFX sequence and passes the
 * authenticated-safe bytes through ProcessAuthenticatedSafe, ProcessSafeContents, ProcessSafeBags
 * and ProcessSafeBag to the per-bag parsers, which decrypt with password-derived keys along the
 * way. It then checks the MAC with ProcessMACData and attaches each parsed private key to the
 * certificate it belongs to. SaveToBuffer runs the reverse path: SaveAuthenticatedSafe emits one
 * PKCS#7 content per key, certificate and CRL, and SaveMACData authenticates the result. Every
 * parser shares the password, the certificate and CRL storages, and three parallel key lists that
 * must be appended together. Most buffer-producing calls use two passes: call once with an empty
 * buffer to learn the size, resize, then call again to fill it.
 */
using System;
using System.Runtime.InteropServices;

namespace SBPKCS12
{
	/// <summary>
	///  This class represents a stateful PKCS12 message, which can be used to create new PKCS12 messages or parse ones already existing.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)] 
	public class TElPKCS12Message : IDisposable
	{
		/// <summary>
		/// Algorithm identifier and its parameters from the DigestInfo of a loaded message's
		/// MacData, filled by ProcessMACData.
		/// </summary>
		private byte[] FDigestAlgorithm;
		private byte[] FDigestAlgorithmParams;
		/// <summary>
		/// MAC value read from a loaded MacData; ProcessMACData requires its recomputed HMAC to
		/// equal this in both length and bytes.
		/// </summary>
		private byte[] FDigest;
		/// <summary>
		/// Parallel lists: entry i of FPrivateKeys, FPrivateKeyParams and FPrivateKeyAlgorithms
		/// describes the same key, so every add must touch all three in the same order.
		/// LoadFromBuffer clears all three before parsing.
		/// </summary>
		private SBUtils.ArrayList FPrivateKeys;
		private SBUtils.ArrayList FPrivateKeyParams;
		private SBUtils.ArrayList FPrivateKeyAlgorithms;
		/// <summary>
		/// Salt read from a loaded MacData and fed to the MAC key derivation.
		/// </summary>
		private byte[] FSalt;
		/// <summary>
		/// Used both to decrypt while loading and to encrypt and compute the MAC while saving. A
		/// null value is treated as length zero wherever the code tests for an empty password.
		/// </summary>
		private string FPassword;
		/// <summary>
		/// Set by SaveToBuffer when it is only measuring. The Save*Bag methods then skip key
		/// derivation and encryption and return size estimates with 64 bytes of slack.
		/// </summary>
		private bool FEstimatingSize;
		/// <summary>
		/// Iteration count for PBE key derivation and for the MAC. It defaults to 2048 and is
		/// written into every saved salt/iteration block. ProcessMACData overwrites it when a
		/// loaded message carries MacData, using 1 when the iteration field is absent.
		/// </summary>
		private int FIterations;
		private SBCustomCertStorage.TElMemoryCertStorage FCertificates;
		private SBCRLStorage.TElMemoryCRLStorage FCRLs;
		/// <summary>
		/// Algorithm constants used on save for keys, certificates and CRLs. Each must have a PBE
		/// OID and be one of the five values GetKeyAndIVLengths accepts, or the matching bag writer
		/// fails with 7947 or 7948.
		/// </summary>
		private int FKeyEncryptionAlgorithm;
		private int FCertEncryptionAlgorithm;
		private int FCRLEncryptionAlgorithm;
		/// <summary>
		/// Source of salts on save; the constructor seeds it.
		/// </summary>
		private SBRandom.TElRandom FRandom;
		/// <summary>
		/// Counter written into local key id attributes. SaveToBuffer resets it, and
		/// SaveAuthenticatedSafe advances it once per certificate and once per CRL, so a
		/// certificate's key bag and cert bag carry the same id.
		/// </summary>
		private uint FLastKeyId;
		/// <summary>
		/// When true and the password is empty, the load paths try a second key variant in which
		/// the empty password still contributes its two terminating zero bytes.
		/// </summary>
		private bool FUseEmptyPasswordWorkaround;
		/// <summary>
		/// Assigned to each certificate created from a cert bag while loading.
		/// </summary>
		private SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;

		/// <summary>
		/// Parses the authenticated-safe bytes (the content of the outer data ContentInfo) as one
		/// SEQUENCE of ContentInfo SEQUENCEs. Each element is re-serialized, loaded as a PKCS#7
		/// message and passed to ProcessSafeContents. Processing stops at the first nonzero result,
		/// which is returned; an empty sequence yields 0.
		/// </summary>
		protected int ProcessAuthenticatedSafe(byte[] Buffer)
		{
			byte[] Buf = null;
			TElPKCS12Message _temp_this = this;
			SBASN1Tree.TElASN1ConstrainedTag Tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				// The whole buffer must parse and contain exactly one top-level element, the outer
				// SEQUENCE (tag 48).
				if (!Tag.LoadFromBuffer(Buffer))
					return 7937;
				if (Tag.Count != 1)
					return 7937;
				if (!Tag.GetField(0).IsConstrained || (Tag.GetField(0).TagId != 48))
					return 7942;
				SBASN1Tree.TElASN1ConstrainedTag Tag2 = Tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
				int result = 0;
				int _temp_result = 1;
				// This loop form recurs throughout the class. i starts at Count - 1, the guard
				// skips empty collections, i is then raised to Count, and the do-while runs i2
				// from 0 to Count - 1.
				int i = Tag2.Count - _temp_result;
				int i2 = 0;
				if (i2 <= i)
				{
					i += _temp_result;
					do
					{
						if (!Tag2.GetField(i2).IsConstrained || (Tag2.GetField(i2).TagId != 48))
							return 7942;
						int i3 = 0;
						SBPKCS7.TElPKCS7Message Mes = new SBPKCS7.TElPKCS7Message();
						try
						{
							// Two-pass serialization: the first SaveToBuffer into an empty buffer
							// reports the needed size in i3, the second fills the resized buffer,
							// and the final SetLength trims it to the written length.
							SBUtils.__Global.SetLength(ref Buf, i3);
							Tag2.GetField(i2).SaveToBuffer(ref Buf, ref i3);
							SBUtils.__Global.SetLength(ref Buf, i3);
							Tag2.GetField(i2).SaveToBuffer(ref Buf, ref i3);
							SBUtils.__Global.SetLength(ref Buf, i3);
							// A PKCS#7 load failure maps to the same code as a malformed element.
							if (Mes.LoadFromBuffer(Buf) != 0)
								return 7942;
							result = ProcessSafeContents(Mes);
						}
						finally
						{
							// The message is released in finally, so the early return above does
							// not leave it allocated.
							object _temp_object = (Mes);
							SBUtils.__Global.FreeAndNil(ref _temp_object);
							Mes = (_temp_object as SBPKCS7.TElPKCS7Message);
						}
						if (result != 0)
							break;
						i2++;
					} while (!(i2 == i));
				}
				return result;
			}
			finally
			{
				object _temp_object = (Tag);
				SBUtils.__Global.FreeAndNil(ref _temp_object);
				Tag = (_temp_object as SBASN1Tree.TElASN1ConstrainedTag);
				Buf = null;
			}
		}

		/// <summary>
		/// Reads MacData as SEQUENCE { SEQUENCE { algorithm identifier, OCTET STRING digest },
		/// OCTET STRING salt, optional INTEGER iterations } and stores the parts in the MAC fields
		/// and FIterations. It then recomputes an HMAC over Buffer and compares it with the stored
		/// digest. Buffer must be the same authenticated-safe bytes that ProcessAuthenticatedSafe
		/// parsed. Returns 0 on a match, 7953 when no key variant matches, and 7943 for any
		/// structural problem.
		/// </summary>
		protected int ProcessMACData(SBASN1Tree.TElASN1ConstrainedTag Tag, byte[] Buffer)
		{
			bool[] mptypes = null;
			byte[] Key = null;
			TElPKCS12Message _temp_this = this;
			// Two or three children are allowed because the iterations INTEGER is optional.
			if (((Tag.TagId != 48) || (Tag.Count < 2)) || (Tag.Count > 3))
				return 7943;
			if (!Tag.GetField(0).IsConstrained || (Tag.GetField(0).TagId != 48))
				return 7943;
			SBASN1Tree.TElASN1ConstrainedTag Tag2 = Tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
			if (Tag2.Count != 2)
				return 7943;
			if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(Tag2.GetField(0), ref FDigestAlgorithm, ref FDigestAlgorithmParams, false) != 0)
				return 7943;
			if (Tag2.GetField(1).IsConstrained || (Tag2.GetField(1).TagId != 4))
				return 7943;
			FDigest = (Tag2.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
			if (Tag.GetField(1).IsConstrained || (Tag.GetField(1).TagId != 4))
				return 7943;
			FSalt = (Tag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
			if (Tag.Count == 3)
			{
				if (Tag.GetField(2).IsConstrained || (Tag.GetField(2).TagId != 2))
					return 7943;
				// The loaded count replaces the configured one (or 1 when the field is absent),
				// and a later save on the same object uses it too.
				FIterations = __Global.BufToInt((Tag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content);
			}
			else
				FIterations = 1;
			try
			{
				// Key variants to try. Normally only false is tried. When the password is empty
				// and FUseEmptyPasswordWorkaround is on, false and then true are tried, so
				// DeriveKeyFromPassword sees the empty password first as no bytes at all and then
				// as its two terminating zero bytes.
				if ((FPassword == null ? 0 : (FPassword).Length) == 0 && FUseEmptyPasswordWorkaround)
				{
					SBUtils.__Global.SetLength(ref mptypes, 2);
					mptypes[0] = false;
					mptypes[1] = true;
				}
				else
				{
					SBUtils.__Global.SetLength(ref mptypes, 1);
					mptypes[0] = false;
				}
				// Stays 7953 unless some variant produces a matching digest.
				int result = 7953;
				int _temp_result = 1;
				int i = ((mptypes == null) ? 0 : System.Convert.ToInt32(mptypes.Length - _temp_result));
				int i2 = 0;
				if (i2 <= i)
				{
					i += _temp_result;
					do
					{
						// Id 3 with hash constant 28929, the SHA-1 branch of
						// DeriveKeyFromPassword, yields a 20-byte MAC key from the password, the
						// stored salt and the iteration count.
						Key = _temp_this.DeriveKeyFromPassword(FPassword, FSalt, 3, 28929, FIterations, 20, mptypes[i2]);
						SBHashFunction.TElHMACKeyMaterial tmpKey = new SBHashFunction.TElHMACKeyMaterial((SBCryptoProv.TElCustomCryptoProvider) null);
						tmpKey.Key = Key;
						// HMAC with hash constant 29441 over all of Buffer. The hash object and
						// key material are released before the comparison.
						SBHashFunction.TElHashFunction Hash = new SBHashFunction.TElHashFunction(29441, tmpKey);
						Hash.Update(Buffer, 0, ((Buffer == null) ? 0 : (Buffer).Length));
						byte[] D = Hash.Finish();
						object _temp_object = (Hash);
						SBUtils.__Global.FreeAndNil(ref _temp_object);
						Hash = (_temp_object as SBHashFunction.TElHashFunction);
						_temp_object = (tmpKey);
						SBUtils.__Global.FreeAndNil(ref _temp_object);
						tmpKey = (_temp_object as SBHashFunction.TElHMACKeyMaterial);
						// A match needs equal lengths and equal bytes. The first matching variant
						// ends the loop with 0.
						if (((D == null ? 0 : System.Convert.ToInt32((D).Length)) == (FDigest == null ? 0 : System.Convert.ToInt32((FDigest).Length))) && SBUtils.__Global.CompareMem(D, FDigest))
						{
							result = 0;
							break;
						}
						i2++;
					} while(!(i2 == i));
				}
				return result;
			}
			finally
			{
				Key = null;
				mptypes = null;
			}
		}

		/// <summary>
		/// Parses SafeContents bytes P as one SEQUENCE of SafeBag SEQUENCEs. P is either plain data
		/// content or decrypted EncryptedData content. Each bag goes to ProcessSafeBag, and
		/// processing stops at the first nonzero result, which is returned. A load or shape failure
		/// gives 7944.
		/// </summary>
		protected int ProcessSafeBags(byte[] P)
		{
			TElPKCS12Message _temp_this = this;
			SBASN1Tree.TElASN1ConstrainedTag Tag2 = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if (!Tag2.LoadFromBuffer(P))
					return 7944;
				if ((Tag2.Count != 1) || !Tag2.GetField(0).IsConstrained || (Tag2.GetField(0).TagId != 48))
					return 7944;
				SBASN1Tree.TElASN1ConstrainedTag Tag = Tag2.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
				int result = 0;
				int _temp_result = 1;
				int i = Tag.Count - _temp_result;
				int i2 = 0;
				if (i2 <= i)
				{
					i += _temp_result;
					do
					{
						if (!Tag.GetField(i2).IsConstrained || (Tag.GetField(i2).TagId != 48))
							return 7944;
						// Each bag writes into the storages or key lists directly, so bags
						// processed before a failing one stay added.
						result = _temp_this.ProcessSafeBag(Tag.GetField(i2) as SBASN1Tree.TElASN1ConstrainedTag);
						if (result != 0)
							break;
						i2++;
					} while(!(i2 == i));
				}
				return result;
			}
			finally
			{
				object _temp_object = (Tag2);
				SBUtils.__Global.FreeAndNil(ref _temp_object);
				Tag2 = (_temp_object as SBASN1Tree.TElASN1ConstrainedTag);
			}
		}

		/// <summary>
		/// Parses a serialized PrivateKeyInfo, SEQUENCE { INTEGER version, algorithm identifier,
		/// OCTET STRING key, optional attributes }. Through the ref arguments it returns the
		/// algorithm OID, the raw key octets and a copy of the algorithm parameters. Attributes are
		/// accepted but not read. Returns 7955 when the bytes do not parse, 7952 for a wrong shape,
		/// or the code from ProcessAlgorithmIdentifier.
		/// </summary>
		protected int ProcessPrivateKeyInfo(byte[] Buffer, ref byte[] Algorithm, ref byte[] PrivateKey, ref byte[] PrivateKeyParams)
		{
			byte[] X = null;
			int result = 7952;
			SBASN1Tree.TElASN1ConstrainedTag PrivateKeyInfoTag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if (!PrivateKeyInfoTag.LoadFromBuffer(Buffer))
					return 7955;
				if (PrivateKeyInfoTag.Count != 1)
					return result;
				if (!PrivateKeyInfoTag.GetField(0).IsConstrained || (PrivateKeyInfoTag.GetField(0).TagId != 48))
					return result;
				SBASN1Tree.TElASN1ConstrainedTag Tag = PrivateKeyInfoTag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
				if ((Tag.Count < 3) || (Tag.Count > 4))
					return result;
				if (Tag.GetField(0).IsConstrained || (Tag.GetField(0).TagId != 2))
					return result;
				// The version INTEGER must consist of exactly the single byte 0.
				if (!SBUtils.__Global.CompareContent((Tag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content, (SBUtils.TBufferTypeConst) '\0'))
					return result;
				result = SBPKCS7.__Global.ProcessAlgorithmIdentifier(Tag.GetField(1), ref Algorithm, ref X, false);
				if (result != 0)
					return result;
				if (Tag.GetField(2).IsConstrained || (Tag.GetField(2).TagId != 4))
				{
					result = 7952;
					return result;
				}
				// PrivateKey and PrivateKeyParams are assigned only after every check passes, so
				// on failure they keep the caller's previous values. Algorithm may already have
				// been set by ProcessAlgorithmIdentifier.
				PrivateKey = (Tag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content;
				PrivateKeyParams = SBUtils.__Global.CloneBuffer(X);
			}
			finally
			{
				X = null;
			}
			return 0;
		}

		/// <summary>
		/// Routes one ContentInfo from the authenticated safe by content type. Plain data goes
		/// straight to ProcessSafeBags, encrypted data is first decrypted by
		/// ProcessEncryptedSafeBags, and any other type gives 7944.
		/// </summary>
		protected int ProcessSafeContents(SBPKCS7.TElPKCS7Message Mes)
		{
			TElPKCS12Message _temp_this = this;
			if (Mes.ContentType == SBPKCS7.TSBPKCS7ContentType.ctData)
				return _temp_this.ProcessSafeBags(Mes.Data);
			else
				if (Mes.ContentType == SBPKCS7.TSBPKCS7ContentType.ctEncryptedData)
				return _temp_this.ProcessEncryptedSafeBags(Mes);
			else
				return 7944;
		}

		/// <summary>
		/// Parses a SafeBag as SEQUENCE { OID bag type, [0] value, optional attributes } and
		/// dispatches on the OID to the shrouded key, cert, key or CRL bag parser, passing the
		/// single constructed child of [0]. Bag attributes are not read. A bag with an unrecognised
		/// OID is skipped with 0, so an unknown bag type does not fail a load.
		/// </summary>
		protected int ProcessSafeBag(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			TElPKCS12Message _temp_this = this;
			if (Tag.TagId != 48)
				return 7945;
			if ((Tag.Count < 2) || (Tag.Count > 3))
				return 7945;
			// Field 0 must be a primitive OID (tag 6) and field 1 the constructed context tag [0]
			// (tag 160).
			if (Tag.GetField(0).IsConstrained || (Tag.GetField(0).TagId != 6))
				return 7945;
			if (!Tag.GetField(1).IsConstrained || (Tag.GetField(1).TagId != 160))
				return 7945;
			byte[] OID = (Tag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
			if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_PKCS8_SHROUDED_KEY_BAG))
			{
				// Every branch requires [0] to wrap exactly one constructed element; otherwise it
				// returns 7945.
				if (((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).Count != 1) || !(Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0).IsConstrained)
					return 7945;
				return _temp_this.ProcessShroudedKeyBag((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
			}
			else
				if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_CERT_BAG))
			{
				if (((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).Count != 1) || !(Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0).IsConstrained)
					return 7945;
				return _temp_this.ProcessCertBag((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
			}
			else
				if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_KEY_BAG))
			{
				if (((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).Count != 1) || !(Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0).IsConstrained)
					return 7945;
				return _temp_this.ProcessKeyBag((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
			}
			else
				if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_CRL_BAG))
			{
				if (((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).Count != 1) || !(Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0).IsConstrained)
					return 7945;
				return _temp_this.ProcessCRLBag((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
			}
			else
				return 0;
		}

		/// <summary>
		/// Decrypts an EncryptedPrivateKeyInfo, SEQUENCE { algorithm identifier, OCTET STRING
		/// ciphertext }, whose algorithm parameters are SEQUENCE { OCTET STRING salt, INTEGER
		/// iterations }. Key and IV come from FPassword. The plaintext is parsed by
		/// ProcessPrivateKeyInfo, and the key, its parameters and its OID are appended to the
		/// parallel lists. Returns 7947 for an unknown PBE OID, 7948 for unsupported sizes, 7955
		/// when no variant decrypts, and 7946 for structure errors.
		/// </summary>
		protected int ProcessShroudedKeyBag(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			byte[] OID = null, Key = null, X = null, PrivateKeyParams = null, TmpKey = null;
			bool[] ParamValue = null;
			TElPKCS12Message _temp_this = this;
			int result = 7946;
			bool Decrypted = false;
			if (Tag.TagId != 48)
				return result;
			if (Tag.Count != 2)
				return result;
			if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(Tag.GetField(0), ref OID, ref X, false) != 0)
				return result;
			// GetPBEAlgorithmByOID signals an unknown OID with 32767.
			int Algorithm = SBUtils.__Global.GetPBEAlgorithmByOID(OID);
			if (Algorithm == 32767)
				return 7947;
			int KeyLen = 0;
			int IVLen = 0;
			// Only the five constants accepted by GetKeyAndIVLengths pass. Their sizes drive the
			// derivation below; for example, 29187 gives a 24-byte key and an 8-byte IV.
			if (!_temp_this.GetKeyAndIVLengths(Algorithm, ref KeyLen, ref IVLen))
				return 7948;
			if (Tag.GetField(1).IsConstrained || (Tag.GetField(1).TagId != 4))
				return result;
			SBASN1Tree.TElASN1ConstrainedTag Params = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if (!Params.LoadFromBuffer(X))
					return result;
				if (Params.Count != 1)
					return result;
				if (!Params.GetField(0).IsConstrained || (Params.GetField(0).TagId != 48))
					return result;
				if ((Params.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).Count != 2)
					return result;
				if ((Params.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0).IsConstrained || ((Params.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0).TagId != 4) || (Params.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(1).IsConstrained || ((Params.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(1).TagId != 2))
					return result;
				byte[] Salt = ((Params.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
				// The salt and iteration count come from this bag's own parameters and leave
				// FIterations untouched.
				int Iterations = __Global.BufToInt(((Params.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content);
				// Same password-variant list as in ProcessMACData.
				if ((FPassword == null ? 0 : (FPassword).Length) == 0 && FUseEmptyPasswordWorkaround)
				{
					SBUtils.__Global.SetLength(ref ParamValue, 2);
					ParamValue[0] = false;
					ParamValue[1] = true;
				}
				else
				{
					SBUtils.__Global.SetLength(ref ParamValue, 1);
					ParamValue[0] = false;
				}
				result = 7955;
				int InSize = 0;
				int _temp_result = 1;
				int i = ((ParamValue == null) ? 0 : System.Convert.ToInt32(ParamValue.Length - _temp_result));
				int i2 = 0;
				if (i2 <= i)
				{
					i += _temp_result;
					do
					{
						// Id 1 derives the cipher key and Id 2 the IV from the same salt and
						// count. For the RC4 constants IVLen is 0, so TmpKey comes back empty and
						// is not passed to the cipher.
						Key = _temp_this.DeriveKeyFromPassword(FPassword, Salt, 1, 28929, Iterations, KeyLen, ParamValue[i2]);
						TmpKey = _temp_this.DeriveKeyFromPassword(FPassword, Salt, 2, 28929, Iterations, IVLen, ParamValue[i2]);
						InSize = (((Tag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content == null) ? 0 : System.Convert.ToInt32((Tag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content.Length));
						// The output buffer gets the ciphertext length, which bounds the plaintext
						// length. The decrypt call writes the real length back into InSize.
						SBUtils.__Global.SetLength(ref PrivateKeyParams, InSize);
						// Constants map to ciphers as in GetKeyAndIVLengths: 29187 to 3DES, 29188
						// and 29189 to RC2, and 29185 and 29186 to RC4.
						switch (Algorithm)
						{
							case 29187 :
								Decrypted = _temp_this.Decrypt3DES((Tag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content, ref PrivateKeyParams, ref InSize, Key, TmpKey);
								break;
							case 29188 :
							case 29189 :
								Decrypted = _temp_this.DecryptRC2((Tag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content, ref PrivateKeyParams, ref InSize, Key, TmpKey);
								break;
							case 29185 :
							case 29186 :
								Decrypted = _temp_this.DecryptRC4((Tag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content, ref PrivateKeyParams, ref InSize, Key);
								break;
							default :
								result = 7948;
								return result;
						}
						// Decrypted only means the cipher call did not throw. The plaintext's
						// structure is checked after the loop, so once a variant decrypts no later
						// variant is tried.
						if (Decrypted)
						{
							result = 0;
							break;
						}
						i2++;
					} while(!(i2 == i));
				}
				if (result == 0)
				{
					// The buffer is trimmed to the decrypted length before parsing. OID, Key and X
					// are then reused as outputs, so the parsed key algorithm OID replaces the PBE
					// OID.
					SBUtils.__Global.SetLength(ref PrivateKeyParams, InSize);
					result = _temp_this.ProcessPrivateKeyInfo(PrivateKeyParams, ref OID, ref Key, ref X);
					if (result == 0)
					{
						// These three adds keep the parallel lists aligned.
						FPrivateKeys.Add(Key);
						FPrivateKeyParams.Add(X);
						FPrivateKeyAlgorithms.Add(OID);
					}
				}
			}
			finally
			{
				// Runs on every exit from the try, including the early returns inside it.
				object _temp_object = (Params);
				SBUtils.__Global.FreeAndNil(ref _temp_object);
				Params = (_temp_object as SBASN1Tree.TElASN1ConstrainedTag);
				OID = null;
				Key = null;
				X = null;
				PrivateKeyParams = null;
				TmpKey = null;
				ParamValue = null;
			}
			return result;
		}

		/// <summary>
		/// Parses a CertBag, SEQUENCE { OID cert type, [0] { OCTET STRING certificate } }. Only the
		/// X.509 cert type is accepted (7951 otherwise); other structural errors give 7950. The
		/// certificate gets FCryptoProviderManager and is added to FCertificates.
		/// </summary>
		protected int ProcessCertBag(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			SBX509.TElX509Certificate Cert = null;
			int result = 7950;
			if ((Tag.TagId != 48) || (Tag.Count != 2))
				return result;
			if (Tag.GetField(0).IsConstrained || (Tag.GetField(0).TagId != 6))
				return result;
			if (!Tag.GetField(1).IsConstrained || (Tag.GetField(1).TagId != 160))
				return result;
			if (!SBUtils.__Global.CompareContent((Tag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content, __Global.SB_OID_CERT_TYPE_X509))
			{
				result = 7951;
				return result;
			}
			if ((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).Count != 1)
				return result;
			if ((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0).IsConstrained || ((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0).TagId != 4))
				return result;
			Cert = new SBX509.TElX509Certificate(null);
			Cert.CryptoProviderManager = FCryptoProviderManager;
			Cert.LoadFromBuffer((((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content));
			// The local certificate object is released right after it is handed to the storage.
			FCertificates.Add(Cert, true);
			object _temp_object = (Cert);
			SBUtils.__Global.FreeAndNil(ref _temp_object);
			Cert = (_temp_object as SBX509.TElX509Certificate);
			return 0;
		}

		/// <summary>
		/// Handles an unencrypted key bag. The bag value is already the PrivateKeyInfo SEQUENCE, so
		/// it is serialized back to bytes with the two-pass SaveToBuffer and parsed by
		/// ProcessPrivateKeyInfo. On success the results are appended to the three parallel lists.
		/// </summary>
		protected int ProcessKeyBag(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			byte[] Buffer = null, Alg = null, u = null, v = null;
			TElPKCS12Message _temp_this = this;
			try
			{
				int Size = 0;
				Tag.SaveToBuffer(ref Buffer, ref Size);
				SBUtils.__Global.SetLength(ref Buffer, Size);
				Tag.SaveToBuffer(ref Buffer, ref Size);
				SBUtils.__Global.SetLength(ref Buffer, Size);
				int result = _temp_this.ProcessPrivateKeyInfo(Buffer, ref Alg, ref u, ref v);
				if (result == 0)
				{
					FPrivateKeys.Add(u);
					FPrivateKeyParams.Add(v);
					FPrivateKeyAlgorithms.Add(Alg);
				}
				return result;
			}
			finally
			{
				Buffer = null;
				Alg = null;
				u = null;
				v = null;
			}
		}

		/// <summary>
		/// Parses a CRLBag, SEQUENCE { OID CRL type, [0] { OCTET STRING CRL } }. Only the X.509 CRL
		/// type is accepted (7958 otherwise); shape errors give 7957.
		/// </summary>
		protected int ProcessCRLBag(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			SBCRL.TElCertificateRevocationList CRL = null;
			byte[] X = null;
			int result = 7957;
			if (!Tag.CheckType(48, true))
				return result;
			if (Tag.Count != 2)
				return result;
			if (Tag.GetField(0).IsConstrained || (Tag.GetField(0).TagId != 6))
				return result;
			if (!Tag.GetField(1).IsConstrained || (Tag.GetField(1).TagId != 160))
				return result;
			if (!SBUtils.__Global.CompareContent((Tag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content, __Global.SB_OID_CRL_TYPE_X509))
			{
				result = 7958;
				return result;
			}
			if ((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).Count != 1)
				return result;
			if ((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0).IsConstrained || ((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0).TagId != 4))
				return result;
			X = ((Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
			CRL = new SBCRL.TElCertificateRevocationList(null);
			try
			{
				// A CRL that fails to load is skipped, and the method still returns 0.
				if (CRL.LoadFromBuffer(X) == 0)
					FCRLs.Add(CRL);
				return 0;
			}
			finally
			{
				object _temp_object = (CRL);
				SBUtils.__Global.FreeAndNil(ref _temp_object);
				CRL = (_temp_object as SBCRL.TElCertificateRevocationList);
			}
		}

		/// <summary>
		/// Decrypts the EncryptedData of a PKCS#7 message with a password-derived key and parses
		/// the plaintext as SafeContents via ProcessSafeBags. Salt and iteration count come from
		/// the content-encryption parameters through ProcessPBEAlgorithmParams. Failures before
		/// decryption keep their own codes (7947, 7949, 7948). After decryption, every nonzero
		/// result, including one from a bag inside, is reported as 7955.
		/// </summary>
		protected int ProcessEncryptedSafeBags(SBPKCS7.TElPKCS7Message Tag)
		{
			TElPKCS12Message _temp_this = this;
			byte[] Key = null, TmpKey = null, PrivateKey = null, P = null;
			int OutSize = 0, Iterations = 0;
			bool[] mptypes = null;
			int Algorithm = SBUtils.__Global.GetPBEAlgorithmByOID(Tag.EncryptedData.EncryptedContent.ContentEncryptionAlgorithm);
			if (Algorithm == 32767)
				return 7947;
			if (!__Global.ProcessPBEAlgorithmParams(Tag.EncryptedData.EncryptedContent.ContentEncryptionAlgorithmParams, ref P, ref Iterations))
				return 7949;
			int KeyLen = 0, IVLen = 0;
			if (!_temp_this.GetKeyAndIVLengths(Algorithm, ref KeyLen, ref IVLen))
				return 7948;
			try
			{
				if ((FPassword == null ? 0 : (FPassword).Length) == 0 && FUseEmptyPasswordWorkaround)
				{
					SBUtils.__Global.SetLength(ref mptypes, 2);
					mptypes[0] = false;
					mptypes[1] = true;
				}
				else
				{
					SBUtils.__Global.SetLength(ref mptypes, 1);
					mptypes[0] = false;
				}
				int result = 7955;
				int _temp_result = 1;
				int i = ((mptypes == null) ? 0 : System.Convert.ToInt32(mptypes.Length - _temp_result));
				int i2 = 0;
				if (i2 <= i)
				{
					i += _temp_result;
					do
					{
						// Id 1 for the key and Id 2 for the IV with hash constant 28929, the same
						// derivation as for shrouded key bags.
						Key = _temp_this.DeriveKeyFromPassword(FPassword, P, 1, 28929, Iterations, KeyLen, mptypes[i2]);
						TmpKey = _temp_this.DeriveKeyFromPassword(FPassword, P, 2, 28929, Iterations, IVLen, mptypes[i2]);
						// OutSize starts at the ciphertext length and is replaced by the plaintext
						// length on success.
						OutSize = ((Tag.EncryptedData.EncryptedContent.EncryptedContent == null) ? 0 : System.Convert.ToInt32((Tag.EncryptedData.EncryptedContent.EncryptedContent).Length));
						SBUtils.__Global.SetLength(ref PrivateKey, OutSize);
						// No default branch is needed, because GetKeyAndIVLengths above rejected
						// every constant these cases do not cover.
						switch (Algorithm)
						{
							case 29187 :
								if (_temp_this.Decrypt3DES(Tag.EncryptedData.EncryptedContent.EncryptedContent, ref PrivateKey, ref OutSize, Key, TmpKey))
									result = 0;
								break;
							case 29188 :
							case 29189 :
								if (_temp_this.DecryptRC2(Tag.EncryptedData.EncryptedContent.EncryptedContent, ref PrivateKey, ref OutSize, Key, TmpKey))
									result = 0;
								break;
							case 29185 :
							case 29186 :
								if (_temp_this.DecryptRC4(Tag.EncryptedData.EncryptedContent.EncryptedContent, ref PrivateKey, ref OutSize, Key))
									result = 0;
								break;
						}
						if (result == 0)
							break;
						i2++;
					} while(!(i2 == i));
				}
				if (result == 0)
				{
					SBUtils.__Global.SetLength(ref PrivateKey, OutSize);
					// Only the first decrypted variant is parsed; a structural failure there is
					// not retried with another variant.
					result = _temp_this.ProcessSafeBags(PrivateKey);
				}
				// Collapses any inner error into 7955.
				if (result != 0)
					result = 7955;
				return result;
			}
			finally
			{
				P = null;
				Key = null;
				TmpKey = null;
				PrivateKey = null;
				mptypes = null;
			}
		}

		/// <summary>
		/// Decrypts InBuffer with RC2 in CBC mode with PKCS#5 padding, using Key and IV, and writes
		/// the plaintext into OutBuffer with its length in OutSize. Callers size OutBuffer to the
		/// ciphertext length first. Any exception from the cipher is caught and reported as false.
		/// </summary>
		protected bool DecryptRC2(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key, byte[] IV)
		{
			SBSymmetricCrypto.TElRC2SymmetricCrypto Crypto = null;
			SBSymmetricCrypto.TElSymmetricKeyMaterial KeyMaterial = null;
			bool result = false;
			Crypto = new SBSymmetricCrypto.TElRC2SymmetricCrypto(SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC, null);
			KeyMaterial = new SBSymmetricCrypto.TElSymmetricKeyMaterial((SBCryptoProv.TElCustomCryptoProvider) null);
			try
			{
				Crypto.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpPKCS5;
				KeyMaterial.Key = Key;
				KeyMaterial.IV = IV;
				Crypto.KeyMaterial = KeyMaterial;
				Crypto.Decrypt(InBuffer, 0, ((InBuffer == null) ? 0 : System.Convert.ToInt32((InBuffer).Length)), ref OutBuffer, 0, ref OutSize);
				result = true;
			}
			catch
			{
			}
			// Cipher and key material are freed after the try/catch, on both outcomes.
			object _temp_object = (Crypto);
			SBUtils.__Global.FreeAndNil(ref _temp_object);
			Crypto = (_temp_object as SBSymmetricCrypto.TElRC2SymmetricCrypto);
			_temp_object = (KeyMaterial);
			SBUtils.__Global.FreeAndNil(ref _temp_object);
			KeyMaterial = (_temp_object as SBSymmetricCrypto.TElSymmetricKeyMaterial);
			return result;
		}

		/// <summary>
		/// Same as DecryptRC2 but with 3DES in CBC mode, selected by the constant that
		/// GetKeyAndIVLengths maps to a 24-byte key and an 8-byte IV.
		/// </summary>
		protected bool Decrypt3DES(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key, byte[] IV)
		{
			SBSymmetricCrypto.TEl3DESSymmetricCrypto Crypto = null;
			SBSymmetricCrypto.TElSymmetricKeyMaterial KeyMaterial = null;
			bool result = false;
			Crypto = new SBSymmetricCrypto.TEl3DESSymmetricCrypto(SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC, null);
			KeyMaterial = new SBSymmetricCrypto.TElSymmetricKeyMaterial((SBCryptoProv.TElCustomCryptoProvider) null);
			try
			{
				Crypto.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpPKCS5;
				KeyMaterial.Key = Key;
				KeyMaterial.IV = IV;
				Crypto.KeyMaterial = KeyMaterial;
				Crypto.Decrypt(InBuffer, 0, ((InBuffer == null) ? 0 : System.Convert.ToInt32((InBuffer).Length)), ref OutBuffer, 0, ref OutSize);
				result = true;
			}
			catch
			{
			}
			object _temp_object = (Crypto);
			SBUtils.__Global.FreeAndNil(ref _temp_object);
			Crypto = (_temp_object as SBSymmetricCrypto.TEl3DESSymmetricCrypto);
			_temp_object = (KeyMaterial);
			SBUtils.__Global.FreeAndNil(ref _temp_object);
			KeyMaterial = (_temp_object as SBSymmetricCrypto.TElSymmetricKeyMaterial);
			return result;
		}

		/// <summary>
		/// RC4 variant: a stream cipher in default mode with no padding and no IV, so the plaintext
		/// has the ciphertext's length. Exceptions give false.
		/// </summary>
		protected bool DecryptRC4(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key)
		{
			SBSymmetricCrypto.TElRC4SymmetricCrypto Crypto = null;
			SBSymmetricCrypto.TElSymmetricKeyMaterial KeyMaterial = null;
			bool result = false;
			Crypto = new SBSymmetricCrypto.TElRC4SymmetricCrypto(SBSymmetricCrypto.TSBSymmetricCryptoMode.cmDefault, null);
			KeyMaterial = new SBSymmetricCrypto.TElSymmetricKeyMaterial((SBCryptoProv.TElCustomCryptoProvider) null);
			try
			{
				Crypto.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpNone;
				KeyMaterial.Key = Key;
				Crypto.KeyMaterial = KeyMaterial;
				Crypto.Decrypt(InBuffer, 0, ((InBuffer == null) ? 0 : System.Convert.ToInt32((InBuffer).Length)), ref OutBuffer, 0, ref OutSize);
				result = true;
			}
			catch
			{
			}
			object _temp_object = (Crypto);
			SBUtils.__Global.FreeAndNil(ref _temp_object);
			Crypto = (_temp_object as SBSymmetricCrypto.TElRC4SymmetricCrypto);
			_temp_object = (KeyMaterial);
			SBUtils.__Global.FreeAndNil(ref _temp_object);
			KeyMaterial = (_temp_object as SBSymmetricCrypto.TElSymmetricKeyMaterial);
			return result;
		}

		/// <summary>
		/// Encrypts InBuffer with PKCS#5 padding using the cipher chosen by Algorithm (3DES, RC2 or
		/// RC4, by the same constants as the decrypt paths). The result goes into OutBuffer and its
		/// length into OutSize. The IV length serves as the block size for the size check. If
		/// OutSize is too small, it returns false and sets OutSize to the required size without
		/// encrypting. An unknown constant or a cipher exception also gives false.
		/// </summary>
		protected bool EncryptContent(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, int Algorithm, byte[] Key, byte[] IV)
		{
			SBSymmetricCrypto.TElSymmetricCrypto Crypto = null;
			SBSymmetricCrypto.TElSymmetricKeyMaterial KeyMaterial = null;
			bool result = false;
			int InSize = (InBuffer == null) ? 0 : System.Convert.ToInt32((InBuffer).Length);
			int BlockSize = (IV == null) ? 0 : System.Convert.ToInt32((IV).Length);
			// A block cipher needs room for a whole padding block. With InSize 100 and an 8-byte
			// IV the requirement is (100 / 8 + 1) * 8 = 104; with InSize 96 it is also 104,
			// because an exact multiple gets a full extra block. Callers allocate plaintext length
			// plus IVLen, which always covers this.
			if ((BlockSize != 0) && (OutSize < ((InSize / BlockSize + 1) * BlockSize)))
			{
				OutSize = (InSize / BlockSize + 1) * BlockSize;
				result = false;
				return result;
			}
			// Without an IV, as for the RC4 constants, the output needs only the input length.
			if ((BlockSize == 0) && (OutSize < InSize))
			{
				OutSize = InSize;
				result = false;
				return result;
			}
			switch (Algorithm)
			{
				case 29187 :
					Crypto = new SBSymmetricCrypto.TEl3DESSymmetricCrypto(SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC, null);
					break;
				case 29188 :
				case 29189 :
					Crypto = new SBSymmetricCrypto.TElRC2SymmetricCrypto(SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC, null);
					break;
				case 29185 :
				case 29186 :
					Crypto = new SBSymmetricCrypto.TElRC4SymmetricCrypto(SBSymmetricCrypto.TSBSymmetricCryptoMode.cmDefault, null);
					break;
				default :
					result = false;
					return result;
			}
			KeyMaterial = new SBSymmetricCrypto.TElSymmetricKeyMaterial((SBCryptoProv.TElCustomCryptoProvider) null);
			try
			{
				KeyMaterial.Key = Key;
				KeyMaterial.IV = IV;
				Crypto.KeyMaterial = KeyMaterial;
				Crypto.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpPKCS5;
				Crypto.Encrypt(InBuffer, 0, InSize, ref OutBuffer, 0, ref OutSize);
				result = true;
			}
			catch
			{
				result = false;
			}
			object _temp_object = (Crypto);
			SBUtils.__Global.FreeAndNil(ref _temp_object);
			Crypto = (_temp_object as SBSymmetricCrypto.TElSymmetricCrypto);
			_temp_object = (KeyMaterial);
			SBUtils.__Global.FreeAndNil(ref _temp_object);
			KeyMaterial = (_temp_object as SBSymmetricCrypto.TElSymmetricKeyMaterial);
			return result;
		}

		protected bool CheckPadding(byte[] Buffer, int StartIndex, int Size)
		{
			if (Size > 0)
			{
				int Padding = Buffer[StartIndex + Size - 1];
				if ((Padding <= Size) && (Padding != 0))
				{
					bool result = true;
					int _temp_result = 1;
					int i = (Padding - 1);
					int i2 = 0;
					if (i2 <= i)
					{
						i += _temp_result;
						do
						{
							if (Buffer[StartIndex + Size - 1 - i2] != (byte) (Padding))
							{
								result = false;
								break;
							}
							i2++;
						} while(!(i2 == i));
					}
					return result;
				}
				else
					return false;
			}
			else
				return true;
		}

		/// <summary>
		/// Maps a PBE algorithm constant to derived key and IV lengths in bytes: 29187 gives 24 and
		/// 8, 29185 gives 16 and 0, 29186 gives 5 and 0, 29188 gives 16 and 8, and 29189 gives 5
		/// and 8. Any other value returns false and leaves both outputs unchanged. The load and
		/// save paths both use it as the gate for supported algorithms.
		/// </summary>
		protected bool GetKeyAndIVLengths(int AlgId, ref int KeyLen, ref int IVLen)
		{
			bool result = true;
			switch (AlgId)
			{
				case 29187 :
					KeyLen = 24;
					IVLen = 8;
					break;
				case 29185 :
					KeyLen = 16;
					IVLen = 0;
					break;
				case 29186 :
					KeyLen = 5;
					IVLen = 0;
					break;
				case 29188 :
					KeyLen = 16;
					IVLen = 8;
					break;
				case 29189 :
					KeyLen = 5;
					IVLen = 8;
					break;
				default :
					result = false;
					break;
			}
			return result;
		}

		/// <summary>
		/// Decides whether a private key blob belongs to a certificate by decoding both and
		/// comparing public values. Public-key codes 0, 11 and 12 compare modulus and public
		/// exponent, code 4 compares P, Q, G and Y, and code 21 uses an EC key-material equality
		/// check. Any other code, a key that does not decode, or an exception in the EC branch
		/// yields false.
		/// </summary>
		protected bool KeyCorresponds(SBX509.TElX509Certificate Certificate, byte[] KeyBuffer)
		{
			byte[] N = null, E = null, KeyN = null, KeyE = null, KeyD = null, P = null, Q = null, G = null, Y = null, KeyP = null, KeyQ = null, KeyG = null, KeyY = null, KeyX = null;
			bool result = false;
			try
			{
				if ((Certificate.PublicKeyAlgorithm == 0) || (Certificate.PublicKeyAlgorithm == 11) || (Certificate.PublicKeyAlgorithm == 12))
				{
					int NSize = 0, ESize = 0;
					// Sizing pass: GetRSAParams with empty buffers reports the needed lengths, the
					// second call fills them, and the trims drop any slack.
					SBUtils.__Global.SetLength(ref N, NSize);
					SBUtils.__Global.SetLength(ref E, ESize);
					Certificate.GetRSAParams(ref N, ref NSize, ref E, ref ESize);
					SBUtils.__Global.SetLength(ref N, NSize);
					SBUtils.__Global.SetLength(ref E, ESize);
					Certificate.GetRSAParams(ref N, ref NSize, ref E, ref ESize);
					SBUtils.__Global.SetLength(ref N, NSize);
					SBUtils.__Global.SetLength(ref E, ESize);
					int KeyNSize = 0, KeyESize = 0, KeyDSize = 0;
					SBUtils.__Global.SetLength(ref KeyN, KeyNSize);
					SBUtils.__Global.SetLength(ref KeyE, KeyESize);
					SBUtils.__Global.SetLength(ref KeyD, KeyDSize);
					// The first DecodePrivateKey only learns sizes. Only the second call's result
					// decides whether the comparison runs.
					SBRSA.__Global.DecodePrivateKey(KeyBuffer, ref KeyN, ref KeyNSize, ref KeyE, ref KeyESize, ref KeyD, ref KeyDSize);
					SBUtils.__Global.SetLength(ref KeyN, KeyNSize);
					SBUtils.__Global.SetLength(ref KeyE, KeyESize);
					SBUtils.__Global.SetLength(ref KeyD, KeyDSize);
					if (SBRSA.__Global.DecodePrivateKey(KeyBuffer, ref KeyN, ref KeyNSize, ref KeyE, ref KeyESize, ref KeyD, ref KeyDSize))
					{
						SBUtils.__Global.SetLength(ref KeyN, KeyNSize);
						SBUtils.__Global.SetLength(ref KeyE, KeyESize);
						result = __Global.CompareLongIntMem(KeyN, N) && __Global.CompareLongIntMem(E, KeyE);
					}
				}
				else
					if (Certificate.PublicKeyAlgorithm == 4)
				{
					// Same two-pass pattern for the certificate's DSS parameters and then for the
					// decoded DSA key. X is decoded but does not take part in the comparison.
					int PSize = 0, QSize = 0, GSize = 0, YSize = 0;
					SBUtils.__Global.SetLength(ref P, PSize);
					SBUtils.__Global.SetLength(ref Q, QSize);
					SBUtils.__Global.SetLength(ref G, GSize);
					SBUtils.__Global.SetLength(ref Y, YSize);
					Certificate.GetDSSParams(ref P, ref PSize, ref Q, ref QSize, ref G, ref GSize, ref Y, ref YSize);
					SBUtils.__Global.SetLength(ref P, PSize);
					SBUtils.__Global.SetLength(ref Q, QSize);
					SBUtils.__Global.SetLength(ref G, GSize);
					SBUtils.__Global.SetLength(ref Y, YSize);
					Certificate.GetDSSParams(ref P, ref PSize, ref Q, ref QSize, ref G, ref GSize, ref Y, ref YSize);
					SBUtils.__Global.SetLength(ref P, PSize);
					SBUtils.__Global.SetLength(ref Q, QSize);
					SBUtils.__Global.SetLength(ref G, GSize);
					SBUtils.__Global.SetLength(ref Y, YSize);
					int px = 0, qx = 0, gx = 0, yx = 0, xx = 0;
					SBUtils.__Global.SetLength(ref KeyP, px);
					SBUtils.__Global.SetLength(ref KeyQ, qx);
					SBUtils.__Global.SetLength(ref KeyG, gx);
					SBUtils.__Global.SetLength(ref KeyY, yx);
					SBUtils.__Global.SetLength(ref KeyX, xx);
					SBDSA.__Global.DecodePrivateKey(KeyBuffer, KeyP, ref px, ref KeyQ, ref qx, ref KeyG, ref gx, ref KeyY, ref yx, ref KeyX, ref xx);
					SBUtils.__Global.SetLength(ref KeyP, px);
					SBUtils.__Global.SetLength(ref KeyQ, qx);
					SBUtils.__Global.SetLength(ref KeyG, gx);
					SBUtils.__Global.SetLength(ref KeyY, yx);
					SBUtils.__Global.SetLength(ref KeyX, xx);
					if (SBDSA.__Global.DecodePrivateKey(KeyBuffer, KeyP, ref px, ref KeyQ, ref qx, ref KeyG, ref gx, ref KeyY, ref yx, ref KeyX, ref xx))
					{
						SBUtils.__Global.SetLength(ref KeyP, px);
						SBUtils.__Global.SetLength(ref KeyQ, qx);
						SBUtils.__Global.SetLength(ref KeyG, gx);
						SBUtils.__Global.SetLength(ref KeyY, yx);
						result = __Global.CompareLongIntMem(P, KeyP) && __Global.CompareLongIntMem(Q, KeyQ) && __Global.CompareLongIntMem(G, KeyG) && __Global.CompareLongIntMem(Y, KeyY);
					}
				}
				else
					if (Certificate.PublicKeyAlgorithm == 21)
				{
					try
					{
						SBPublicKeyCrypto.TElECKeyMaterial keyMaterial = new SBPublicKeyCrypto.TElECKeyMaterial();
						try
						{
							// The key material takes the certificate's key material via Assign and
							// then loads the secret from KeyBuffer. Equals with true decides the
							// match.
							keyMaterial.Assign(Certificate.KeyMaterial);
							keyMaterial.LoadSecret(KeyBuffer, 0, ((KeyBuffer == null) ? 0 : System.Convert.ToInt32((KeyBuffer).Length)));
							result = keyMaterial.Equals(Certificate.KeyMaterial, true);
						}
						finally
						{
							object _temp_object = (keyMaterial);
							SBUtils.__Global.FreeAndNil(ref _temp_object);
							keyMaterial = (_temp_object as SBPublicKeyCrypto.TElECKeyMaterial);
						}
					}
					catch
					{
					}
				}
			}
			finally
			{
				N = null;
				E = null;
				KeyN = null;
				KeyE = null;
				KeyD = null;
				P = null;
				Q = null;
				G = null;
				Y = null;
				KeyP = null;
				KeyQ = null;
				KeyG = null;
				KeyY = null;
				KeyX = null;
			}
			return result;
		}

		/// <summary>
		/// Derives Size bytes from a password and salt by iterated hashing. The password
		/// (big-endian UTF-16 plus two zero bytes) and the salt are each repeated to a multiple of
		/// 64 bytes, and D is 64 copies of Id. Each round hashes D || I Iters times, appends the
		/// digest to the output and folds it back into every 64-byte block of I. Hash constant
		/// 28929 selects SHA-1 with 20-byte rounds and 28930 MD5 with 16-byte rounds; any other
		/// value returns an empty array.
		/// </summary>
		protected byte[] DeriveKeyFromPassword(string Password, byte[] Salt, byte Id, int HashAlgorithm, int Iters, int Size, bool UseEmptyPassBugWorkaround = false)
		{
			byte[] U = null, S = null, D = null, C = null, IS = null, B = null, A = null, PassU = null, Result = null;
			int i = 0, Pad = 0;
			try
			{
				// StrToWideStr then LittleEndianToBigEndianUnicode gives two bytes per character,
				// most significant first. For example, "ab" becomes 00 61 00 62, and appending two
				// zero bytes gives 6 bytes.
				PassU = SBUtils.__Global.LittleEndianToBigEndianUnicode(SBUtils.__Global.StrToWideStr(Password));
				int Size0 = ((PassU == null) ? 0 : System.Convert.ToInt32((PassU).Length));
				SBUtils.__Global.SetLength(ref PassU, Size0 + 2);
				PassU[Size0] = 0;
				PassU[Size0 + 1] = 0;
				// Block length in bytes, despite its name. Every padded input and the D and B
				// blocks are this long.
				int BitLen = 64;
				int u;
				if (HashAlgorithm == 28929)
					u = 20;
				else
					if (HashAlgorithm == 28930)
					u = 16;
				else
				{
					SBUtils.__Global.SetLength(ref Result, 0);
					return Result;
				}
				SBUtils.__Global.SetLength(ref D, BitLen);
				int _temp_i = (D == null) ? 0 : System.Convert.ToInt32(D.Length);
				for (int _temp_i2 = 0; _temp_i2 < _temp_i; _temp_i2++)
				{
					D[_temp_i2] = Id;
				}
				// Pad rounds the salt length up to a multiple of 64: an 8-byte salt gives 64, and
				// a 70-byte salt gives 128.
				Pad = (Salt == null ? 0 : (Salt).Length) / BitLen;
				if ((Salt == null ? 0 : (Salt).Length) % BitLen != 0)
					Pad++;
				Pad *= BitLen;
				if ((Salt == null ? 0 : (Salt).Length) > 0)
				{
					SBUtils.__Global.SetLength(ref S, Pad);
					i = 0;
					// Fills S with repeated copies of the salt, cutting the last copy short. An
					// 8-byte salt is copied eight times into 64 bytes; an empty salt leaves S
					// empty.
					while (true)
					{
						if (i >= Pad)
						{
							break;
						}
						if (Pad - i >= (Salt == null ? 0 : (Salt).Length))
							SBUtils.__Global.Move((System.Array) (Salt), 0, (System.Array) (S), i, (Salt == null ? 0 : (Salt).Length));
						else
							SBUtils.__Global.Move((System.Array) (Salt), 0, (System.Array) (S), i, Pad - i);
						i += (Salt == null ? 0 : (Salt).Length);
					}
				}
				else
					S = SBUtils.__Global.EmptyBuffer;
				// Same rounding for the encoded password. The 6 bytes of "ab" give Pad 64, filled
				// by ten full copies and a 4-byte partial copy.
				Pad = (PassU == null ? 0 : (PassU).Length) / BitLen;
				if ((PassU == null ? 0 : (PassU).Length) % BitLen != 0)
					Pad++;
				Pad *= BitLen;
				// An empty password contributes no block unless UseEmptyPassBugWorkaround is set.
				// In that case its two zero bytes are repeated into 64 zero bytes; this is the
				// second variant the load methods try.
				if (((Password == null ? 0 : (Password).Length) > 0) || UseEmptyPassBugWorkaround && ((PassU == null ? 0 : (PassU).Length) > 0))
				{
					SBUtils.__Global.SetLength(ref C, Pad);
					i = 0;
					while (true)
					{
						if (i >= Pad)
						{
							break;
						}
						if (Pad - i >= (PassU == null ? 0 : (PassU).Length))
							SBUtils.__Global.Move((System.Array) (PassU), 0, (System.Array) (C), i, (PassU == null ? 0 : (PassU).Length));
						else
							SBUtils.__Global.Move((System.Array) (PassU), 0, (System.Array) (C), i, Pad - i);
						i += (PassU == null ? 0 : (PassU).Length);
					}
				}
				else
					C = SBUtils.__Global.EmptyBuffer;
				// IS is the salt block followed by the password block, a multiple of 64 bytes that
				// each round updates in place.
				IS = (byte[]) ((SBUtils.TBufferTypeConst) (S) + (SBUtils.TBufferTypeConst) (C));
				// The number of rounds is Size / u rounded up. A 24-byte key with SHA-1 needs 2
				// rounds producing 40 bytes, which are later cut to 24.
				Pad = Size / u;
				if (Size % u != 0)
					Pad++;
				SBUtils.__Global.SetLength(ref Result, 0);
				SBMath.TLInt i1, i2, i3, ia, k;
				SBMath.__Global.LCreate(out i1);
				SBMath.__Global.LCreate(out i2);
				SBMath.__Global.LCreate(out i3);
				SBMath.__Global.LCreate(out ia);
				SBMath.__Global.LCreate(out k);
				// k is the modulus for the per-block addition below; it is built once and reused
				// by every round.
				SBMath.__Global.LShiftLeft(ref k, (uint) (BitLen >> 2));
				int _temp_Pad = Pad;
				int _temp_result = 1;
				int i4 = _temp_Pad;
				int i5 = _temp_result;
				if (i5 <= i4)
				{
					i4++;
					do
					{
						// Each round hashes D followed by the current IS; the hash helpers apply
						// Iters iterations.
						B = (byte[]) ((SBUtils.TBufferTypeConst) (D) + (SBUtils.TBufferTypeConst) (IS));
						if (HashAlgorithm == 28929)
							U = SBUtils.__Global.DigestToByteArray160(CalculateHashSHA1(B, ((B == null) ? 0 : System.Convert.ToInt32((B).Length)), Iters));
						else
							if (HashAlgorithm == 28930)
							U = SBUtils.__Global.DigestToByteArray128(CalculateHashMD5(B, ((B == null) ? 0 : System.Convert.ToInt32((B).Length)), Iters));
						else
							U = null;
						// B becomes U repeated to 64 bytes. With u = 20 the loop writes copies at
						// offsets 0, 20 and 40, and the next Move adds the first 4 bytes at 60.
						// With u = 16 four full copies fit and the remainder Move copies nothing.
						SBUtils.__Global.SetLength(ref B, BitLen);
						int _temp_i3 = ((BitLen / u) - _temp_result);
						int i6 = 0;
						if (i6 <= _temp_i3)
						{
							_temp_i3 += _temp_result;
							do
							{
								SBUtils.__Global.Move((System.Array) (U), 0, (System.Array) (B), i6 * u, u);
								i6++;
							} while(!(i6 == _temp_i3));
						}
						SBUtils.__Global.Move((System.Array) (U), 0, (System.Array) (B), (BitLen / u) * u, BitLen % u);
						// Each 64-byte block of IS is read as a big integer, added to B, reduced
						// modulo k and written back, so the next round hashes a changed input.
						int _temp_i4 = (((((S == null) ? 0 : (S).Length) + ((C == null) ? 0 : (C).Length)) / BitLen) - _temp_result);
						int i7 = 0;
						if (i7 <= _temp_i4)
						{
							_temp_i4 += _temp_result;
							do
							{
								SBUtils.__Global.SetLength(ref A, BitLen);
								SBUtils.__Global.Move((System.Array) (IS), i7 * BitLen, (System.Array) (A), 0, BitLen);
								SBUtils.__Global.PointerToLInt(ref i1, A, BitLen);
								SBUtils.__Global.PointerToLInt(ref i2, B, ((B == null) ? 0 : System.Convert.ToInt32((B).Length)));
								SBMath.__Global.LAdd(i1, i2, ref i3);
								SBMath.__Global.LAdd(i3, ia, ref i1);
								SBMath.__Global.LMod(i1, k, ref i2);
								int Len = BitLen;
								SBUtils.__Global.LIntToPointer(i2, ref A, ref Len);
								SBUtils.__Global.Move((System.Array) (A), 0, (System.Array) (IS), i7 * BitLen, BitLen);
								i7++;
							} while(!(i7 == _temp_i4));
						}
						// Appends this round's full digest; the trailing SetLength then cuts the
						// output to Size.
						SBUtils.__Global.SetLength(ref Result, ((Result == null) ? 0 : System.Convert.ToInt32((Result).Length)) + u);
						SBUtils.__Global.Move((System.Array) (U), 0, (System.Array) (Result), ((Result == null) ? 0 : System.Convert.ToInt32((Result).Length)) - u, u);
						i5++;
					} while(!(i5 == i4));
				}
				// A Size of 0 skips every round and returns an empty array, as for the IV requests
				// of the RC4 constants.
				SBUtils.__Global.SetLength(ref Result, Size);
				SBMath.__Global.LDestroy(ref i1);
				SBMath.__Global.LDestroy(ref i2);
				SBMath.__Global.LDestroy(ref i3);
				SBMath.__Global.LDestroy(ref ia);
				SBMath.__Global.LDestroy(ref k);
			}
			finally
			{
				U = null;
				S = null;
				D = null;
				C = null;
				IS = null;
				B = null;
				A = null;
				PassU = null;
			}
			return Result;
		}

		/// <summary>
		/// Hashes Buffer once and then rehashes the 20-byte digest Iterations - 1 more times, so
		/// Iterations 2048 means 2048 SHA-1 applications in total. An Iterations of 1 or less still
		/// hashes once.
		/// </summary>
		protected SBUtils.TMessageDigest160 CalculateHashSHA1(byte[] Buffer, int Size, int Iterations)
		{
			byte[] Result = SBUtils.__Global.DigestToByteArray160(SBSHA.__Global.HashSHA1(Buffer, Convert.ToUInt32(Size)));
			SBUtils.TMessageDigest160 Digest = default(SBUtils.TMessageDigest160);
			for (int _temp_i = Iterations - 2, i = 0; i <= _temp_i; i++)
			{
				Result = SBUtils.__Global.DigestToByteArray160(SBSHA.__Global.HashSHA1(Result, 20));
			}
			SBUtils.__Global.ByteArrayToDigest160(Result, 0, ref Digest);
			Result = null;
			return Digest;
		}

		/// <summary>
		/// MD5 counterpart of CalculateHashSHA1 over 16-byte digests, with the same counting rule.
		/// </summary>
		protected SBUtils.TMessageDigest128 CalculateHashMD5(byte[] Buffer, int Size, int Iterations)
		{
			byte[] Result = SBUtils.__Global.DigestToByteArray128(SBMD.__Global.HashMD5(Buffer, Convert.ToUInt32(Size)));
			SBUtils.TMessageDigest128 Digest = default(SBUtils.TMessageDigest128);
			for (int _temp_i = Iterations - 2, i = 0; i <= _temp_i; i++)
			{
				Result = SBUtils.__Global.DigestToByteArray128(SBMD.__Global.HashMD5(Result, 16));
			}
			SBUtils.__Global.ByteArrayToDigest128(Result, 0, ref Digest);
			Result = null;
			return Digest;
		}

		/// <summary>
		/// Builds the authenticated-safe ContentInfo into Tag as SEQUENCE { data OID, [0] { OCTET
		/// STRING } } and fills MAC through SaveMACData. The OCTET STRING holds a SEQUENCE whose
		/// elements are whole encoded PKCS#7 messages. Each certificate contributes an optional
		/// shrouded key bag followed by a cert bag, and each CRL then contributes one CRL bag.
		/// Returns the first nonzero code from a bag writer, otherwise 0.
		/// </summary>
		protected int SaveAuthenticatedSafe(SBASN1Tree.TElASN1ConstrainedTag Tag, SBASN1Tree.TElASN1ConstrainedTag MAC)
		{
			byte[] P = null, S = null;
			TElPKCS12Message _temp_this = this;
			Tag.TagId = 48;
			// The order of AddField calls fixes the element order: content type OID first, then
			// the [0] wrapper holding the OCTET STRING Tag2.
			SBASN1Tree.TElASN1SimpleTag Tag2 = (SBASN1Tree.TElASN1SimpleTag) (Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
			Tag2.TagId = 6;
			Tag2.Content = (byte[]) (SBPKCS7.__Global.SB_OID_PKCS7_DATA);
			SBASN1Tree.TElASN1ConstrainedTag TmpTag = (SBASN1Tree.TElASN1ConstrainedTag) (Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
			TmpTag.TagId = 160;
			Tag2 = (SBASN1Tree.TElASN1SimpleTag) (TmpTag.GetField(TmpTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
			Tag2.TagId = 4;
			SBASN1Tree.TElASN1ConstrainedTag Tag3 = new SBASN1Tree.TElASN1ConstrainedTag();
			// Tag3 collects the per-bag ContentInfos and is serialized into Tag2 at the end.
			Tag3.TagId = 48;
			SBASN1Tree.TElASN1SimpleTag BagTag = null;
			try
			{
				int _temp_result = 1;
				int i = FCertificates.Count - _temp_result;
				int i2 = 0;
				if (i2 <= i)
				{
					i += _temp_result;
					do
					{
						// A key bag is written only for a certificate whose private key exists and
						// is extractable, and not for public-key code 6. It precedes that
						// certificate's cert bag.
						if ((FCertificates[i2].PrivateKeyExists && FCertificates[i2].PrivateKeyExtractable) && (FCertificates[i2].PublicKeyAlgorithm != 6))
						{
							int Size = 0;
							SBUtils.__Global.SetLength(ref S, Size);
							// Sizing call: with an empty S the bag writer runs in estimate mode
							// and returns a size with 64 bytes of slack. The second call encrypts
							// for real and reports the actual length, and S is trimmed to it. Only
							// the second call's code is checked.
							_temp_this.SaveShroudedKeyBag(ref S, ref Size, FCertificates[i2]);
							SBUtils.__Global.SetLength(ref S, Size);
							int _temp_this_result = _temp_this.SaveShroudedKeyBag(ref S, ref Size, FCertificates[i2]);
							if (_temp_this_result != 0)
								return _temp_this_result;
							SBUtils.__Global.SetLength(ref S, Size);
							BagTag = (SBASN1Tree.TElASN1SimpleTag) (Tag3.GetField(Tag3.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
							// With WriteHeader false, the tag emits Content verbatim, so the
							// already encoded PKCS#7 message becomes an element without another
							// wrapper.
							BagTag.WriteHeader = false;
							BagTag.Content = SBUtils.__Global.CloneBuffer(S);
						}
						int Size2 = 0;
						SBUtils.__Global.SetLength(ref S, Size2);
						_temp_this.SaveCertBag(FCertificates[i2].CertificateBinary, ref S, ref Size2);
						SBUtils.__Global.SetLength(ref S, Size2);
						int _temp_this2_result = _temp_this.SaveCertBag(FCertificates[i2].CertificateBinary, ref S, ref Size2);
						if (_temp_this2_result != 0)
							return _temp_this2_result;
						SBUtils.__Global.SetLength(ref S, Size2);
						BagTag = (SBASN1Tree.TElASN1SimpleTag) (Tag3.GetField(Tag3.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
						BagTag.WriteHeader = false;
						BagTag.Content = SBUtils.__Global.CloneBuffer(S);
						// Advanced after both bags of this certificate so they share one id.
						// Unchecked arithmetic lets the counter wrap instead of throwing.
						unchecked
						{
							FLastKeyId++;
						}
						i2++;
					} while(!(i2 == i));
				}
				int _temp_result2 = 1;
				int i3 = FCRLs.Count - _temp_result2;
				int i4 = 0;
				if (i4 <= i3)
				{
					i3 += _temp_result2;
					do
					{
						int Size3 = 0;
						// The CRL is serialized into P with the two-pass pattern before being
						// wrapped in a CRL bag.
						FCRLs[i4].SaveToBuffer(ref P, ref Size3);
						SBUtils.__Global.SetLength(ref P, Size3);
						FCRLs[i4].SaveToBuffer(ref P, ref Size3);
						SBUtils.__Global.SetLength(ref P, Size3);
						Size3 = 0;
						SBUtils.__Global.SetLength(ref S, Size3);
						_temp_this.SaveCRLBag(P, ref S, ref Size3);
						SBUtils.__Global.SetLength(ref S, Size3);
						int _temp_this3_result = _temp_this.SaveCRLBag(P, ref S, ref Size3);
						if (_temp_this3_result != 0)
							return _temp_this3_result;
						SBUtils.__Global.SetLength(ref S, Size3);
						BagTag = (SBASN1Tree.TElASN1SimpleTag) (Tag3.GetField(Tag3.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
						BagTag.WriteHeader = false;
						BagTag.Content = SBUtils.__Global.CloneBuffer(S);
						// Also advanced per CRL, although CRL bags carry no key id attribute.
						unchecked
						{
							FLastKeyId++;
						}
						i4++;
					} while(!(i4 == i3));
				}
				int Size4 = 0;
				SBUtils.__Global.SetLength(ref S, Size4);
				Tag3.SaveToBuffer(ref S, ref Size4);
				SBUtils.__Global.SetLength(ref S, Size4);
				Tag3.SaveToBuffer(ref S, ref Size4);
				SBUtils.__Global.SetLength(ref S, Size4);
				// The serialized bag sequence becomes the OCTET STRING content, and exactly these
				// bytes are passed to SaveMACData, matching what ProcessMACData checks on load.
				Tag2.Content = SBUtils.__Global.CloneBuffer(S);
				_temp_this.SaveMACData(S, MAC);
				return 0;
			}
			finally
			{
				P = null;
				S = null;
			}
		}

		/// <summary>
		/// Writes one PKCS#7 data message whose content is a SafeContents SEQUENCE holding a single
		/// shrouded key bag for Cert's private key. The key goes into a PrivateKeyInfo with a local
		/// key id attribute and is encrypted with FKeyEncryptionAlgorithm under a key and IV
		/// derived from FPassword and a fresh 8-byte salt. The result is wrapped with the PBE
		/// algorithm identifier and the same attribute set. In estimate mode derivation and
		/// encryption are skipped and OutSize gets 64 extra bytes.
		/// </summary>
		protected int SaveShroudedKeyBag(ref byte[] OutBuffer, ref int OutSize, SBX509.TElX509Certificate Cert)
		{
			byte[] PrivateKey = null, Salt = null, Key = null, TmpKey = null, PublicKeyParams = null, EncryptedKey = null;
			int KeyLen = 0, IVLen = 0, Size = 0;
			TElPKCS12Message _temp_this = this;
			// An empty buffer means the caller only wants a size, as in the first of the two calls
			// from SaveAuthenticatedSafe.
			bool Estimate = (OutBuffer == null) || (OutBuffer.Length == 0) || FEstimatingSize;
			SBPKCS7.TElPKCS7Message Mes = null;
			int result;
			try
			{
				byte[] OID = SBUtils.__Global.GetOIDByPBEAlgorithm(FKeyEncryptionAlgorithm);
				// Returns 7947 when the configured constant has no PBE OID.
				if (((OID == null) ? 0 : (OID).Length) == 0)
					return 7947;
				SBASN1Tree.TElASN1ConstrainedTag MetaTag = new SBASN1Tree.TElASN1ConstrainedTag();
				MetaTag.TagId = 48;
				// MetaTag is the SafeContents SEQUENCE, and OuterTag1 is the SafeBag { OID, [0]
				// value, attributes }. TmpTag inside [0] is the EncryptedPrivateKeyInfo that later
				// receives the ciphertext.
				SBASN1Tree.TElASN1ConstrainedTag OuterTag1 = (SBASN1Tree.TElASN1ConstrainedTag) (MetaTag.GetField(MetaTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				OuterTag1.TagId = 48;
				SBASN1Tree.TElASN1SimpleTag Tag = (SBASN1Tree.TElASN1SimpleTag) (OuterTag1.GetField(OuterTag1.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				Tag.TagId = 6;
				Tag.Content = (byte[]) (__Global.SB_OID_PKCS8_SHROUDED_KEY_BAG);
				SBASN1Tree.TElASN1ConstrainedTag OuterTag2 = (SBASN1Tree.TElASN1ConstrainedTag) (OuterTag1.GetField(OuterTag1.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				OuterTag2.TagId = 160;
				SBASN1Tree.TElASN1ConstrainedTag TmpTag = (SBASN1Tree.TElASN1ConstrainedTag) (OuterTag2.GetField(OuterTag2.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				TmpTag.TagId = 48;
				SBASN1Tree.TElASN1ConstrainedTag TmpTag2 = (SBASN1Tree.TElASN1ConstrainedTag) (TmpTag.GetField(TmpTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				TmpTag2.TagId = 48;
				Tag = (SBASN1Tree.TElASN1SimpleTag) (TmpTag2.GetField(TmpTag2.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				Tag.TagId = 6;
				Tag.Content = OID;
				// TmpTag2 now points at the parameters child of the algorithm identifier, which
				// receives the salt and iteration count.
				TmpTag2 = (SBASN1Tree.TElASN1ConstrainedTag) (TmpTag2.GetField(TmpTag2.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				// Every call draws a new salt, so the sizing call and the real call use different
				// salts.
				Salt = FRandom.Generate(8);
				__Global.SavePBEAlgorithmParams(Salt, FIterations, TmpTag2);
				if (!_temp_this.GetKeyAndIVLengths(FKeyEncryptionAlgorithm, ref KeyLen, ref IVLen))
					return 7948;
				if (!Estimate)
				{
					Key = _temp_this.DeriveKeyFromPassword(FPassword, Salt, 1, 28929, FIterations, KeyLen, false);
					TmpKey = _temp_this.DeriveKeyFromPassword(FPassword, Salt, 2, 28929, FIterations, IVLen, false);
				}
				// Plain PrivateKeyInfo: INTEGER 0, the certificate's public-key algorithm
				// identifier, the secret key as an OCTET STRING, and [0] attributes.
				SBASN1Tree.TElASN1ConstrainedTag PrivKeyInfo = new SBASN1Tree.TElASN1ConstrainedTag();
				PrivKeyInfo.TagId = 48;
				Tag = (SBASN1Tree.TElASN1SimpleTag) (PrivKeyInfo.GetField(PrivKeyInfo.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				Tag.TagId = 2;
				Tag.Content = (byte[]) (SBUtils.__Global.GetByteArrayFromByte(0));
				SBASN1Tree.TElASN1ConstrainedTag TmpTag3 = (SBASN1Tree.TElASN1ConstrainedTag) (PrivKeyInfo.GetField(PrivKeyInfo.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				TmpTag3.TagId = 48;
				Cert.PublicKeyAlgorithmIdentifier.SaveToTag(TmpTag3);
				// DSA key material stores only X as an encoded INTEGER, and DH key material is
				// refused with 7951. Any other key material writes its own secret encoding through
				// a two-pass SaveSecret.
				if (Cert.KeyMaterial is SBPublicKeyCrypto.TElDSAKeyMaterial)
					PrivateKey = SBASN1.__Global.WriteInteger((Cert.KeyMaterial as SBPublicKeyCrypto.TElDSAKeyMaterial).X, 2);
				else
					if (Cert.KeyMaterial is SBPublicKeyCrypto.TElDHKeyMaterial)
					return 7951;
				else
				{
					int Size2 = 0;
					Cert.KeyMaterial.SaveSecret(ref PrivateKey, 0, ref Size2);
					SBUtils.__Global.SetLength(ref PrivateKey, Size2);
					Cert.KeyMaterial.SaveSecret(ref PrivateKey, 0, ref Size2);
					SBUtils.__Global.SetLength(ref PrivateKey, Size2);
				}
				Tag = (SBASN1Tree.TElASN1SimpleTag) (PrivKeyInfo.GetField(PrivKeyInfo.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				Tag.TagId = 4;
				Tag.Content = SBUtils.__Global.CloneBuffer(PrivateKey);
				TmpTag3 = (SBASN1Tree.TElASN1ConstrainedTag) (PrivKeyInfo.GetField(PrivKeyInfo.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				SBPKCS7Utils.TElPKCS7Attributes Attributes = new SBPKCS7Utils.TElPKCS7Attributes();
				Attributes.Count = 1;
				Attributes[0] = (byte[]) (__Global.SB_OID_LOCAL_KEY_ID);
				// The local key id is the current FLastKeyId as 4 big-endian bytes behind an OCTET
				// STRING header of tag 4 and length 4. The first id after SaveToBuffer resets the
				// counter is 01 00 00 01.
				PublicKeyParams = SBUtils.__Global.GetByteArrayFromDWordBE(FLastKeyId);
				Attributes.get_Values(0).Add((byte[]) ((SBUtils.TBufferTypeConst) ("\x04\x04") + (SBUtils.TBufferTypeConst) (PublicKeyParams)));
				// Written as a SET and then retagged [0] (160), which places it as the
				// PrivateKeyInfo attributes.
				SBPKCS7Utils.__Global.SaveAttributes(TmpTag3, Attributes, 49);
				TmpTag3.TagId = 160;
				Size = 0;
				SBUtils.__Global.SetLength(ref PublicKeyParams, Size);
				PrivKeyInfo.SaveToBuffer(ref PublicKeyParams, ref Size);
				SBUtils.__Global.SetLength(ref PublicKeyParams, Size);
				PrivKeyInfo.SaveToBuffer(ref PublicKeyParams, ref Size);
				SBUtils.__Global.SetLength(ref PublicKeyParams, Size);
				// Ciphertext room is plaintext length plus IVLen, which satisfies EncryptContent's
				// padding check. In estimate mode the buffer stays unencrypted at that length.
				SBUtils.__Global.SetLength(ref EncryptedKey, Size + IVLen);
				Size = ((EncryptedKey == null) ? 0 : System.Convert.ToInt32((EncryptedKey).Length));
				// Returns 7948 when encryption fails.
				if (!Estimate && !_temp_this.EncryptContent(PublicKeyParams, ref EncryptedKey, ref Size, FKeyEncryptionAlgorithm, Key, TmpKey))
					return 7948;
				SBUtils.__Global.SetLength(ref EncryptedKey, Size);
				Tag = (SBASN1Tree.TElASN1SimpleTag) (TmpTag.GetField(TmpTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				Tag.TagId = 4;
				Tag.Content = SBUtils.__Global.CloneBuffer(EncryptedKey);
				OuterTag2 = (SBASN1Tree.TElASN1ConstrainedTag) (OuterTag1.GetField(OuterTag1.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				// The same attribute set is repeated as the SafeBag attributes, so the bag and its
				// inner key carry the same id.
				SBPKCS7Utils.__Global.SaveAttributes(OuterTag2, Attributes, 49);
				Size = 0;
				SBUtils.__Global.SetLength(ref PublicKeyParams, Size);
				MetaTag.SaveToBuffer(ref PublicKeyParams, ref Size);
				SBUtils.__Global.SetLength(ref PublicKeyParams, Size);
				MetaTag.SaveToBuffer(ref PublicKeyParams, ref Size);
				SBUtils.__Global.SetLength(ref PublicKeyParams, Size);
				Mes = new SBPKCS7.TElPKCS7Message();
				try
				{
					Mes.ContentType = SBPKCS7.TSBPKCS7ContentType.ctData;
					Mes.Data = PublicKeyParams;
					// In the sizing call OutBuffer is empty and only OutSize matters;
					// SaveAuthenticatedSafe ignores that call's return code and checks only the
					// second call's.
					if (Mes.SaveToBuffer(ref OutBuffer, ref OutSize))
						result = 0;
					else
						result = 7948;
				}
				finally
				{
					object _temp_object = (Mes);
					SBUtils.__Global.FreeAndNil(ref _temp_object);
					Mes = (_temp_object as SBPKCS7.TElPKCS7Message);
				}
				// Adds 64 bytes of slack to the estimate; the real call then reports the exact
				// length.
				if (Estimate)
					OutSize += 64;
			}
			finally
			{
				PrivateKey = null;
				Salt = null;
				Key = null;
				TmpKey = null;
				PublicKeyParams = null;
				EncryptedKey = null;
			}
			return result;
		}

		/// <summary>
		/// Wraps CertBuffer in an X.509 cert bag with a local key id attribute and serializes it as
		/// a one-bag SafeContents. That SafeContents is encrypted under FCertEncryptionAlgorithm
		/// into a PKCS#7 EncryptedData message written to OutBuffer. The salt and FIterations go
		/// into the content-encryption parameters. In estimate mode the certificate bytes are not
		/// copied, nothing is encrypted, and 64 is added to OutSize.
		/// </summary>
		protected int SaveCertBag(byte[] CertBuffer, ref byte[] OutBuffer, ref int OutSize)
		{
			byte[] AlgOID = null, Salt = null, Key = null, TmpKey = null, TmpBuffer = null, PlainText = null, CipherText = null;
			TElPKCS12Message _temp_this = this;
			bool Estimate = (OutBuffer == null) || (OutBuffer.Length == 0) || FEstimatingSize;
			SBPKCS7.TElPKCS7Message Tag = null;
			int result;
			try
			{
				AlgOID = SBUtils.__Global.GetOIDByPBEAlgorithm(FCertEncryptionAlgorithm);
				if (((AlgOID == null) ? 0 : (AlgOID).Length) == 0)
					return 7947;
				SBASN1Tree.TElASN1ConstrainedTag MetaTag = new SBASN1Tree.TElASN1ConstrainedTag();
				MetaTag.TagId = 48;
				SBASN1Tree.TElASN1ConstrainedTag OuterTag = (SBASN1Tree.TElASN1ConstrainedTag) (MetaTag.GetField(MetaTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				OuterTag.TagId = 48;
				SBASN1Tree.TElASN1SimpleTag InnerTag = (SBASN1Tree.TElASN1SimpleTag) (OuterTag.GetField(OuterTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				InnerTag.TagId = 6;
				InnerTag.Content = (byte[]) (__Global.SB_OID_CERT_BAG);
				SBASN1Tree.TElASN1ConstrainedTag OuterTag2 = (SBASN1Tree.TElASN1ConstrainedTag) (OuterTag.GetField(OuterTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				OuterTag2.TagId = 160;
				// The attribute SET is added here as the third SafeBag element, before the [0]
				// value is filled in below, so the bag order is OID, [0], attributes.
				SBASN1Tree.TElASN1ConstrainedTag TmpTag = (SBASN1Tree.TElASN1ConstrainedTag) (OuterTag.GetField(OuterTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				SBPKCS7Utils.TElPKCS7Attributes Attributes = new SBPKCS7Utils.TElPKCS7Attributes();
				Attributes.Count = 1;
				Attributes[0] = (byte[]) (__Global.SB_OID_LOCAL_KEY_ID);
				TmpBuffer = SBUtils.__Global.GetByteArrayFromDWordBE(FLastKeyId);
				Attributes.get_Values(0).Add((byte[]) ((SBUtils.TBufferTypeConst) ("\x04\x04") + (SBUtils.TBufferTypeConst) (TmpBuffer)));
				SBPKCS7Utils.__Global.SaveAttributes(TmpTag, Attributes, 49);
				TmpTag.TagId = 49;
				// [0] receives the CertBag SEQUENCE { X.509 cert type OID, [0] { OCTET STRING
				// certificate } }.
				OuterTag2 = (SBASN1Tree.TElASN1ConstrainedTag) (OuterTag2.GetField(OuterTag2.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				OuterTag2.TagId = 48;
				InnerTag = (SBASN1Tree.TElASN1SimpleTag) (OuterTag2.GetField(OuterTag2.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				InnerTag.TagId = 6;
				InnerTag.Content = (byte[]) (__Global.SB_OID_CERT_TYPE_X509);
				OuterTag2 = (SBASN1Tree.TElASN1ConstrainedTag) (OuterTag2.GetField(OuterTag2.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				OuterTag2.TagId = 160;
				InnerTag = (SBASN1Tree.TElASN1SimpleTag) (OuterTag2.GetField(OuterTag2.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				InnerTag.TagId = 4;
				SBUtils.__Global.SetLength(ref TmpBuffer, ((CertBuffer == null) ? 0 : System.Convert.ToInt32((CertBuffer).Length)));
				// Only the length matters when sizing, so the copy is skipped in estimate mode.
				if (!Estimate)
					SBUtils.__Global.Move((System.Array) (CertBuffer), 0, (System.Array) (TmpBuffer), 0, ((CertBuffer == null) ? 0 : System.Convert.ToInt32((CertBuffer).Length)));
				InnerTag.Content = SBUtils.__Global.CloneBuffer(TmpBuffer);
				int Size = 0;
				SBUtils.__Global.SetLength(ref PlainText, Size);
				MetaTag.SaveToBuffer(ref PlainText, ref Size);
				SBUtils.__Global.SetLength(ref PlainText, Size);
				MetaTag.SaveToBuffer(ref PlainText, ref Size);
				SBUtils.__Global.SetLength(ref PlainText, Size);
				// A separate tag for the PBE parameters, serialized into TmpBuffer and stored as
				// the encryption algorithm parameters.
				TmpTag = new SBASN1Tree.TElASN1ConstrainedTag();
				Salt = FRandom.Generate(8);
				__Global.SavePBEAlgorithmParams(Salt, FIterations, TmpTag);
				Size = 0;
				SBUtils.__Global.SetLength(ref TmpBuffer, Size);
				TmpTag.SaveToBuffer(ref TmpBuffer, ref Size);
				SBUtils.__Global.SetLength(ref TmpBuffer, Size);
				TmpTag.SaveToBuffer(ref TmpBuffer, ref Size);
				SBUtils.__Global.SetLength(ref TmpBuffer, Size);
				int KeyLen = 0, IVLen = 0;
				if (!_temp_this.GetKeyAndIVLengths(FCertEncryptionAlgorithm, ref KeyLen, ref IVLen))
					return 7948;
				if (!Estimate)
				{
					Key = _temp_this.DeriveKeyFromPassword(FPassword, Salt, 1, 28929, FIterations, KeyLen, false);
					TmpKey = _temp_this.DeriveKeyFromPassword(FPassword, Salt, 2, 28929, FIterations, IVLen, false);
				}
				// Ciphertext room is plaintext plus IVLen. In estimate mode the unencrypted buffer
				// of this length is written instead, which keeps the estimate near the real size.
				Size = (((PlainText == null) ? 0 : (PlainText).Length) + IVLen);
				SBUtils.__Global.SetLength(ref CipherText, Size);
				if (!Estimate)
				{
					if (!_temp_this.EncryptContent(PlainText, ref CipherText, ref Size, FCertEncryptionAlgorithm, Key, TmpKey))
						return 7948;
					SBUtils.__Global.SetLength(ref CipherText, Size);
				}
				Tag = new SBPKCS7.TElPKCS7Message();
				try
				{
					// The EncryptedData's inner content type is data, and its algorithm OID and
					// parameters tell ProcessEncryptedSafeBags how to rebuild the key on load.
					Tag.ContentType = SBPKCS7.TSBPKCS7ContentType.ctEncryptedData;
					Tag.EncryptedData.EncryptedContent.ContentType = (byte[]) (SBPKCS7.__Global.SB_OID_PKCS7_DATA);
					Tag.EncryptedData.EncryptedContent.ContentEncryptionAlgorithm = AlgOID;
					Tag.EncryptedData.EncryptedContent.ContentEncryptionAlgorithmParams = TmpBuffer;
					Tag.EncryptedData.EncryptedContent.EncryptedContent = CipherText;
					if (Tag.SaveToBuffer(ref OutBuffer, ref OutSize))
						result = 0;
					else
						result = 7948;
				}
				finally
				{
					object _temp_object = (Tag);
					SBUtils.__Global.FreeAndNil(ref _temp_object);
					Tag = (_temp_object as SBPKCS7.TElPKCS7Message);
				}
				if (Estimate)
					OutSize += 64;
			}
			finally
			{
				AlgOID = null;
				Salt = null;
				Key = null;
				TmpKey = null;
				TmpBuffer = null;
				PlainText = null;
				CipherText = null;
			}
			return result;
		}

		/// <summary>
		/// Same as SaveCertBag but for a CRL. It writes an X.509 CRL bag without attributes,
		/// encrypted under FCRLEncryptionAlgorithm into an EncryptedData message, and behaves the
		/// same in estimate mode.
		/// </summary>
		protected int SaveCRLBag(byte[] CRLBuffer, ref byte[] OutBuffer, ref int OutSize)
		{
			byte[] AlgOID = null, Salt = null, Key = null, TmpKey = null, TmpBuffer = null, PlainText = null, CipherText = null;
			TElPKCS12Message _temp_this = this;
			bool Estimate = (OutBuffer == null) || (OutBuffer.Length == 0) || FEstimatingSize;
			SBPKCS7.TElPKCS7Message Tag = null;
			int result;
			try
			{
				AlgOID = SBUtils.__Global.GetOIDByPBEAlgorithm(FCRLEncryptionAlgorithm);
				if (((AlgOID == null) ? 0 : (AlgOID).Length) == 0)
					return 7947;
				SBASN1Tree.TElASN1ConstrainedTag MetaTag = new SBASN1Tree.TElASN1ConstrainedTag();
				MetaTag.TagId = 48;
				SBASN1Tree.TElASN1ConstrainedTag OuterTag = (SBASN1Tree.TElASN1ConstrainedTag) (MetaTag.GetField(MetaTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				OuterTag.TagId = 48;
				SBASN1Tree.TElASN1SimpleTag InnerTag = (SBASN1Tree.TElASN1SimpleTag) (OuterTag.GetField(OuterTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				InnerTag.TagId = 6;
				InnerTag.Content = (byte[]) (__Global.SB_OID_CRL_BAG);
				SBASN1Tree.TElASN1ConstrainedTag OuterTag2 = (SBASN1Tree.TElASN1ConstrainedTag) (OuterTag.GetField(OuterTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				OuterTag2.TagId = 160;
				OuterTag2 = (SBASN1Tree.TElASN1ConstrainedTag) (OuterTag2.GetField(OuterTag2.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				OuterTag2.TagId = 48;
				InnerTag = (SBASN1Tree.TElASN1SimpleTag) (OuterTag2.GetField(OuterTag2.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				InnerTag.TagId = 6;
				InnerTag.Content = (byte[]) (__Global.SB_OID_CRL_TYPE_X509);
				OuterTag2 = (SBASN1Tree.TElASN1ConstrainedTag) (OuterTag2.GetField(OuterTag2.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				OuterTag2.TagId = 160;
				InnerTag = (SBASN1Tree.TElASN1SimpleTag) (OuterTag2.GetField(OuterTag2.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				InnerTag.TagId = 4;
				SBUtils.__Global.SetLength(ref TmpBuffer, ((CRLBuffer == null) ? 0 : System.Convert.ToInt32((CRLBuffer).Length)));
				if (!Estimate)
					SBUtils.__Global.Move((System.Array) (CRLBuffer), 0, (System.Array) (TmpBuffer), 0, ((CRLBuffer == null) ? 0 : System.Convert.ToInt32((CRLBuffer).Length)));
				InnerTag.Content = SBUtils.__Global.CloneBuffer(TmpBuffer);
				int Size = 0;
				SBUtils.__Global.SetLength(ref PlainText, Size);
				MetaTag.SaveToBuffer(ref PlainText, ref Size);
				SBUtils.__Global.SetLength(ref PlainText, Size);
				MetaTag.SaveToBuffer(ref PlainText, ref Size);
				SBUtils.__Global.SetLength(ref PlainText, Size);
				SBASN1Tree.TElASN1ConstrainedTag TmpTag = new SBASN1Tree.TElASN1ConstrainedTag();
				Salt = FRandom.Generate(8);
				__Global.SavePBEAlgorithmParams(Salt, FIterations, TmpTag);
				Size = 0;
				SBUtils.__Global.SetLength(ref TmpBuffer, Size);
				TmpTag.SaveToBuffer(ref TmpBuffer, ref Size);
				SBUtils.__Global.SetLength(ref TmpBuffer, Size);
				TmpTag.SaveToBuffer(ref TmpBuffer, ref Size);
				SBUtils.__Global.SetLength(ref TmpBuffer, Size);
				int KeyLen = 0, IVLen = 0;
				if (!_temp_this.GetKeyAndIVLengths(FCRLEncryptionAlgorithm, ref KeyLen, ref IVLen))
					return 7948;
				if (!Estimate)
				{
					Key = _temp_this.DeriveKeyFromPassword(FPassword, Salt, 1, 28929, FIterations, KeyLen, false);
					TmpKey = _temp_this.DeriveKeyFromPassword(FPassword, Salt, 2, 28929, FIterations, IVLen, false);
				}
				Size = (((PlainText == null) ? 0 : (PlainText).Length) + IVLen);
				SBUtils.__Global.SetLength(ref CipherText, Size);
				if (!Estimate)
				{
					if (!_temp_this.EncryptContent(PlainText, ref CipherText, ref Size, FCRLEncryptionAlgorithm, Key, TmpKey))
						return 7948;
					SBUtils.__Global.SetLength(ref CipherText, Size);
				}
				Tag = new SBPKCS7.TElPKCS7Message();
				try
				{
					Tag.ContentType = SBPKCS7.TSBPKCS7ContentType.ctEncryptedData;
					Tag.EncryptedData.EncryptedContent.ContentType = (byte[]) (SBPKCS7.__Global.SB_OID_PKCS7_DATA);
					Tag.EncryptedData.EncryptedContent.ContentEncryptionAlgorithm = AlgOID;
					Tag.EncryptedData.EncryptedContent.ContentEncryptionAlgorithmParams = TmpBuffer;
					Tag.EncryptedData.EncryptedContent.EncryptedContent = CipherText;
					if (Tag.SaveToBuffer(ref OutBuffer, ref OutSize))
						result = 0;
					else
						result = 7948;
				}
				finally
				{
					object _temp_object = (Tag);
					SBUtils.__Global.FreeAndNil(ref _temp_object);
					Tag = (_temp_object as SBPKCS7.TElPKCS7Message);
				}
				if (Estimate)
					OutSize += 64;
			}
			finally
			{
				AlgOID = null;
				Salt = null;
				Key = null;
				TmpKey = null;
				TmpBuffer = null;
				PlainText = null;
				CipherText = null;
			}
			return result;
		}

		/// <summary>
		/// Fills Tag with MacData: SEQUENCE { DigestInfo { SHA-1 algorithm identifier, OCTET STRING
		/// HMAC }, OCTET STRING 20-byte random salt, INTEGER FIterations }. The HMAC uses hash
		/// constant 29441 over Buffer with a 20-byte key derived with Id 3. The field order mirrors
		/// what ProcessMACData reads, and the iteration count is always written. Always returns 0.
		/// </summary>
		protected int SaveMACData(byte[] Buffer, SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			byte[] S = null, Key = null, D = null, Params = null;
			TElPKCS12Message _temp_this = this;
			try
			{
				Tag.TagId = 48;
				SBASN1Tree.TElASN1ConstrainedTag MacTag = (SBASN1Tree.TElASN1ConstrainedTag) (Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				MacTag.TagId = 48;
				SBASN1Tree.TElASN1ConstrainedTag MacTag2 = (SBASN1Tree.TElASN1ConstrainedTag) (MacTag.GetField(MacTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				MacTag2.TagId = 48;
				SBUtils.__Global.SetLength(ref Params, 0);
				SBPKCS7.__Global.SaveAlgorithmIdentifier(MacTag2, SBConstants.__Global.SB_OID_SHA1.Data, Params, 0, true);
				// The digest tag is created before the salt and iteration tags so it lands inside
				// DigestInfo. Its content is set only after the HMAC is computed.
				SBASN1Tree.TElASN1SimpleTag DigestTag = (SBASN1Tree.TElASN1SimpleTag) (MacTag.GetField(MacTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				DigestTag.TagId = 4;
				S = FRandom.Generate(20);
				SBASN1Tree.TElASN1SimpleTag DataTag = (SBASN1Tree.TElASN1SimpleTag) (Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				DataTag.TagId = 4;
				DataTag.Content = SBUtils.__Global.CloneBuffer(S);
				DataTag = (SBASN1Tree.TElASN1SimpleTag) (Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				DataTag.TagId = 2;
				DataTag.Content = __Global.IntToBuf(FIterations);
				// Same derivation as on load (Id 3, constant 28929, 20 bytes), but without the
				// empty-password variant.
				Key = _temp_this.DeriveKeyFromPassword(FPassword, S, 3, 28929, FIterations, 20, false);
				SBHashFunction.TElHMACKeyMaterial tmpKey = new SBHashFunction.TElHMACKeyMaterial((SBCryptoProv.TElCustomCryptoProvider) null);
				tmpKey.Key = Key;
				SBHashFunction.TElHashFunction Hash = new SBHashFunction.TElHashFunction(29441, tmpKey);
				Hash.Update(Buffer, 0, ((Buffer == null) ? 0 : System.Convert.ToInt32((Buffer).Length)));
				D = Hash.Finish();
				object _temp_object = (Hash);
				SBUtils.__Global.FreeAndNil(ref _temp_object);
				Hash = (_temp_object as SBHashFunction.TElHashFunction);
				_temp_object = (tmpKey);
				SBUtils.__Global.FreeAndNil(ref _temp_object);
				tmpKey = (_temp_object as SBHashFunction.TElHMACKeyMaterial);
				DigestTag.Content = SBUtils.__Global.CloneBuffer(D);
				return 0;
			}
			finally
			{
				S = null;
				Key = null;
				D = null;
				Params = null;
			}
		}

		/// <summary>
		/// Rebuilds a full DSA private key blob, SEQUENCE { INTEGER 0, P, Q, G, Y, X }, from X and
		/// the domain parameters and public value of Certificate. X is an encoded INTEGER as stored
		/// from a PrivateKeyInfo. Returns false for a certificate whose public-key code is not 4,
		/// for an X that is not a single INTEGER, or for missing parameters. Otherwise it returns
		/// the result of SaveToBuffer, which uses the two-pass sizing convention.
		/// </summary>
		protected bool ComposeDSAPrivateKey(byte[] X, SBX509.TElX509Certificate Certificate, ref byte[] OutBuffer, ref int OutSize)
		{
			byte[] P = null, Q = null, G = null, Y = null, Key = null;
			SBASN1Tree.TElASN1ConstrainedTag MetaTag = null;
			SBASN1Tree.TElASN1SimpleTag Tag = null;
			bool result = false;
			if (Certificate.PublicKeyAlgorithm != 4)
				return result;
			try
			{
				MetaTag = new SBASN1Tree.TElASN1ConstrainedTag();
				MetaTag.LoadFromBuffer(X);
				if (MetaTag.Count != 1 || MetaTag.GetField(0).IsConstrained || (MetaTag.GetField(0).TagId != 2))
					return result;
				Key = SBUtils.__Global.CloneBuffer((MetaTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content);
				int PSize = 0;
				int QSize = 0;
				int GSize = 0;
				int YSize = 0;
				SBUtils.__Global.SetLength(ref P, PSize);
				SBUtils.__Global.SetLength(ref Q, QSize);
				SBUtils.__Global.SetLength(ref G, GSize);
				SBUtils.__Global.SetLength(ref Y, YSize);
				// Sizing pass; any zero length means the certificate has no usable DSS parameters.
				Certificate.GetDSSParams(ref P, ref PSize, ref Q, ref QSize, ref G, ref GSize, ref Y, ref YSize);
				if ((PSize <= 0) || (QSize <= 0) || (GSize <= 0) || (YSize <= 0))
					return result;
				SBUtils.__Global.SetLength(ref P, PSize);
				SBUtils.__Global.SetLength(ref Q, QSize);
				SBUtils.__Global.SetLength(ref G, GSize);
				SBUtils.__Global.SetLength(ref Y, YSize);
				Certificate.GetDSSParams(ref P, ref PSize, ref Q, ref QSize, ref G, ref GSize, ref Y, ref YSize);
				SBUtils.__Global.SetLength(ref P, PSize);
				SBUtils.__Global.SetLength(ref Q, QSize);
				SBUtils.__Global.SetLength(ref G, GSize);
				SBUtils.__Global.SetLength(ref Y, YSize);
				MetaTag = new SBASN1Tree.TElASN1ConstrainedTag();
				MetaTag.TagId = 48;
				Tag = (SBASN1Tree.TElASN1SimpleTag) (MetaTag.GetField(MetaTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				Tag.TagId = 2;
				Tag.Content = SBUtils.__Global.GetByteArrayFromByte(0);
				Tag = (SBASN1Tree.TElASN1SimpleTag) (MetaTag.GetField(MetaTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				Tag.TagId = 2;
				// A leading byte of 128 or more would read as negative in a DER INTEGER, so a zero
				// byte is prepended; for example, 9F 12 becomes 00 9F 12. The same is done below
				// for Q, G, Y and the key.
				if (P[0] >= 128)
				{
					SBUtils.__Global.SetLength(ref P, ((P == null) ? 0 : System.Convert.ToInt32((P).Length)) + 1);
					SBUtils.__Global.Move((System.Array) (P), 0, (System.Array) (P), 1, ((P == null) ? 0 : System.Convert.ToInt32((P).Length)) - 1);
					P[0] = 0;
				}
				Tag.Content = SBUtils.__Global.CloneBuffer(P);
				Tag = (SBASN1Tree.TElASN1SimpleTag) (MetaTag.GetField(MetaTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				Tag.TagId = 2;
				if (Q[0] >= 128)
				{
					SBUtils.__Global.SetLength(ref Q, ((Q == null) ? 0 : System.Convert.ToInt32((Q).Length)) + 1);
					SBUtils.__Global.Move((System.Array) (Q), 0, (System.Array) (Q), 1, ((Q == null) ? 0 : System.Convert.ToInt32((Q).Length)) - 1);
					Q[0] = 0;
				}
				Tag.Content = SBUtils.__Global.CloneBuffer(Q);
				Tag = (SBASN1Tree.TElASN1SimpleTag) (MetaTag.GetField(MetaTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				Tag.TagId = 2;
				if (G[0] >= 128)
				{
					SBUtils.__Global.SetLength(ref G, ((G == null) ? 0 : System.Convert.ToInt32((G).Length)) + 1);
					SBUtils.__Global.Move((System.Array) (G), 0, (System.Array) (G), 1, ((G == null) ? 0 : System.Convert.ToInt32((G).Length)) - 1);
					G[0] = 0;
				}
				Tag.Content = SBUtils.__Global.CloneBuffer(G);
				Tag = (SBASN1Tree.TElASN1SimpleTag) (MetaTag.GetField(MetaTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				Tag.TagId = 2;
				if (Y[0] >= 128)
				{
					SBUtils.__Global.SetLength(ref Y, ((Y == null) ? 0 : System.Convert.ToInt32((Y).Length)) + 1);
					SBUtils.__Global.Move((System.Array) (Y), 0, (System.Array) (Y), 1, ((Y == null) ? 0 : System.Convert.ToInt32((Y).Length)) - 1);
					Y[0] = 0;
				}
				Tag.Content = SBUtils.__Global.CloneBuffer(Y);
				Tag = (SBASN1Tree.TElASN1SimpleTag) (MetaTag.GetField(MetaTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				Tag.TagId = 2;
				if (Key[0] >= 128)
				{
					SBUtils.__Global.SetLength(ref Key, ((Key == null) ? 0 : System.Convert.ToInt32((Key).Length)) + 1);
					SBUtils.__Global.Move((System.Array) (Key), 0, (System.Array) (Key), 1, ((Key == null) ? 0 : System.Convert.ToInt32((Key).Length)) - 1);
					Key[0] = 0;
				}
				Tag.Content = SBUtils.__Global.CloneBuffer(Key);
				// LoadFromBuffer calls this twice, first with an empty buffer to learn OutSize and
				// then with a buffer of that size.
				result = MetaTag.SaveToBuffer(ref OutBuffer, ref OutSize);
			}
			finally
			{
				P = null;
				Q = null;
				G = null;
				Y = null;
				Key = null;
			}
			return result;
		}

		protected bool DecomposeDSAPrivateKey(byte[] KeyBlob, ref byte[] PrivateKey, ref int PrivateKeySize, ref byte[] Params, ref int ParamsSize)
		{
			byte[] P = null, Q = null, G = null, Y = null, X = null;
			int pl = 0, ql = 0, gl = 0, yl = 0, xl = 0;
			SBUtils.__Global.SetLength(ref P, pl);
			SBUtils.__Global.SetLength(ref Q, ql);
			SBUtils.__Global.SetLength(ref G, gl);
			SBUtils.__Global.SetLength(ref Y, yl);
			SBUtils.__Global.SetLength(ref X, xl);
			SBDSA.__Global.DecodePrivateKey(KeyBlob, P, ref pl, ref Q, ref ql, ref G, ref gl, ref Y, ref yl, ref X, ref xl);
			if ((pl <= 0) || (ql <= 0) || (gl <= 0) || (xl <= 0) || (yl <= 0))
				return false;
			SBUtils.__Global.SetLength(ref P, pl);
			SBUtils.__Global.SetLength(ref Q, ql);
			SBUtils.__Global.SetLength(ref G, gl);
			SBUtils.__Global.SetLength(ref Y, yl);
			SBUtils.__Global.SetLength(ref X, xl);
			bool result = SBDSA.__Global.DecodePrivateKey(KeyBlob, P, ref pl, ref Q, ref ql, ref G, ref gl, ref Y, ref yl, ref X, ref xl);
			if (!result)
				return result;
			SBUtils.__Global.SetLength(ref P, pl);
			SBUtils.__Global.SetLength(ref Q, ql);
			SBUtils.__Global.SetLength(ref G, gl);
			SBUtils.__Global.SetLength(ref Y, yl);
			SBUtils.__Global.SetLength(ref X, xl);
			SBASN1Tree.TElASN1ConstrainedTag K = new SBASN1Tree.TElASN1ConstrainedTag();
			K.TagId = 48;
			SBASN1Tree.TElASN1SimpleTag Tag = (SBASN1Tree.TElASN1SimpleTag) (K.GetField(K.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
			Tag.TagId = 2;
			if (P[0] >= 128)
			{
				SBUtils.__Global.SetLength(ref P, ((P == null) ? 0 : System.Convert.ToInt32((P).Length)) + 1);
				SBUtils.__Global.Move((System.Array) (P), 0, (System.Array) (P), 1, ((P == null) ? 0 : System.Convert.ToInt32((P).Length)) - 1);
				P[0] = 0;
			}
			Tag.Content = SBUtils.__Global.CloneBuffer(P);
			Tag = (SBASN1Tree.TElASN1SimpleTag) (K.GetField(K.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
			Tag.TagId = 2;
			if (Q[0] >= 128)
			{
				SBUtils.__Global.SetLength(ref Q, ((Q == null) ? 0 : System.Convert.ToInt32((Q).Length)) + 1);
				SBUtils.__Global.Move((System.Array) (Q), 0, (System.Array) (Q), 1, ((Q == null) ? 0 : System.Convert.ToInt32((Q).Length)) - 1);
				Q[0] = 0;
			}
			Tag.Content = SBUtils.__Global.CloneBuffer(Q);
			Tag = (SBASN1Tree.TElASN1SimpleTag) (K.GetField(K.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
			Tag.TagId = 2;
			if (G[0] >= 128)
			{
				SBUtils.__Global.SetLength(ref G, ((G == null) ? 0 : System.Convert.ToInt32((G).Length)) + 1);
				SBUtils.__Global.Move((System.Array) (G), 0, (System.Array) (G), 1, ((G == null) ? 0 : System.Convert.ToInt32((G).Length)) - 1);
				G[0] = 0;
			}
			Tag.Content = SBUtils.__Global.CloneBuffer(G);
			Tag = new SBASN1Tree.TElASN1SimpleTag();
			Tag.TagId = 2;
			if (X[0] >= 128)
			{
				SBUtils.__Global.SetLength(ref X, ((X == null) ? 0 : System.Convert.ToInt32((X).Length)) + 1);
				SBUtils.__Global.Move((System.Array) (X), 0, (System.Array) (X), 1, ((X == null) ? 0 : System.Convert.ToInt32((X).Length)) - 1);
				X[0] = 0;
			}
			Tag.Content = SBUtils.__Global.CloneBuffer(X);
			result = K.SaveToBuffer(ref Params, ref ParamsSize);
			result = Tag.SaveToBuffer(ref PrivateKey, ref PrivateKeySize) && result;
			return result;
		}

		protected string GetPassword()
		{return FPassword;}

		protected void SetPassword(string Value)
		{FPassword = Value;}

		/// <summary>
		/// Creates empty key lists and storages, seeds the random generator and sets the save
		/// defaults. Keys use 29187 (3DES), certificates and CRLs use 29189 (RC2), the iteration
		/// count is 2048, and the empty-password variant is enabled.
		/// </summary>
		public TElPKCS12Message()
			: base()
		{
			FPrivateKeys = new SBUtils.ArrayList();
			FPrivateKeyParams = new SBUtils.ArrayList();
			FPrivateKeyAlgorithms = new SBUtils.ArrayList();
			FCertificates = new SBCustomCertStorage.TElMemoryCertStorage(null);
			FCRLs = new SBCRLStorage.TElMemoryCRLStorage();
			FRandom = new SBRandom.TElRandom();
			// The seed is 16 bytes: the tick count in bytes 0 to 3, the OLE date value in bytes 4
			// to 11, and the tick count again in bytes 12 to 15.
			uint T = (uint) (Environment.TickCount);
			double DT = DateTime.Now.ToOADate();
			byte[] Buf = new byte[16];
			SBUtils.__Global.Move((System.Array) (BitConverter.GetBytes(T)), 0, (System.Array) (Buf), 0, 4);
			SBUtils.__Global.Move((System.Array) (BitConverter.GetBytes(DT)), 0, (System.Array) (Buf), 4, 8);
			SBUtils.__Global.Move((System.Array) (BitConverter.GetBytes(T)), 0, (System.Array) (Buf), 12, 4);
			FRandom.Randomize(Buf);
			FDisposed = false;
			FUseEmptyPasswordWorkaround = true;
			FCertEncryptionAlgorithm = 29189;
			FCRLEncryptionAlgorithm = 29189;
			FKeyEncryptionAlgorithm = 29187;
			FIterations = 2048;
			FCryptoProviderManager = null;
		}

		private bool FDisposed;

		/// <summary>
		/// Frees the storages, key lists and random generator and drops the MAC fields. FDisposed
		/// makes a second call do nothing.
		/// </summary>
		public virtual void Dispose()
		{
			if (!FDisposed)
			{
				object _temp_object = (FCertificates);
				SBUtils.__Global.FreeAndNil(ref _temp_object);
				FCertificates = (_temp_object as SBCustomCertStorage.TElMemoryCertStorage);
				_temp_object = (FCRLs);
				SBUtils.__Global.FreeAndNil(ref _temp_object);
				FCRLs = (_temp_object as SBCRLStorage.TElMemoryCRLStorage);
				_temp_object = (FPrivateKeys);
				SBUtils.__Global.FreeAndNil(ref _temp_object);
				FPrivateKeys = (_temp_object as SBUtils.ArrayList);
				_temp_object = (FPrivateKeyParams);
				SBUtils.__Global.FreeAndNil(ref _temp_object);
				FPrivateKeyParams = (_temp_object as SBUtils.ArrayList);
				_temp_object = (FPrivateKeyAlgorithms);
				SBUtils.__Global.FreeAndNil(ref _temp_object);
				FPrivateKeyAlgorithms = (_temp_object as SBUtils.ArrayList);
				_temp_object = (FRandom);
				SBUtils.__Global.FreeAndNil(ref _temp_object);
				FRandom = (_temp_object as SBRandom.TElRandom);
				FDigestAlgorithm = null;
				FDigestAlgorithmParams = null;
				FDigest = null;
				FSalt = null;
				FDigestAlgorithm = null;
				FDigestAlgorithmParams = null;
				FDigest = null;
				FSalt = null;
				FDisposed = true;
			}
		}


		/// <summary>
		/// Loads the PKCS12 message from the provided buffer.
		/// <param name="Buffer">
		/// Binary buffer containing the PKCS12 message to load.
		/// </param>
		/// </summary>
		public int LoadFromBuffer(byte[] Buffer)
		{
			// Parses a PFX as SEQUENCE { INTEGER 3, ContentInfo of type data, optional MacData }.
			// The ContentInfo content goes through ProcessAuthenticatedSafe, and MacData goes
			// through ProcessMACData over the same bytes. Finally each certificate is paired with
			// its private key. Returns 0 or the first error code.
			byte[] Buf = null, Key = null, NewKey = null;
			TElPKCS12Message _temp_this = this;
			SBUtils.__Global.CheckLicenseKey();
			while (true)
			{
				// Previous contents are discarded first, so after a failed load only what was
				// parsed before the failure remains.
				if (FCertificates.Count <= 0)
				{
					break;
				}
				FCertificates.Remove(0);
			}
			FCRLs.Clear();
			FPrivateKeys.Clear();
			FPrivateKeyParams.Clear();
			FPrivateKeyAlgorithms.Clear();
			SBASN1Tree.TElASN1ConstrainedTag MetaTag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				// LoadFromBufferSingle returns -1 when the buffer does not parse.
				int Code = MetaTag.LoadFromBufferSingle(Buffer);
				if (Code == -1)
					return 7937;
				if (MetaTag.Count != 1)
					return 7938;
				if (!MetaTag.GetField(0).IsConstrained || (MetaTag.GetField(0).TagId != 48))
					return 7939;
				SBASN1Tree.TElASN1ConstrainedTag Tag = MetaTag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
				if ((Tag.Count > 3) || (Tag.Count < 2))
					return 7939;
				if (Tag.GetField(0).IsConstrained || (Tag.GetField(0).TagId != 2))
					return 7939;
				SBASN1Tree.TElASN1SimpleTag VTag = Tag.GetField(0) as SBASN1Tree.TElASN1SimpleTag;
				// The version INTEGER must be exactly the single byte 3.
				if (!SBUtils.__Global.CompareContent(VTag.Content, (SBUtils.TBufferTypeConst) '\x03'))
					return 7940;
				if (!Tag.GetField(1).IsConstrained || (Tag.GetField(1).TagId != 48))
					return 7939;
				int Size = 0;
				SBUtils.__Global.SetLength(ref Buf, Size);
				// Sizing call. ProcessContentInfo returns the content bytes in Buf and the content
				// type OID in Key, and only the second call's result is checked.
				SBPKCS7.__Global.ProcessContentInfo(Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag, ref Buf, ref Size, ref Key);
				SBUtils.__Global.SetLength(ref Buf, Size);
				if (!SBPKCS7.__Global.ProcessContentInfo(Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag, ref Buf, ref Size, ref Key))
					return 7941;
				if (!SBUtils.__Global.CompareContent(Key, SBPKCS7.__Global.SB_OID_PKCS7_DATA))
					return 7941;
				SBUtils.__Global.SetLength(ref Buf, Size);
				// Bags are parsed and stored before the MAC is checked, so a MAC mismatch returns
				// an error with certificates, CRLs and keys already in place.
				Code = _temp_this.ProcessAuthenticatedSafe(Buf);
				if (Code != 0)
					return Code;
				if (Tag.Count == 3)
				{
					if (!Tag.GetField(2).IsConstrained)
						return 7939;
					Code = _temp_this.ProcessMACData(Tag.GetField(2) as SBASN1Tree.TElASN1ConstrainedTag, Buf);
					if (Code != 0)
						return Code;
				}
				// Pairing: for each certificate, the keys are tried in list order and the first
				// one KeyCorresponds accepts is loaded into it. Nothing removes a key from the
				// list, so one key can be attached to several certificates.
				int _temp_result = FCertificates.Count - 1;
				int _temp_result2 = 1;
				int i = _temp_result;
				int i2 = 0;
				if (i2 <= i)
				{
					i += _temp_result2;
					do
					{
						int _temp_result3 = FPrivateKeys.Count - _temp_result2;
						int i3 = 0;
						if (i3 <= _temp_result3)
						{
							_temp_result3 += _temp_result2;
							do
							{
								bool result = _temp_this.KeyCorresponds(FCertificates[i2], FPrivateKeys[i3] as byte[]);
								if (result)
								{
									FCertificates[i2].LoadKeyFromBuffer(FPrivateKeys[i3] as byte[]);
									break;
								}
								// For a DSA certificate, a key that did not match as is gets
								// wrapped with the certificate's parameters by
								// ComposeDSAPrivateKey. That call does not compare the key with
								// the certificate, so its success alone loads the key and ends the
								// search.
								if (!result && (FCertificates[i2].PublicKeyAlgorithm == 4))
								{
									Size = 0;
									SBUtils.__Global.SetLength(ref NewKey, Size);
									_temp_this.ComposeDSAPrivateKey(FPrivateKeys[i3] as byte[], FCertificates[i2], ref NewKey, ref Size);
									SBUtils.__Global.SetLength(ref NewKey, Size);
									result = _temp_this.ComposeDSAPrivateKey(FPrivateKeys[i3] as byte[], FCertificates[i2], ref NewKey, ref Size);
									if (result)
									{
										SBUtils.__Global.SetLength(ref NewKey, Size);
										FCertificates[i2].LoadKeyFromBuffer(NewKey);
										break;
									}
								}
								i3++;
							} while(!(i3 == _temp_result3));
						}
						i2++;
					} while(!(i2 == i));
				}
				return 0;
			}
			finally
			{
				Buf = null;
				Key = null;
				NewKey = null;
			}
		}

		/// <summary>
		/// Saves the PKCS12 message to a buffer.
		/// <param name="Buffer">
		/// Binary buffer to save the created PKCS12 message to.
		/// </param>
		/// </summary>
		public int SaveToBuffer(out byte[] Buffer)
		{
			// Calls the sized overload with a null buffer, which is an estimate-only pass. If that
			// returns 7956, the buffer is sized to the reported Size, the whole save runs again
			// with real encryption, and the buffer is trimmed to the written length. Any other
			// code, including 0, is returned as is.
			Buffer = null;
			TElPKCS12Message _temp_this = this;
			int Size = 0;
			int Code = _temp_this.SaveToBuffer(ref Buffer, ref Size);
			if (Code == 7956)
			{
				SBUtils.__Global.SetLength(ref Buffer, Size);
				Code = _temp_this.SaveToBuffer(ref Buffer, ref Size);
				SBUtils.__Global.SetLength(ref Buffer, Size);
			}
			return Code;
		}

		/// <summary>
		/// Saves the PKCS12 message to a buffer.
		/// <param name="Buffer">
		/// The buffer to save the PKCS12 message to.
		/// </param>
		/// <param name="Size">
		/// The size of the saved buffer. If Buffer is nil or size is 0, the method
		///   only estimates the required length, and saves the required size to Size.
		/// </param>
		/// </summary>
		public int SaveToBuffer(ref byte[] Buffer, ref int Size)
		{
			// A null Buffer or a zero Size puts the whole save into estimate mode, so no key
			// derivation or encryption is done and Size includes each bag's 64 bytes of slack.
			TElPKCS12Message _temp_this = this;
			FEstimatingSize = (Buffer == null) || (Size == 0);
			// The key id counter restarts at 01 00 00 01 for every save, so repeated saves number
			// their bags the same way.
			FLastKeyId = 16777217;
			SBASN1Tree.TElASN1ConstrainedTag Tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				// PFX layout: SEQUENCE { INTEGER 3, authenticated-safe ContentInfo (Tag2), MacData
				// (Tag3) }. Both children are added before SaveAuthenticatedSafe fills them, which
				// fixes their order.
				Tag.TagId = 48;
				SBASN1Tree.TElASN1SimpleTag VTag = (SBASN1Tree.TElASN1SimpleTag) (Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				VTag.Content = SBUtils.__Global.GetByteArrayFromByte(3);
				VTag.TagId = 2;
				SBASN1Tree.TElASN1ConstrainedTag Tag2 = (SBASN1Tree.TElASN1ConstrainedTag) (Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				SBASN1Tree.TElASN1ConstrainedTag Tag3 = (SBASN1Tree.TElASN1ConstrainedTag) (Tag.GetField(Tag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				int Code = _temp_this.SaveAuthenticatedSafe(Tag2, Tag3);
				if (Code != 0)
					return Code;
				// When the tree does not fit, 7956 is returned, and the out overload resizes to
				// the Size left here.
				if (Tag.SaveToBuffer(ref Buffer, ref Size))
					return 0;
				else
					return 7956;
			}
			finally
			{
				object _temp_object = (Tag);
				SBUtils.__Global.FreeAndNil(ref _temp_object);
				Tag = (_temp_object as SBASN1Tree.TElASN1ConstrainedTag);
			}
		}
		/// <summary>
		/// Specifies the iteration count value used while deriving the encryption key.
		/// </summary>
		public int Iterations
		{
			// Read by every save for the PBE parameters and the MAC, and replaced when a loaded
			// message carries MacData.
			get { return FIterations; }
			set { FIterations = value; }
		}

		/// <summary>
		/// The password used to encrypt private keys contained within the PKCS12 message.
		/// </summary>
		public string Password
		{
			// Get and set go through GetPassword and SetPassword, which read and write FPassword.
			get
			{TElPKCS12Message _temp_this = this; return _temp_this.GetPassword();}
			set
			{TElPKCS12Message _temp_this = this; _temp_this.SetPassword(value);}
		}

		/// <summary>
		/// Certificates contains the list of certificates contained within the PKCS12 message.
		/// </summary>
		public SBCustomCertStorage.TElMemoryCertStorage Certificates
		{
			// Cleared and refilled by LoadFromBuffer. On save, certificates with an existing,
			// extractable private key also get a key bag.
			get { return FCertificates; }
		}

		/// <summary>
		/// CRLs contains the list of CRLs contained within the PKCS12 message.
		/// </summary>
		public SBCRLStorage.TElMemoryCRLStorage CRLs
		{
			// Cleared and refilled by LoadFromBuffer; CRLs that fail to load are not added.
			get { return FCRLs; }
		}

		/// <summary>
		/// KeyEncryptionAlgorithm contains the algorithm used to encrypt private keys.
		/// </summary>
		public int KeyEncryptionAlgorithm
		{
			// Must map to a PBE OID and to GetKeyAndIVLengths, or SaveShroudedKeyBag fails with
			// 7947 or 7948.
			get { return FKeyEncryptionAlgorithm; }
			set { FKeyEncryptionAlgorithm = value; }
		}

		/// <summary>
		/// CertEncryptionAlgorithm specifies the algorithm used to encrypt certificates.
		/// </summary>
		public int CertEncryptionAlgorithm
		{
			// Same rules as KeyEncryptionAlgorithm, checked by SaveCertBag; the default 29189
			// gives a 5-byte key and an 8-byte IV.
			get { return FCertEncryptionAlgorithm; }
			set { FCertEncryptionAlgorithm = value; }
		}

		/// <summary>
		/// CRLEncryptionAlgorithm specifies the algorithm used to encrypt CRLs.
		/// </summary>
		public int CRLEncryptionAlgorithm
		{
			// Same rules, checked by SaveCRLBag, with the same default as for certificates.
			get { return FCRLEncryptionAlgorithm; }
			set { FCRLEncryptionAlgorithm = value; }
		}

		/// <summary>
		/// Setting UseEmptyPasswordWorkaround to true allows for a search of both empty password and unset password while processing the message.
		/// </summary>
		public bool UseEmptyPasswordWorkaround
		{
			// Consulted only on load, where an empty password is then also tried with its
			// terminating zero bytes. Saving always derives without that variant.
			get { return FUseEmptyPasswordWorkaround; }
			set { FUseEmptyPasswordWorkaround = value; }
		}

		/// <summary>
		/// Specifies the crypto provider manager assigned to certificates loaded from the message.
		/// </summary>
		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager
		{
			// Assigned to certificates created from cert bags; CRL objects are created without it.
			get { return FCryptoProviderManager; }
			set { FCryptoProviderManager = value; }
		}
	}
}
