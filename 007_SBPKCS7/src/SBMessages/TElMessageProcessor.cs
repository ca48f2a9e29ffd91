/*
 * Provides the shared cryptographic steps for building and reading PKCS#7 messages: wrapping and
 * unwrapping content keys for recipients, RSA signing, checking DSA, ECDSA and RSA-PSS signatures,
 * and computing MACs and digests. Each public-key helper builds a short-lived crypto object from
 * FCryptoProviderManager, copies the certificate's key material in, runs the operation and frees
 * everything in finally blocks. Most helpers catch exceptions and return false instead of
 * throwing. The MAC and digest code reads content from a byte buffer, an ASN.1 data source or the
 * content parts of a PKCS#7 object, and reports through DoProgress. A handler that cancels makes
 * that code throw EElMessageUserCancelledError.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBCryptoProv;
using SBCustomCrypto;
using SBPublicKeyCrypto;
using SBSymmetricCrypto;
using SBX509;
using SBPKCS7;
using SBAlgorithmIdentifier;
using SBHashFunction;
namespace SBMessages
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElMessageProcessor  : TSBControlBase
	{
		
		protected internal bool FDisposed;
		
		/// <summary>
		/// Progress handlers added through OnProgress; DoProgress calls all of them and lets any of
		/// them cancel.
		/// </summary>
		protected internal TSBProgressEvent FOnProgress;
		
		/// <summary>
		/// Exposed through ErrorInfo; in this class only CalculateDigest sets it, with the message
		/// of an exception it swallowed.
		/// </summary>
		protected internal string FErrorInfo;
		
		/// <summary>
		/// Passed to every crypto object created here, so it decides which provider carries out
		/// each operation.
		/// </summary>
		protected internal TElCustomCryptoProviderManager FCryptoProviderManager;
		
		/// <summary>
		/// When set, a certificate with key algorithm 0 gets OAEP key wrapping instead of PKCS#1
		/// v1.5, in both EncryptKey and FillRecipient.
		/// </summary>
		protected bool FUseOAEP;
		
		/// <summary>
		/// Returns true to go on and false to stop. For example, a handler that sets Cancel to true
		/// makes this return false, and the caller then calls RaiseCancelledByUserError. With no
		/// handler it always returns true.
		/// </summary>
		protected internal bool DoProgress(long Total, long Current)
		{
			bool Result;
			TSBBoolean Cancel;
			Result = true;
			Cancel = (TSBBoolean)false;
			if (FOnProgress != null)
			{
				this.FOnProgress(this, Total, Current, ref Cancel);
			}
			Result = ~Cancel;
			return Result;
		}
		
		/// <summary>
		/// CalculateDigest rethrows this exception type instead of turning it into an empty result,
		/// so a cancel reaches the caller.
		/// </summary>
		protected internal void RaiseCancelledByUserError()
		{
			throw new EElMessageUserCancelledError("Cancelled by user");
		}
		
		/// <summary>
		/// Wraps a content key with the certificate's RSA public key using PKCS#1 v1.5 padding.
		/// Returns false on any exception, and EncryptedKey may then hold partial output.
		/// </summary>
		protected bool EncryptRSA(byte[] Key ,TElX509Certificate Certificate ,ref byte[] EncryptedKey)
		{
			bool Result;
			TElRSAPublicKeyCrypto Encryptor;
			TElRSAKeyMaterial RSAKey;
			int EncryptedKeyLen;
			Result = false;
			try
			{
				Encryptor = new TElRSAPublicKeyCrypto(FCryptoProviderManager, null);
				try
				{
					RSAKey = new TElRSAKeyMaterial(FCryptoProviderManager, null);
					try
					{
						// Copies the key into a separate key object, so freeing RSAKey in the
						// finally block leaves the certificate's own key untouched.
						RSAKey.Assign(Certificate.KeyMaterial);
						Encryptor.KeyMaterial = RSAKey;
						Encryptor.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
						EncryptedKeyLen = 0;
						// The first call starts with a length of zero, which returns the size the
						// output needs. The array is then sized and the second call fills it. The
						// last SetLength trims the array to the length actually written.
						Encryptor.Encrypt(Key, 0, (Key != null) ? Key.Length : 0, ref EncryptedKey, 0, ref EncryptedKeyLen);
						SBUtils.__Global.SetLength(ref EncryptedKey, EncryptedKeyLen);
						Encryptor.Encrypt(Key, 0, (Key != null) ? Key.Length : 0, ref EncryptedKey, 0, ref EncryptedKeyLen);
						SBUtils.__Global.SetLength(ref EncryptedKey, EncryptedKeyLen);
					}
					finally
					{
						object TempObj = RSAKey;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						RSAKey = TempObj as TElRSAKeyMaterial;
					}
				}
				finally
				{
					object TempObj1 = Encryptor;
					SBUtils.__Global.FreeAndNil(ref TempObj1);
					Encryptor = TempObj1 as TElRSAPublicKeyCrypto;
				}
				Result = true;
			}
			catch
			{
			}
			return Result;
		}
		
		/// <summary>
		/// Same as EncryptRSA except that the padding is OAEP. EncryptKey picks between the two.
		/// </summary>
		protected bool EncryptRSAOAEP(byte[] Key, TElX509Certificate Certificate, ref byte[] EncryptedKey)
		{
			bool Result;
			TElRSAPublicKeyCrypto Encryptor;
			TElRSAKeyMaterial RSAKey;
			int EncryptedKeyLen;
			Result = false;
			try
			{
				Encryptor = new TElRSAPublicKeyCrypto(FCryptoProviderManager, null);
				try
				{
					RSAKey = new TElRSAKeyMaterial(FCryptoProviderManager, null);
					try
					{
						RSAKey.Assign(Certificate.KeyMaterial);
						Encryptor.KeyMaterial = RSAKey;
						Encryptor.CryptoType = TSBRSAPublicKeyCryptoType.rsapktOAEP;
						EncryptedKeyLen = 0;
						Encryptor.Encrypt(Key, 0, (Key != null) ? Key.Length : 0, ref EncryptedKey, 0, ref EncryptedKeyLen);
						SBUtils.__Global.SetLength(ref EncryptedKey, EncryptedKeyLen);
						Encryptor.Encrypt(Key, 0, (Key != null) ? Key.Length : 0, ref EncryptedKey, 0, ref EncryptedKeyLen);
						SBUtils.__Global.SetLength(ref EncryptedKey, EncryptedKeyLen);
					}
					finally
					{
						object TempObj = RSAKey;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						RSAKey = TempObj as TElRSAKeyMaterial;
					}
				}
				finally
				{
					object TempObj1 = Encryptor;
					SBUtils.__Global.FreeAndNil(ref TempObj1);
					Encryptor = TempObj1 as TElRSAPublicKeyCrypto;
				}
				Result = true;
			}
			catch
			{
			}
			return Result;
		}
		
		/// <summary>
		/// Produces a PKCS#1 v1.5 RSA signature over a digest that is already computed. OID names
		/// the hash algorithm, for both the algorithm prefix and HashAlgorithm. Starts as success
		/// and becomes false only if an exception is thrown.
		/// </summary>
		protected bool SignRSA(TElX509Certificate Certificate, byte[] Digest, byte[] OID, ref byte[] EncryptedDigest)
		{
			int EncryptedDigestLen;
			TElRSAPublicKeyCrypto Encryptor;
			TElRSAKeyMaterial RSAKey;
			bool Result;
			Result = true;
			try
			{
				Encryptor = new TElRSAPublicKeyCrypto(FCryptoProviderManager, null);
				try
				{
					RSAKey = new TElRSAKeyMaterial(FCryptoProviderManager, null);
					try
					{
						RSAKey.Assign(Certificate.KeyMaterial);
						Encryptor.KeyMaterial = RSAKey;
						Encryptor.UseAlgorithmPrefix = true;
						Encryptor.HashFuncOID = OID;
						Encryptor.HashAlgorithm = SBUtils.__Global.GetAlgorithmByOID(OID, false);
						Encryptor.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1;
						// Digest is the finished hash, so it is signed as given and not hashed
						// again.
						Encryptor.InputIsHash = true;
						EncryptedDigestLen = 0;
						// Same two-pass pattern as EncryptRSA: one call to get the size, then a
						// call to fill the array, then a trim to the real length.
						Encryptor.SignDetached(Digest, 0, (Digest != null) ? Digest.Length : 0, ref EncryptedDigest, 0, ref EncryptedDigestLen);
						SBUtils.__Global.SetLength(ref EncryptedDigest, EncryptedDigestLen);
						Encryptor.SignDetached(Digest, 0, (Digest != null) ? Digest.Length : 0, ref EncryptedDigest, 0, ref EncryptedDigestLen);
						SBUtils.__Global.SetLength(ref EncryptedDigest, EncryptedDigestLen);
					}
					finally
					{
						object TempObj = RSAKey;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						RSAKey = TempObj as TElRSAKeyMaterial;
					}
				}
				finally
				{
					object TempObj1 = Encryptor;
					SBUtils.__Global.FreeAndNil(ref TempObj1);
					Encryptor = TempObj1 as TElRSAPublicKeyCrypto;
				}
			}
			catch
			{
				Result = false;
			}
			return Result;
		}
		
		/// <summary>
		/// Unwraps a recipient's encrypted content key with the certificate's private RSA key. The
		/// crypto type is not set here, unlike in DecryptRSAOAEP. DecryptKey picks this method for
		/// algorithm 0.
		/// </summary>
		protected bool DecryptRSA(TElX509Certificate Certificate, TElPKCS7Recipient Recipient, ref byte[] Key)
		{
			byte[] Digest;
			int OutputLen;
			TElRSAPublicKeyCrypto Decryptor;
			TElRSAKeyMaterial RSAKey;
			bool Result;
			Result = false;
			try
			{
				Decryptor = new TElRSAPublicKeyCrypto(FCryptoProviderManager, null);
				try
				{
					RSAKey = new TElRSAKeyMaterial(FCryptoProviderManager, null);
					try
					{
						RSAKey.Assign(Certificate.KeyMaterial);
						Decryptor.KeyMaterial = RSAKey;
						Digest = Recipient.EncryptedKey;
						OutputLen = 0;
						// Two-pass call: the first call gets the needed output length, the second
						// writes the key into the resized array.
						Decryptor.Decrypt(Digest, 0, (Digest != null) ? Digest.Length : 0, ref Key, 0, ref OutputLen);
						SBUtils.__Global.SetLength(ref Key, OutputLen);
						Decryptor.Decrypt(Digest, 0, (Digest != null) ? Digest.Length : 0, ref Key, 0, ref OutputLen);
						SBUtils.__Global.SetLength(ref Key, OutputLen);
						Result = true;
					}
					finally
					{
						object TempObj = RSAKey;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						RSAKey = TempObj as TElRSAKeyMaterial;
					}
				}
				finally
				{
					object TempObj1 = Decryptor;
					SBUtils.__Global.FreeAndNil(ref TempObj1);
					Decryptor = TempObj1 as TElRSAPublicKeyCrypto;
				}
			}
			catch
			{
			}
			return Result;
		}
		
		/// <summary>
		/// OAEP version of DecryptRSA. It returns true from inside the try blocks, after the
		/// finally blocks have freed the objects, and returns false from the catch.
		/// </summary>
		protected bool DecryptRSAOAEP(TElX509Certificate Certificate, TElPKCS7Recipient Recipient, ref byte[] Key)
		{
            try
            {
                int OutputLen;
                TElRSAPublicKeyCrypto Decryptor;
                TElRSAKeyMaterial RSAKey;
                byte[] Digest;
                Decryptor = new TElRSAPublicKeyCrypto(FCryptoProviderManager, null);
                try
                {
                    RSAKey = new TElRSAKeyMaterial(FCryptoProviderManager, null);
                    try
                    {
                        RSAKey.Assign(Certificate.KeyMaterial);
                        Decryptor.KeyMaterial = RSAKey;
                        Decryptor.CryptoType = TSBRSAPublicKeyCryptoType.rsapktOAEP;
                        Digest = Recipient.EncryptedKey;
                        OutputLen = 0;
                        Decryptor.Decrypt(Digest, 0, (Digest != null) ? Digest.Length : 0, ref Key, 0, ref OutputLen);
                        SBUtils.__Global.SetLength(ref Key, OutputLen);
                        Decryptor.Decrypt(Digest, 0, (Digest != null) ? Digest.Length : 0, ref Key, 0, ref OutputLen);
                        SBUtils.__Global.SetLength(ref Key, OutputLen);
                        return true;
                    }
                    finally
                    {
                        object TempObj = RSAKey;
                        SBUtils.__Global.FreeAndNil(ref TempObj);
                        RSAKey = TempObj as TElRSAKeyMaterial;
                    }
                }
                finally
                {
                    object TempObj1 = Decryptor;
                    SBUtils.__Global.FreeAndNil(ref TempObj1);
                    Decryptor = TempObj1 as TElRSAPublicKeyCrypto;
                }
            }
            catch
            {
                return false;
            }
		}
		
		/// <summary>
		/// Recovers the digest from an RSA signature by raw RSA decryption with the certificate's
		/// public exponent and modulus, and does not check it. The caller compares the result with
		/// its own digest.
		/// </summary>
		protected bool DecryptRSAForSigner(TElX509Certificate Certificate, TElPKCS7Signer Signer, ref byte[] Digest)
		{
			byte[] M = null;
			byte[] E = null;
			int MLen = 0;
			int ELen = 0;
			byte[] Buffer = null;
			int BufferLen;
			SBASN1Tree.TElASN1ConstrainedTag Seq;
			SBASN1Tree.TElASN1ConstrainedTag Seq2;
			bool Result = false;
			MLen = 0;
			ELen = 0;
			// Starts from empty arrays so that the first GetRSAParams call only reports the
			// lengths. Zero lengths mean the certificate has no usable RSA parameters.
			SBUtils.__Global.SetLength(ref M, MLen);
			SBUtils.__Global.SetLength(ref E, ELen);
			Certificate.GetRSAParams(ref E, ref ELen, ref M, ref MLen);
			if (MLen <= 0 || ELen <= 0)
			{
				return Result;
			}
			SBUtils.__Global.SetLength(ref M, MLen);
			SBUtils.__Global.SetLength(ref E, ELen);
			// Second call with arrays of the right size, which now fills in the exponent and
			// modulus.
			if (!Certificate.GetRSAParams(ref E, ref ELen, ref M, ref MLen))
			{
				return Result;
			}
			// The output can be no longer than the modulus, so its length sets the buffer size.
			// Decrypt then sets BufferLen to the real length.
			BufferLen = MLen;
			SBUtils.__Global.SetLength(ref Buffer, BufferLen);
			if (!SBRSA.__Global.Decrypt(Signer.EncryptedDigest, E, M, ref Buffer, ref BufferLen))
			{
				return Result;
			}
			SBUtils.__Global.SetLength(ref Buffer, (BufferLen));
			Seq = new SBASN1Tree.TElASN1ConstrainedTag();
			// When the decrypted block parses as ASN.1, it must hold a DigestInfo: a SEQUENCE (tag
			// 48) of two fields whose second field is a primitive OCTET STRING (tag 4) holding the
			// digest. If any of these checks fails, the result is false.
			if (Seq.LoadFromBuffer(Buffer))
			{
				if (!(Seq.Count > 0) || !(Seq.GetField(0).IsConstrained))
				{
					return Result;
				}
				Seq2 = ((SBASN1Tree.TElASN1ConstrainedTag)(Seq.GetField(0)));
				if (!(Seq2.TagId == 48) || !(Seq2.Count == 2))
				{
					return Result;
				}
				if (Seq2.GetField(1).IsConstrained || !(Seq2.GetField(1).TagId == 4))
				{
					return Result;
				}
				Digest = (((SBASN1Tree.TElASN1SimpleTag)(Seq2.GetField(1))).Content);
			}
			else
			{
				// A block that does not parse as ASN.1 is taken as a bare digest with no algorithm
				// wrapper.
				Digest = Buffer;
			}
			Result = true;
			return Result;
		}
		
		/// <summary>
		/// Checks a DSA signature over a digest that is already computed. Only pkvrSuccess counts
		/// as valid; any exception also gives false.
		/// </summary>
		protected bool VerifyDSA(TElX509Certificate Certificate, TElPKCS7Signer Signer, byte[] Digest)
		{
			bool Result = false;
			TElDSAPublicKeyCrypto Verifier = null;
			TElDSAKeyMaterial DSAKey = null;
			try
			{
				Verifier = new TElDSAPublicKeyCrypto(FCryptoProviderManager, null);
				try
				{
					DSAKey = new TElDSAKeyMaterial(FCryptoProviderManager, null);
					try
					{
						DSAKey.Assign(Certificate.KeyMaterial);
						Verifier.InputIsHash = true;
						Verifier.KeyMaterial = DSAKey;
						Result = Verifier.VerifyDetached(Digest, 0, (Digest != null) ? Digest.Length : 0, Signer.EncryptedDigest, 0, (Signer.EncryptedDigest != null) ? Signer.EncryptedDigest.Length : 0) == TSBPublicKeyVerificationResult.pkvrSuccess;
					}
					finally
					{
						object TempObj = DSAKey;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						DSAKey = TempObj as TElDSAKeyMaterial;
					}
				}
				finally
				{
					object TempObj1 = Verifier;
					SBUtils.__Global.FreeAndNil(ref TempObj1);
					Verifier = TempObj1 as TElDSAPublicKeyCrypto;
				}
			}
			catch
			{
			}
			return Result;
		}
		
		/// <summary>
		/// Checks an ECDSA signature. The verifier is created for the signer's signature algorithm
		/// OID, and the signer's digest algorithm OID sets HashAlgorithm. Digest must already be
		/// hashed. Only pkvrSuccess gives true.
		/// </summary>
		protected bool VerifyECDSA(TElX509Certificate Certificate, TElPKCS7Signer Signer, byte[] Digest)
		{
			bool Result = false;
			TElECDSAPublicKeyCrypto Verifier = null;
			TElECKeyMaterial ECKey = null;
			try
			{
				Verifier = new TElECDSAPublicKeyCrypto(Signer.DigestEncryptionAlgorithm, FCryptoProviderManager, null);
				try
				{
					ECKey = new TElECKeyMaterial(FCryptoProviderManager, null);
					try
					{
						ECKey.Assign(Certificate.KeyMaterial);
						Verifier.InputIsHash = true;
						Verifier.KeyMaterial = ECKey;
						Verifier.HashAlgorithm = SBUtils.__Global.GetAlgorithmByOID(Signer.DigestAlgorithm, false);
						Result = Verifier.VerifyDetached(Digest, 0, (Digest != null) ? Digest.Length : 0, Signer.EncryptedDigest, 0, (Signer.EncryptedDigest != null) ? Signer.EncryptedDigest.Length : 0) == TSBPublicKeyVerificationResult.pkvrSuccess;
					}
					finally
					{
						object TempObj = ECKey;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						ECKey = TempObj as TElECKeyMaterial;
					}
				}
				finally
				{
					object TempObj1 = Verifier;
					SBUtils.__Global.FreeAndNil(ref TempObj1);
					Verifier = TempObj1 as TElECDSAPublicKeyCrypto;
				}
			}
			catch
			{
			}
			return Result;
		}
		
		/// <summary>
		/// Checks an RSA-PSS signature over a digest that is already computed. The caller supplies
		/// the hash algorithm and salt size, so they must match what the signer used or the check
		/// fails.
		/// </summary>
		protected bool VerifyRSAPSS(TElX509Certificate Certificate, TElPKCS7Signer Signer, byte[] Digest, int HashAlgorithm, int SaltSize)
		{
			bool Result = false;
			TElRSAPublicKeyCrypto Verifier = null;
			try
			{
				Verifier = new TElRSAPublicKeyCrypto(FCryptoProviderManager, null);
				try
				{
					// The certificate's key material is assigned here without first copying it
					// into a separate key object. Only the verifier is freed afterwards.
					Verifier.KeyMaterial = Certificate.KeyMaterial;
					Verifier.CryptoType = TSBRSAPublicKeyCryptoType.rsapktPSS;
					Verifier.HashAlgorithm = HashAlgorithm;
					Verifier.SaltSize = SaltSize;
					Verifier.InputIsHash = true;
					Result = Verifier.VerifyDetached(Digest, 0, (Digest != null) ? Digest.Length : 0, Signer.EncryptedDigest, 0, (Signer.EncryptedDigest != null) ? Signer.EncryptedDigest.Length : 0) == TSBPublicKeyVerificationResult.pkvrSuccess;
				}
				finally
				{
					object TempObj = Verifier;
					SBUtils.__Global.FreeAndNil(ref TempObj);
					Verifier = TempObj as TElRSAPublicKeyCrypto;
				}
			}
			catch
			{
			}
			return Result;
		}
		
		/// <summary>
		/// Picks the padding for wrapping a content key. Algorithm 12 always takes the OAEP path.
		/// Algorithm 0 takes OAEP when FUseOAEP is set and PKCS#1 v1.5 otherwise. Any other value
		/// returns false without encrypting.
		/// </summary>
		protected bool EncryptKey(byte[] Key, TElX509Certificate Certificate, ref byte[] EncryptedKey)
		{
			bool Result = false;
			if ((Certificate.PublicKeyAlgorithm == 12) || ((Certificate.PublicKeyAlgorithm == 0) && FUseOAEP))
			{
				Result = EncryptRSAOAEP(Key, Certificate, ref EncryptedKey);
			}
			else if (Certificate.PublicKeyAlgorithm == 0)
			{
				Result = EncryptRSA(Key, Certificate, ref EncryptedKey);
			}
			return Result;
		}
		
		/// <summary>
		/// Picks the unwrap method from the recipient's key-encryption OID, not from the
		/// certificate. Algorithm 0 uses DecryptRSA, 12 uses DecryptRSAOAEP, and anything else
		/// returns false.
		/// </summary>
		protected bool DecryptKey(TElX509Certificate Certificate, TElPKCS7Recipient Recipient, ref byte[] Key)
		{
			bool Result = false;
			int Alg;
			Alg = SBUtils.__Global.GetPKAlgorithmByOID(Recipient.KeyEncryptionAlgorithm);
			if (Alg == 0)
			{
				Result = DecryptRSA(Certificate, Recipient, ref Key);
			}
			else if (Alg == 12)
			{
				Result = DecryptRSAOAEP(Certificate, Recipient, ref Key);
			}
			return Result;
		}

		/// <summary>
		/// Unwraps a recipient's content key with whatever public-key scheme the recipient's
		/// key-encryption OID names. The result is a symmetric key object for the message's
		/// content-encryption algorithm and its parameters. On failure, Key is set to null and the
		/// method returns false.
		/// </summary>
		protected bool ImportEncryptedSymmetricKey(TElX509Certificate Certificate, TElPKCS7Recipient Recipient, TElPKCS7Message Msg, ref TElSymmetricKeyMaterial Key)
		{
			bool Result = false;
			TElPublicKeyCrypto Decr = null;
			TElPublicKeyCryptoFactory PKFactory = null;
			byte[] EncKey = null;
			TElKeyMaterial CryptoKey;
			try
			{
				PKFactory = new TElPublicKeyCryptoFactory(FCryptoProviderManager);
				Decr = PKFactory.CreateInstance(Recipient.KeyEncryptionAlgorithm);
				Decr.KeyMaterial = Certificate.KeyMaterial;
				EncKey = Recipient.EncryptedKey;
				CryptoKey = Decr.DecryptKey(EncKey, 0, EncKey != null ? EncKey.Length : 0, Msg.EnvelopedData.EncryptedContent.ContentEncryptionAlgorithm, Msg.EnvelopedData.EncryptedContent.ContentEncryptionAlgorithmParams);
				// A non-symmetric key object lands in the catch block, which clears Key, so
				// callers only ever receive null or a symmetric key.
				if (!(CryptoKey is TElSymmetricKeyMaterial))
					throw new EZalreNoError("");
				Key = CryptoKey as TElSymmetricKeyMaterial;
				Result = true;
			}
			catch
			{
				Key = null;
			}
			finally
			{
				object TempObj = Decr;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				Decr = TempObj as TElPublicKeyCrypto;
				object TempObj1 = PKFactory;
				SBUtils.__Global.FreeAndNil(ref TempObj1);
				PKFactory = TempObj1 as TElPublicKeyCryptoFactory;
			}
			return Result;
		}
		
		/// <summary>
		/// Fills one recipient entry: version 0, the issuer name and serial number that identify
		/// the certificate, the key-encryption algorithm, and the wrapped key. Returns false only
		/// if wrapping the key fails.
		/// </summary>
		protected bool FillRecipient(TElPKCS7Recipient Recipient, TElX509Certificate Certificate, byte[] Key)
		{
			bool Result = false;
			int i = 0;
			byte[] EncryptedKey = null;
			byte[] SerNum = null;
			TElAlgorithmIdentifier paramRSA = null;
			Recipient.Version = 0;
			SerNum = SBX509.__Global.GetOriginalSerialNumber(Certificate);
			Recipient.Issuer.SerialNumber = SerNum;
			Recipient.Issuer.Issuer.Count = Certificate.IssuerRDN.Count;
			int stop3 = (int)(Certificate.IssuerRDN.Count) - 1;
			// Copies each issuer RDN entry by index: its OID, its value (cloned buffers), its tag
			// and its group. The count is set first so that every index exists.
			for (i = 0; i <= stop3; ++i)
			{
				Recipient.Issuer.Issuer.set_OIDs(i, SBUtils.__Global.CloneBuffer(Certificate.IssuerRDN.get_OIDs(i)));
				Recipient.Issuer.Issuer[i] = SBUtils.__Global.CloneBuffer(Certificate.IssuerRDN[i]);
				Recipient.Issuer.Issuer.set_Tags(i, Certificate.IssuerRDN.get_Tags(i));
				Recipient.Issuer.Issuer.set_Groups(i, Certificate.IssuerRDN.get_Groups(i));
			}
			// Uses the same choice as EncryptKey, so the algorithm recorded here matches the
			// padding EncryptKey applies.
			if ((Certificate.PublicKeyAlgorithm == 12) || ((Certificate.PublicKeyAlgorithm == 0) && FUseOAEP))
			{
				paramRSA = new TElRSAOAEPAlgorithmIdentifier();
				try
				{
					// Starts from the certificate's algorithm identifier so that its OAEP
					// parameters are kept, then writes them out as the recipient's parameters.
					paramRSA.Assign(Certificate.PublicKeyAlgorithmIdentifier);
					Recipient.KeyEncryptionAlgorithm = (byte[])(SBConstants.__Global.SB_OID_RSAOAEP);
					Recipient.KeyEncryptionAlgorithmParams = paramRSA.WriteParameters();
				}
				finally
				{
					object TempObj = paramRSA;
					SBUtils.__Global.FreeAndNil(ref TempObj);
					paramRSA = TempObj as TElAlgorithmIdentifier;
				}
				if (!EncryptKey(Key, Certificate, ref EncryptedKey))
				{
					return Result;
				}
				Recipient.EncryptedKey = EncryptedKey;
			}
			else if (Certificate.PublicKeyAlgorithm == 0)
			{
				Recipient.KeyEncryptionAlgorithm = SBUtils.__Global.GetOIDByPKAlgorithm(0);
				// Plain PKCS#1 v1.5 key wrapping takes no parameters, so an empty buffer is
				// stored.
				Recipient.KeyEncryptionAlgorithmParams = SBUtils.__Global.EmptyBuffer;
				if (!EncryptKey(Key, Certificate, ref EncryptedKey))
				{
					return Result;
				}
				Recipient.EncryptedKey = EncryptedKey;
			}
			Result = true;
			return Result;
		}

		/// <summary>
		/// Computes an HMAC with algorithm MacAlg over exactly one source. The first non-null
		/// source is used, in this order: Buffer (from StartIndex, Size bytes), then DataSource,
		/// then the content parts of a TElPKCS7AuthenticatedData. Returns false if the hash
		/// function cannot be created or no source applies. A user cancel is thrown.
		/// </summary>
		protected bool CalculateMAC(byte[] Buffer, int StartIndex, int Size, byte[] Key, ref byte[] Mac, int MacAlg, object PKCS7Data = null, SBASN1Tree.TElASN1DataSource DataSource = null, bool FireOnProgress = false)
		{
			bool Result = false;
			TElHMACKeyMaterial HMACKey = null;
			TElHashFunction HF = null;
			byte[] Chunk = null;
			long TotalSize = 0, ProcessedSize = 0;
			TElPKCS7AuthenticatedData AD;
			int I;
			long L;
			int J;
			HMACKey = new TElHMACKeyMaterial(null);
			HMACKey.Key = Key;
			try
			{
				// If creating the HMAC fails, the key object is freed here because the later
				// finally block only covers code after this try.
				HF = new TElHashFunction(MacAlg, HMACKey, FCryptoProviderManager, null);
			}
			catch
			{
				object TempObj2 = HMACKey;
				SBUtils.__Global.FreeAndNil(ref TempObj2);
				HMACKey = TempObj2 as TElHMACKeyMaterial;
				return false;
			}
			try
			{
				if (Buffer != null)
				{
					if (FireOnProgress && !DoProgress(Size, 0))
					{
						RaiseCancelledByUserError();
					}
					HF.Update(Buffer, StartIndex, Size);
					// Clones the result so that Mac stays valid after HF is freed in the finally
					// block.
					Mac = SBUtils.__Global.CloneBuffer(HF.Finish());
					if (FireOnProgress && !DoProgress(Size, Size))
					{
						RaiseCancelledByUserError();
					}
					Result = true;
				}
				else if (DataSource != null)
				{
					if (FireOnProgress && !DoProgress(DataSource.Size, 0))
					{
						RaiseCancelledByUserError();
					}
					SBUtils.__Global.SetLength(ref Chunk, 65536);
					L = 0;
					// Reads in 64 KB chunks until the running offset L reaches DataSource.Size.
					// For example, a 100000-byte source gives two reads, of 65536 and 34464 bytes,
					// if each read fills the space it has.
					while (L < DataSource.Size)
					{
						J = DataSource.Read(Chunk, 0, (Chunk != null) ? Chunk.Length : 0, L);
						L += J;
						HF.Update(Chunk, 0, J);
						if (FireOnProgress && !DoProgress(DataSource.Size, L))
						{
							RaiseCancelledByUserError();
						}
					}
					Mac = SBUtils.__Global.CloneBuffer(HF.Finish());
					Result = true;
				}
				else if (PKCS7Data is TElPKCS7AuthenticatedData)
				{
					AD = PKCS7Data as TElPKCS7AuthenticatedData;
					// Adds up all part sizes first, so progress reports against the total. For
					// example, parts of 100 and 50 bytes give a total of 150, and ProcessedSize
					// climbs to 150 across both parts.
					TotalSize = 0;
					ProcessedSize = 0;
					int stop4 = AD.ContentPartCount - 1;
					for (I = 0; I <= stop4; ++I)
					{
						TotalSize = (long)(TotalSize + AD.get_ContentParts(I).Size);
					}
					if (FireOnProgress && !DoProgress(TotalSize, 0))
					{
						RaiseCancelledByUserError();
					}
					SBUtils.__Global.SetLength(ref Chunk, 65536);
					int stop5 = AD.ContentPartCount - 1;
					for (I = 0; I <= stop5; ++I)
					{
						L = 0;
						// L restarts at zero for each part because Read takes an offset inside the
						// current part.
						while (L < AD.get_ContentParts(I).Size)
						{
							J = AD.get_ContentParts(I).Read(Chunk, 0, (Chunk != null) ? Chunk.Length : 0, L);
							L += J;
							ProcessedSize = (long)(ProcessedSize + J);
							HF.Update(Chunk, 0, J);
							if (FireOnProgress && !DoProgress(TotalSize, ProcessedSize))
							{
								RaiseCancelledByUserError();
							}
						}
					}
					Mac = SBUtils.__Global.CloneBuffer(HF.Finish());
					Result = true;
				}
			}
			finally
			{
				object TempObj = HF;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				HF = TempObj as TElHashFunction;
				object TempObj1 = HMACKey;
				SBUtils.__Global.FreeAndNil(ref TempObj1);
				HMACKey = TempObj1 as TElHMACKeyMaterial;
			}
			return Result;
		}

		/// <summary>
		/// Feeds the same content to every hash function in HashFunctions at once, then replaces
		/// the contents of Digests with one finished digest per function, in the same order. The
		/// source is chosen in this order: Buffer when Size &gt; 0, then DataSource, then the
		/// content parts of signed data, then those of authenticated data. With no source, the
		/// digests are of empty input.
		/// </summary>
		protected void CalculateDigests(byte[] Buffer, int StartIndex, int Size, ArrayList HashFunctions, ArrayList Digests, object PKCS7Data = null, SBASN1Tree.TElASN1DataSource DataSource = null, bool FireOnProgress = false)
		{
			int I = 0;
			TElPKCS7SignedData PKCS7SignedData;
			TElPKCS7AuthenticatedData PKCS7AD;
			byte[] Chunk = new byte[32768];
			long L, ChunkSize;
			long TotalSize, ProcessedSize;
			int J;
			// Size alone decides this branch. A zero Size with a non-null Buffer falls through to
			// the other sources.
			if (Size > 0)
			{
				if (FireOnProgress && !DoProgress(Size, 0))
				{
					RaiseCancelledByUserError();
				}
				UpdateHashFunctions(Buffer, StartIndex, Size, HashFunctions);
				if (FireOnProgress && !DoProgress(Size, Size))
				{
					RaiseCancelledByUserError();
				}
			}
			else if (DataSource != null)
			{
				if (FireOnProgress && !DoProgress(DataSource.Size, 0))
				{
					RaiseCancelledByUserError();
				}
				L = 0;
				while (L < DataSource.Size)
				{
					ChunkSize = DataSource.Read(Chunk, 0, (Chunk != null) ? Chunk.Length : 0, L);
					L += ChunkSize;
					// The cast to int is safe here because one read returns at most the 32 KB
					// chunk length.
					UpdateHashFunctions(Chunk, 0, (int)(ChunkSize), HashFunctions);
					if (FireOnProgress && !DoProgress(DataSource.Size, L))
					{
						RaiseCancelledByUserError();
					}
				}
			}
			else if (PKCS7Data is TElPKCS7SignedData)
			{
				PKCS7SignedData = PKCS7Data as TElPKCS7SignedData;
				TotalSize = 0;
				ProcessedSize = 0;
				// Same two-pass scheme as CalculateMAC: add up part sizes for the progress total,
				// then hash each part from offset zero in 32 KB chunks.
				int stop6 = PKCS7SignedData.ContentPartCount - 1;
				for (I = 0; I <= stop6; ++I)
				{
					TotalSize = (long)(TotalSize + PKCS7SignedData.get_ContentParts(I).Size);
				}
				if (FireOnProgress && !DoProgress(TotalSize, 0))
				{
					RaiseCancelledByUserError();
				}
				int stop7 = PKCS7SignedData.ContentPartCount - 1;
				for (I = 0; I <= stop7; ++I)
				{
					L = 0;
					while (L < PKCS7SignedData.get_ContentParts(I).Size)
					{
						J = PKCS7SignedData.get_ContentParts(I).Read(Chunk, 0, (Chunk != null) ? Chunk.Length : 0, L);
						L += J;
						ProcessedSize = (long)(ProcessedSize + J);
						UpdateHashFunctions(Chunk, 0, J, HashFunctions);
						if (FireOnProgress && !DoProgress(TotalSize, ProcessedSize))
						{
							RaiseCancelledByUserError();
						}
					}
				}
			}
			else if (PKCS7Data is TElPKCS7AuthenticatedData)
			{
				PKCS7AD = PKCS7Data as TElPKCS7AuthenticatedData;
				TotalSize = 0;
				ProcessedSize = 0;
				int stop8 = PKCS7AD.ContentPartCount - 1;
				for (I = 0; I <= stop8; ++I)
				{
					TotalSize = (long)(TotalSize + PKCS7AD.get_ContentParts(I).Size);
				}
				if (FireOnProgress && !DoProgress(TotalSize, 0))
				{
					RaiseCancelledByUserError();
				}
				int stop9 = PKCS7AD.ContentPartCount - 1;
				for (I = 0; I <= stop9; ++I)
				{
					L = 0;
					while (L < PKCS7AD.get_ContentParts(I).Size)
					{
						J = PKCS7AD.get_ContentParts(I).Read(Chunk, 0, (Chunk != null) ? Chunk.Length : 0, L);
						L += J;
						ProcessedSize = (long)(ProcessedSize + J);
						UpdateHashFunctions(Chunk, 0, J, HashFunctions);
						if (FireOnProgress && !DoProgress(TotalSize, ProcessedSize))
						{
							RaiseCancelledByUserError();
						}
					}
				}
			}
			// Clears Digests first so that indexes line up with HashFunctions even when the caller
			// reuses the list.
			Digests.Clear();
			int stop10 = HashFunctions.Count - 1;
			for (I = 0; I <= stop10; ++I)
			{
				Digests.Add(((TElHashFunction)HashFunctions[I]).Finish());
			}
		}

		/// <summary>
		/// Computes a single digest by wrapping one hash function in a list for CalculateDigests
		/// and returning its one result. A user cancel is rethrown. Any other exception is stored
		/// in FErrorInfo and returns an empty buffer instead of throwing.
		/// </summary>
		protected byte[] CalculateDigest(byte[] Buffer, int StartIndex, int Size, int Alg, object PKCS7Data = null, SBASN1Tree.TElASN1DataSource DataSource = null, bool FireOnProgress = false)
		{
			byte[] result = null;
			
			try {
				ArrayList HashFunctions = new ArrayList();
				ArrayList Digests = new ArrayList();
				try {
					TElHashFunction HashFunction = new TElHashFunction(Alg, (TElCPParameters)null, FCryptoProviderManager, null);
					try {
						HashFunctions.Add(HashFunction);
						CalculateDigests(Buffer, StartIndex, Size, 
							HashFunctions, Digests, PKCS7Data, 
							DataSource, FireOnProgress);
						
						if (Digests.Count > 0)
							result = (Digests[0] as byte[]);
					}
					finally {
						object TempObj = HashFunction;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						HashFunction = TempObj as TElHashFunction;
					}
				}
				finally {
					object TempObj1 = HashFunctions;
					SBUtils.__Global.FreeAndNil(ref TempObj1);
					HashFunctions = TempObj1 as ArrayList;
					object TempObj2 = Digests;
					SBUtils.__Global.FreeAndNil(ref TempObj2);
					Digests = TempObj2 as ArrayList;
				}
			} catch(EElMessageUserCancelledError) {
				throw;
			} catch (Exception E) {
				this.FErrorInfo = E.Message;
				result = SBUtils.__Global.EmptyBuffer;
			}
			
			return result;
		}
		
		/// <summary>
		/// Has the signature of a progress handler, so a nested component that reports progress can
		/// pass it on through DoProgress and be cancelled by this object's handlers.
		/// </summary>
		protected void HandleProgress(object Sender, long Total, long Current, ref TSBBoolean Cancel)
		{
			Cancel = (TSBBoolean)(!DoProgress(Total, Current));
		}
		
		/// <summary>
		/// Only stores the reference. Crypto objects created later pick it up; objects created
		/// earlier are not changed.
		/// </summary>
		protected void SetCryptoProviderManager(TElCustomCryptoProviderManager Value)
		{
			FCryptoProviderManager = Value;
		}
		
		public TElMessageProcessor() : base()
		{
		}
		
		/// <summary>
		/// Handlers are combined into and removed from FOnProgress with delegate combine and
		/// remove, so more than one handler can be attached.
		/// </summary>
		public event TSBProgressEvent OnProgress
		{
			add
			{
				FOnProgress = System.Delegate.Combine(FOnProgress, value) as TSBProgressEvent;
			}
			remove
			{
				FOnProgress = System.Delegate.Remove(FOnProgress, value) as TSBProgressEvent;
			}
		}
		
		public string ErrorInfo
		{
			get
			{
				return FErrorInfo;
			}
		}
		
		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return FCryptoProviderManager;
			}
			set
			{
				SetCryptoProviderManager(value);
			}
		}

        /// <summary>
        /// Passes the same chunk to each hash function in list order, so each digest covers the
        /// same bytes in the same order.
        /// </summary>
        private void UpdateHashFunctions(byte[] Chunk, int ChunkStartIndex, int ChunkSize, ArrayList HashFunctions)
        {
            int i = 0;
            int stop11 = (int)(HashFunctions.Count) - 1;
            for (i = 0; i <= stop11; ++i)
            {
                ((TElHashFunction)HashFunctions[i]).Update(Chunk, ChunkStartIndex, ChunkSize);
            }
        }
	}
}
