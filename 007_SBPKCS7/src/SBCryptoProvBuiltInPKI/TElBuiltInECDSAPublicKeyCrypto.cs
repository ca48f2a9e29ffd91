/*
 * Signs and verifies ECDSA signatures with a built-in EC key; encryption is refused. Work runs
 * through Init, Update and Final calls. Init checks the key and either starts a hash chosen by
 * GetUsedHashFunction or empties a spool for a digest the caller computed. Update feeds that hash
 * or appends to the spool. Final combines the digest with the curve properties read from the key
 * to produce a signature or a verdict. Signatures are either packed by
 * EncodeSignature/DecodeSignature or laid out as fixed-width R then S when FPlainECDSA is set, and
 * a nested MetaClass singleton builds instances and reports the accepted identifiers.
 */
using System;
using SBUtils;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace SBCryptoProvBuiltInPKI
{
	using SBCryptoProvBuiltIn = global::SBCryptoProvBuiltIn;
	using SBCryptoProvBuiltInHash = global::SBCryptoProvBuiltInHash;
	using SBCryptoProv = global::SBCryptoProv;
	using SBCryptoProvUtils = global::SBCryptoProvUtils;
	using SBDSA = global::SBDSA;
	using SBConstants = global::SBConstants;
	using SBECDSA = global::SBECDSA;
	
	/// <summary>
	/// Sign and verify share FSpool, FHashFunction and the finished flag, so one instance should
	/// run one Init/Update/Final sequence at a time.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	public class TElBuiltInECDSAPublicKeyCrypto : TElBuiltInPublicKeyCrypto
	{
		/// <summary>
		/// Algorithm OID given to the constructor; Reset empties it, and GetUsedHashFunction reads
		/// it only while FHashAlgorithm is still 0x7FFF.
		/// </summary>
		internal protected Byte[] FOID;
		/// <summary>
		/// An explicit hash choice; 0x7FFF means not set and lets the OID decide.
		/// </summary>
		internal protected int FHashAlgorithm;
		/// <summary>
		/// Collects caller-supplied digest bytes when FInputIsHash is true; it is emptied at each
		/// SignInit and VerifyInit.
		/// </summary>
		internal protected Byte[] FSpool;
		/// <summary>
		/// Running hash for the message when FInputIsHash is false; SignFinal and VerifyFinal free
		/// it after taking the digest.
		/// </summary>
		internal protected SBCryptoProvBuiltInHash.TElBuiltInHashFunction FHashFunction;
		/// <summary>
		/// Copy of the signature handed to VerifyInit, checked later by VerifyFinal.
		/// </summary>
		internal protected Byte[] FSignature;
		/// <summary>
		/// Selects the fixed-width R then S layout instead of the encoded form, for both signing
		/// and verifying.
		/// </summary>
		internal protected bool FPlainECDSA;
		/// <summary>
		/// While true, Dispose returns at once and releases nothing, not even through the base
		/// class.
		/// </summary>
		internal protected bool EstablishingLongProcessState;

		/// <summary>
		/// Picks the hash constant used to build FHashFunction. An explicit FHashAlgorithm wins;
		/// otherwise the OID is matched against the known ECDSA OIDs. An OID that matches none
		/// leaves 0x7FFF.
		/// </summary>
		internal protected int GetUsedHashFunction()
		{
			int Result = 0;
			int Len = 0;
			Result = 0x7FFF;
			if (FHashAlgorithm != 0x7FFF)
				Result = FHashAlgorithm;
			else
				if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_SHA1))
					Result = 0x7101;
				else
					if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_SHA224))
						Result = 0x7107;
					else
						if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_SHA256))
							Result = 0x7104;
						else
							if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_SHA384))
								Result = 0x7105;
							else
								if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_SHA512))
									Result = 0x7106;
								else
									if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_RECOMMENDED))
									{
										// The recommended OID ties the hash to the key size, so
										// without a key no choice is possible and 0x7FFF comes
										// back at once.
										if (FKeyMaterial == null)
						                {
											Result = 0x7FFF;
											return Result;
										}
										// The cast holds when the key arrived through
										// SetKeyMaterial, which accepts only
										// TElBuiltInECCryptoKey.
										Len = ((TElBuiltInECCryptoKey)(FKeyMaterial)).Bits;
										// Thresholds are 160, 224, 256, 384 and 512 bits. A
										// 256-bit key fails the first two tests and gets 0x7104; a
										// 521-bit key passes none and gets 0x7FFF.
										if (Len <= 160)
											Result = 0x7101;
										else
											if (Len <= 0xE0)
												Result = 0x7107;
											else
												if (Len <= 0x100)
													Result = 0x7104;
												else
													if (Len <= 0x180)
														Result = 0x7105;
													else
														if (Len <= 0x200)
															Result = 0x7106;
														else
															Result = 0x7FFF;
									}
									else
										if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA1))
											Result = 0x7101;
										else
											if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA224))
												Result = 0x7107;
											else
												if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA256))
													Result = 0x7104;
												else
													if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA384))
														Result = 0x7105;
													else
														if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA512))
															Result = 0x7106;
														else
															if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_RIPEMD160))
																Result = 0x7109;
			return Result;
		}
		
		/// <summary>
		/// Always false: this class only signs and verifies.
		/// </summary>
		protected override bool GetSupportsEncryption()
		{
			bool Result = false;
			Result = false;
			return Result;
		}

		protected override bool GetSupportsSigning()
		{
			bool Result = false;
			Result = true;
			return Result;
		}

		/// <summary>
		/// Rejects any key that is not an EC key before storing it, so later property reads find EC
		/// fields.
		/// </summary>
		protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
		{
			if (!(Material is TElBuiltInECCryptoKey))
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			FKeyMaterial = Material;
		}

		protected override void WriteToOutput(Byte[] Buffer, int Index, int Size)
		{
			base.WriteToOutput(Buffer, Index, Size);
		}

		protected override void Reset()
		{
			base.Reset();
			// Back to "not set", so a following GetUsedHashFunction falls through to the OID
			// mapping.
			FHashAlgorithm = 0x7FFF;
			FOID = SBUtils.__Global.EmptyBuffer;
			FInputIsHash = false;
		}

		protected override void Dispose(bool Disposing)
		{
			if (EstablishingLongProcessState)
				return;
			try
			{
				if (Disposing)
				{
					FOID = null;
					FSpool = null;
					FSignature = null;
				}
			}
			finally
			{
				base.Dispose(Disposing);
			}
		}
		
		/// <summary>
		/// With the OID left empty, this sets 0x7101 explicitly so a hash is still chosen.
		/// </summary>
		public TElBuiltInECDSAPublicKeyCrypto() : base()
		{
			Reset();
			FHashAlgorithm = 0x7101;
		}

		/// <summary>
		/// Leaves FHashAlgorithm at 0x7FFF from Reset, so the OID alone picks the hash and, for the
		/// recommended OID, the key size.
		/// </summary>
		public TElBuiltInECDSAPublicKeyCrypto(Byte[] OID) : base()
		{
			Reset();
			FOID = SBUtils.__Global.CloneBuffer(OID);
			// The plain OIDs (BSI TR-03111) sign and verify R followed by S, not a DER sequence.
			FPlainECDSA = SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA1) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA224) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA256) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA384) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA512) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_RIPEMD160);
			// An unknown OID makes the constructor throw; the OID and plain flag are already set
			// by then.
			if (!(((TElBuiltInECDSAPublicKeyCrypto.MetaClass)(GetMetaClass())).IsAlgorithmSupported(OID)))
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(String.Format("Unsupported algorithm ({0})", new object[]{SBUtils.__Global.OIDToStr(OID)}));
			}
		}

		/// <summary>
		/// The number is checked against MetaClass, which accepts only 0x7406; the hash defaults to
		/// 0x7101.
		/// </summary>
		public TElBuiltInECDSAPublicKeyCrypto(int Alg) : base()
		{
			Reset();
			FHashAlgorithm = 0x7101;
			if (!(((TElBuiltInECDSAPublicKeyCrypto.MetaClass)(GetMetaClass())).IsAlgorithmSupported(Alg)))
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(String.Format("Unsupported algorithm ({0})", new object[]{Alg}));
			}
		}

		/// <summary>
		/// Packs R and S into Sig at SigIndex. Bytes are copied only when the reported length fits
		/// SigSize, but SigSize is always set to that length, so a caller can pass 0 to learn the
		/// size and call again, as SignFinal does.
		/// </summary>
		public void EncodeSignature(Byte[] R, int RIndex, int RSize, Byte[] S, int SIndex, int SSize, ref Byte[] Sig, int SigIndex, ref int SigSize)
		{
			Byte[] TmpR = null;
			Byte[] TmpS = null;
			Byte[] Buf = null;
			try
			{
				TmpR = SBUtils.__Global.Copy(R, RIndex, RSize);
				TmpS = SBUtils.__Global.Copy(S, SIndex, SSize);
				SBUtils.__Global.SetLength(ref Buf, SigSize);
				int Sz = SigSize;
				SBDSA.__Global.EncodeSignature(TmpR, TmpS, ref Buf, ref Sz);
				// When the result is larger than the room given, Sig stays untouched and only the
				// length goes back.
				if (Sz <= SigSize)
					SBUtils.__Global.Move(Buf, 0, Sig, SigIndex, Sz);
				SigSize = Sz;
			}
			finally
			{
				TmpR = null;
				TmpS = null;
				Buf = null;
			}
		}

		/// <summary>
		/// Splits an encoded signature into R and S. Both parts are copied only if each fits its
		/// given size; RSize and SSize always receive the decoded lengths, so a call with zero
		/// sizes works as a sizing pass.
		/// </summary>
		public void DecodeSignature(Byte[] Sig, int SigIndex, int SigSize, ref Byte[] R, int RIndex, ref int RSize, ref Byte[] S, int SIndex, ref int SSize)
		{
			Byte[] TmpR = null;
			Byte[] TmpS = null;
			Byte[] Buf = null;
			try
			{
				Buf = SBUtils.__Global.Copy(Sig, SigIndex, SigSize);
				SBUtils.__Global.SetLength(ref TmpR, RSize);
				SBUtils.__Global.SetLength(ref TmpS, SSize);
				int RLen = RSize;
				int SLen = SSize;
				SBDSA.__Global.DecodeSignature(Buf, ref TmpR, ref RLen, ref TmpS, ref SLen);
				if (RLen <= RSize && SLen <= SSize)
				{
					SBUtils.__Global.Move(TmpR, 0, R, RIndex, RLen);
					SBUtils.__Global.Move(TmpS, 0, S, SIndex, SLen);
				}
				RSize = RLen;
				SSize = SLen;
			}
			finally
			{
				TmpR = null;
				TmpS = null;
				Buf = null;
			}
		}

		/// <summary>
		/// Detached is not used here. Signing needs a secret key.
		/// </summary>
		public override void SignInit(bool Detached)
		{
			if (FKeyMaterial == null || !(FKeyMaterial.IsSecret))
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			}
			SBUtils.__Global.SetLength(ref FSpool, 0);
			// With a ready digest no hash object is made; SignUpdate then spools the bytes
			// instead.
			if (!(FInputIsHash))
				FHashFunction = new SBCryptoProvBuiltInHash.TElBuiltInHashFunction(GetUsedHashFunction(), (SBCryptoProv.TElCPParameters)(null), null);
		}

		/// <summary>
		/// Input goes to the spool when it is already a digest, otherwise into the running hash. A
		/// 20-byte spool plus a 12-byte update grows to 32 bytes.
		/// </summary>
		public override void SignUpdate(Byte[] Buffer, int Index, int Size)
		{
			if (FInputIsHash)
			{
				Int32 Pos = (FSpool != null && FSpool != null ? FSpool.Length : 0);
				SBUtils.__Global.SetLength(ref FSpool, Pos + Size);
				SBUtils.__Global.Move(Buffer, Index, FSpool, Pos, Size);
			}
			else
				FHashFunction.Update(Buffer, Index, Size);
		}

		/// <summary>
		/// Signs once, then copies the result. FFinished makes repeated calls skip signing and only
		/// deliver the stored output. With Buffer null only Size is set; otherwise Size must be at
		/// least the output length or the call throws.
		/// </summary>
		public override void SignFinal(ref Byte[] Buffer, int StartIndex, ref int Size)
		{
			Byte[] FTemp = null;
			int RLen = 0;
			int SLen = 0;
			int ESigLen = 0;
			Byte[] R = null;
			Byte[] S = null;
			Byte[] Sig = null;
			Byte[] N = null;
			Byte[] D = null;
			Byte[] p = null;
			Byte[] A = null;
			Byte[] B = null;
			Byte[] X = null;
			Byte[] Y = null;
			int INT_FIELD = 0;
			int TYPE_FIELD = 0;
			int PLAIN_ECDSA = 0;
			try
			{
				if (!FFinished)
				{
					if (FInputIsHash)
					{
						// The spooled bytes are taken as the digest exactly as given, with no
						// hashing.
						SBUtils.__Global.SetLength(ref FTemp, FSpool != null && FSpool != null ? FSpool.Length : 0);
						SBUtils.__Global.Move(FSpool, 0, FTemp, 0, (FSpool != null && FSpool != null ? FSpool.Length : 0));
					}
					else
					{
						FTemp = FHashFunction.Finish();
                        { object temp = FHashFunction; SBUtils.__Global.FreeAndNil(ref temp); FHashFunction = temp as SBCryptoProvBuiltInHash.TElBuiltInHashFunction; }
					}
					// Curve order, field prime, private scalar, coefficients and base point come
					// from the key; each must be non-empty or signing stops with "Bad key
					// material".
					N = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_N, null);
					p = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_P, null);
					D = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_D, null);
					A = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_A, null);
					B = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_B, null);
					X = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_X, null);
					Y = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Y, null);
					INT_FIELD = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_INT, null), 0);
					TYPE_FIELD = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE_INT, null), 0);
					if (FPlainECDSA)
						PLAIN_ECDSA = 1;
					else
						PLAIN_ECDSA = 0;
					if (N == null || N.Length == 0 || D == null || D.Length == 0 || A == null || A.Length == 0 || B == null || B.Length == 0 || X == null || X.Length == 0 || Y == null || Y.Length == 0 || p == null || p.Length == 0)
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
					// First SignEx call runs with zero lengths and empty R and S so that it
					// reports the sizes to allocate.
					RLen = 0;
					SLen = 0;
					SBECDSA.__Global.SignEx(FTemp, D, A, B, X, Y, N, p, TYPE_FIELD, INT_FIELD, PLAIN_ECDSA, ref R, ref RLen, ref S, ref SLen);
					// A zero length from the sizing pass means the primitive produced nothing
					// usable.
					if (RLen == 0 || SLen == 0)
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Signing failed");
					SBUtils.__Global.SetLength(ref R, RLen);
					SBUtils.__Global.SetLength(ref S, SLen);
					// Both lengths from the sizing pass are the order's byte length, which R and S
					// each keep in a plain signature.
					ESigLen = RLen + SLen;
					if (!SBECDSA.__Global.SignEx(FTemp, D, A, B, X, Y, N, p, TYPE_FIELD, INT_FIELD, PLAIN_ECDSA, ref R, ref RLen, ref S, ref SLen))
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Signing failed");
					if (FPlainECDSA)
					{
						// The second pass drops leading zero bytes, so R and S are right-aligned in
						// their zero-filled halves.
						SBUtils.__Global.SetLength(ref Sig, ESigLen);
						// Example: with ESigLen 64 and RLen 31, R starts at offset 1 and S fills
						// its half up to offset 63.
						SBUtils.__Global.Move(R, 0, Sig, (ESigLen >> 1) - RLen, RLen);
						SBUtils.__Global.Move(S, 0, Sig, ESigLen - SLen, SLen);
					}
					else
					{
						// Same size-then-fill pattern: the first call only reports the encoded
						// length, the second writes into Sig sized to match.
						ESigLen = 0;
						EncodeSignature(R, 0, RLen, S, 0, SLen, ref Sig, 0, ref ESigLen);
						SBUtils.__Global.SetLength(ref Sig, ESigLen);
						EncodeSignature(R, 0, RLen, S, 0, SLen, ref Sig, 0, ref ESigLen);
					}
					if (ESigLen == 0)
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Signing failed");
					// The signature goes through WriteToOutput, which fills FOutput or the output
					// stream used below.
					WriteToOutput(Sig, 0, ESigLen);
					FFinished = true;
				}
				// When writing to a stream the signature has already left through WriteToOutput,
				// so nothing is copied.
				if (FOutputIsStream)
					return;
				if (Buffer != null)
				{
					// Example: with FOutput holding 72 bytes, a Size of 64 throws "Buffer too
					// small", while 80 copies 72 bytes and sets Size to 72.
					if (Size >= (FOutput != null && FOutput != null ? FOutput.Length : 0))
					{
						Size = (FOutput != null && FOutput != null ? FOutput.Length : 0);
						SBUtils.__Global.Move(FOutput, 0, Buffer, StartIndex, Size);
					}
					else
						throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Buffer too small");
				}
				else
					Size = (FOutput != null && FOutput != null ? FOutput.Length : 0);
			}
			finally
			{
				FTemp = null;
				R = null;
				S = null;
				Sig = null;
				N = null;
				D = null;
				p = null;
				A = null;
				B = null;
				X = null;
				Y = null;
			}
		}

		/// <summary>
		/// Needs a public key. The signature is copied into FSignature, so the caller's array may
		/// change after this returns; Detached is not used.
		/// </summary>
		public override void VerifyInit(bool Detached, Byte[] Signature, int Index, int SigSize)
		{
			Byte[] TmpSignature = null;
			if (FKeyMaterial == null || !(FKeyMaterial.IsPublic))
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			}
			try
			{
				SBUtils.__Global.SetLength(ref FSpool, 0);
				SBUtils.__Global.SetLength(ref TmpSignature, SigSize);
				SBUtils.__Global.Move(Signature, Index, TmpSignature, 0, SigSize);
				int Temp = SigSize;
				SBUtils.__Global.SetLength(ref FSignature, Temp);
				SBUtils.__Global.Move(TmpSignature, 0, FSignature, 0, Temp);
				// Mirrors SignInit: a hash object only when the input is message data.
				if (!(FInputIsHash))
					FHashFunction = new SBCryptoProvBuiltInHash.TElBuiltInHashFunction(GetUsedHashFunction(), (SBCryptoProv.TElCPParameters)(null), null);
			}
			finally
			{
				TmpSignature = null;
			}
		}

		/// <summary>
		/// Same routing as SignUpdate: spool a given digest or hash the message bytes.
		/// </summary>
		public override void VerifyUpdate(Byte[] Buffer, int Index, int Size)
		{
			if (FInputIsHash)
			{
				Int32 Pos = (FSpool != null && FSpool != null ? FSpool.Length : 0);
				SBUtils.__Global.SetLength(ref FSpool, Pos + Size);
				SBUtils.__Global.Move(Buffer, Index, FSpool, Pos, Size);
			}
			else
				FHashFunction.Update(Buffer, Index, Size);
		}

		/// <summary>
		/// Returns 0 when the signature matches and 1 when it does not, including an empty
		/// signature or one that cannot be decoded. Missing curve properties throw instead of
		/// returning 1.
		/// </summary>
		public override int VerifyFinal()
		{
			int Result = 0;
			Byte[] R = null;
			Byte[] S = null;
			Byte[] FTemp = null;
			Byte[] N = null;
			Byte[] p = null;
			Byte[] A = null;
			Byte[] B = null;
			Byte[] X = null;
			Byte[] Y = null;
			Byte[] Qx = null;
			Byte[] Qy = null;
			int INT_FIELD = 0;
			int TYPE_FIELD = 0;
			int PLAIN_ECDSA = 0;
			int RLen = 0;
			int SLen = 0;
			if (!(FKeyMaterial.IsPublic))
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			try
			{
				if (FInputIsHash)
				{
					SBUtils.__Global.SetLength(ref FTemp, FSpool != null && FSpool != null ? FSpool.Length : 0);
					SBUtils.__Global.Move(FSpool, 0, FTemp, 0, (FSpool != null && FSpool != null ? FSpool.Length : 0));
					// The spool is emptied after copying, so a later call starts from no digest
					// bytes.
					SBUtils.__Global.SetLength(ref FSpool, 0);
				}
				else
				{
                    FTemp = FHashFunction.Finish();
                    { object temp = FHashFunction; SBUtils.__Global.FreeAndNil(ref temp); FHashFunction = temp as SBCryptoProvBuiltInHash.TElBuiltInHashFunction; }
				}
				if (!(FSignature != null && FSignature.Length > 0))
					return 1;
				if (FPlainECDSA)
				{
					// The plain form is split in half, with any odd byte going to S; a 65-byte
					// signature gives 32 bytes of R and 33 of S.
					RLen = (FSignature != null ? FSignature.Length : 0) >> 1;
					SLen = (FSignature != null ? FSignature.Length : 0) - RLen;
					SBUtils.__Global.SetLength(ref R, RLen);
					SBUtils.__Global.SetLength(ref S, SLen);
					SBUtils.__Global.Move(FSignature, 0, R, 0, RLen);
					SBUtils.__Global.Move(FSignature, RLen, S, 0, SLen);
					PLAIN_ECDSA = 1;
				}
				else
				{
					PLAIN_ECDSA = 0;
					RLen = 0;
					SLen = 0;
					// Sizing pass with zero lengths; non-positive lengths mean the signature could
					// not be decoded and count as a mismatch.
					DecodeSignature(FSignature, 0, (FSignature != null ? FSignature.Length : 0), ref R, 0, ref RLen, ref S, 0, ref SLen);
					if (RLen <= 0 || SLen <= 0)
						return 1;
					// Second pass fills arrays of the reported sizes, and the trims after it keep
					// only the bytes actually decoded.
					SBUtils.__Global.SetLength(ref R, RLen);
					SBUtils.__Global.SetLength(ref S, SLen);
					DecodeSignature(FSignature, 0, (FSignature != null ? FSignature.Length : 0), ref R, 0, ref RLen, ref S, 0, ref SLen);
					if (RLen <= 0 || SLen <= 0)
						return 1;
					SBUtils.__Global.SetLength(ref R, RLen);
					SBUtils.__Global.SetLength(ref S, SLen);
				}
				N = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_N, null);
				p = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_P, null);
				A = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_A, null);
				B = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_B, null);
				X = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_X, null);
				Y = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_Y, null);
				// Qx and Qy are the public point; with the curve data they are required for
				// verifying, where signing used the private scalar instead.
				Qx = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QX, null);
				Qy = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_QY, null);
				INT_FIELD = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_INT, null), 0);
				TYPE_FIELD = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_FIELD_TYPE_INT, null), 0);
				if (Qx == null || Qx.Length == 0 || Qy == null || Qy.Length == 0 || N == null || N.Length == 0 || A == null || A.Length == 0 || B == null || B.Length == 0 || X == null || X.Length == 0 || Y == null || Y.Length == 0 || p == null || p.Length == 0)
					throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
				// The plain flag goes to VerifyEx as well, matching how SignFinal passed it.
				if (SBECDSA.__Global.VerifyEx(FTemp, Qx, Qy, R, S, A, B, X, Y, N, p, TYPE_FIELD, INT_FIELD, PLAIN_ECDSA))
					return 0;
				else
					return 1;
			}
			finally
			{
				R = null;
				S = null;
				FTemp = null;
				N = null;
				p = null;
				A = null;
				B = null;
				X = null;
				Y = null;
				Qx = null;
				Qy = null;
			}
		}

		/// <summary>
		/// Encrypt and decrypt throw, verify needs no output and returns 0, and signing needs a
		/// secret key; operations not named in the switch fall through to the size computation.
		/// </summary>
		public override long EstimateOutputSize(Byte[] InBuffer, long InIndex, long InSize, TSBBuiltInPublicKeyOperation Operation)
		{
			long Result = 0;
			switch (Operation)
			{
			case TSBBuiltInPublicKeyOperation.pkoEncrypt:
			case TSBBuiltInPublicKeyOperation.pkoDecrypt:

				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported operation");

			case TSBBuiltInPublicKeyOperation.pkoVerify:
				Result = 0;
				return Result;

			}
			if (Operation == TSBBuiltInPublicKeyOperation.pkoSign && !(FKeyMaterial.IsSecret))
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			// Takes the byte length of the N property and reserves twice that plus 16 bytes for the
			// encoded R, S and their framing; for 32 this gives 80. A zero length is returned
			// unchanged.
			Result = SBUtils.__Global.BufferLength(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_EC_N, null));
			if (Result > 0)
				Result = Result * 2 + 16;
			return Result;
		}

		/// <summary>
		/// Every instance reports the one shared MetaClass singleton.
		/// </summary>
		public override TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return TElBuiltInECDSAPublicKeyCrypto.MetaClass.instance;
		}

		/// <summary>
		/// The static lookups below forward to the singleton, so they give the same answers as the
		/// MetaClass methods.
		/// </summary>
		protected static String GetDescription()
		{
			return TElBuiltInECDSAPublicKeyCrypto.MetaClass.instance.GetDescription();
		}

		protected static String GetName()
		{
			return TElBuiltInECDSAPublicKeyCrypto.MetaClass.instance.GetName();
		}

		protected static bool IsAlgorithmSupported(Byte[] OID)
		{
			return TElBuiltInECDSAPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(OID);
		}

		protected static bool IsAlgorithmSupported(int Alg)
		{
			return TElBuiltInECDSAPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(Alg);
		}

		/// <summary>
		/// Setting any value other than 0x7FFF overrides the OID mapping in GetUsedHashFunction; it
		/// takes effect at the next SignInit or VerifyInit.
		/// </summary>
		public int HashAlgorithm
		{
			get { return FHashAlgorithm; }
			set { FHashAlgorithm = value; }
		}

		/// <summary>
		/// Overrides the layout the OID chose in the constructor.
		/// </summary>
		public bool PlainECDSA
		{
			get { return FPlainECDSA; }
			set { FPlainECDSA = value; }
		}

		/// <summary>
		/// Factory and capability descriptor for this class, reached through Instance and
		/// GetMetaClass.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		new public class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass
		{
			internal protected MetaClass() : base() {}
			new public static TElBuiltInECDSAPublicKeyCrypto.MetaClass Instance
			{
				get { return instance; }
			}
			
			internal static readonly TElBuiltInECDSAPublicKeyCrypto.MetaClass instance = new TElBuiltInECDSAPublicKeyCrypto.MetaClass();
			public override Type ActualType
			{
				get
				{
					return typeof(TElBuiltInECDSAPublicKeyCrypto);
				}
			}

			public override Object @new()
			{
				return new TElBuiltInECDSAPublicKeyCrypto();
			}

			public override Object @new(int Alg)
			{
				return new TElBuiltInECDSAPublicKeyCrypto(Alg);
			}

			public override Object @new(Byte[] OID)
			{
				return new TElBuiltInECDSAPublicKeyCrypto(OID);
			}

			internal protected override String GetDescription()
			{
				return "Implements ECDSA signing functionality";
			}

			internal protected override String GetName()
			{
				return "ECDSA";
			}

			/// <summary>
			/// Accepts exactly the twelve OIDs that GetUsedHashFunction knows: six for the encoded
			/// form, including the recommended OID, and six plain ones.
			/// </summary>
			internal protected override bool IsAlgorithmSupported(Byte[] OID)
			{
				bool Result = false;
				Result = false;
				if (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA1) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA224) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA256) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA384) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA512) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_RECOMMENDED) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA1) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA224) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA256) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA384) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA512) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_RIPEMD160))
					Result = true;
				return Result;
			}

			/// <summary>
			/// Only 0x7406 passes, and the constructor taking a number relies on this check.
			/// </summary>
			internal protected override bool IsAlgorithmSupported(int Alg)
			{
				bool Result = false;
				Result = (Alg == 0x7406);
				return Result;
			}

		}

	}

}
