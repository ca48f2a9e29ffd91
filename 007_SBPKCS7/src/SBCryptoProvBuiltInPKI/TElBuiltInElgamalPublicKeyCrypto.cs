/*
 * Implements Elgamal signing, verification, encryption and decryption for the built-in provider,
 * on keys whose Algorithm is 29699. Each operation runs in the order SetKeyMaterial, then the
 * matching Init, any number of Update calls, then Final. Init checks the key and clears FSpool,
 * Update appends input to FSpool or feeds a hash object, and Final turns the buffers into big
 * integers, calls the SBElgamal or async-calculator routine, and passes the encoded result to
 * WriteToOutput. A key holding an FToken finishes signing or encryption through the global async
 * calculator rather than the synchronous Sign or Encrypt routines. The nested MetaClass is the
 * singleton factory that creates instances and reports which algorithm is supported.
 */
using SBCryptoProvBuiltInHash;
using SBCryptoProvBuiltIn;
using System;
using SBPKIAsync;
using SBMath;
using SBElgamal;
using TLInt = SBMath.TLInt;
using SBUtils;

namespace SBCryptoProvBuiltInPKI
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public partial class TElBuiltInElgamalPublicKeyCrypto : TElBuiltInPublicKeyCrypto
	{
		/// <summary>
		/// Input collected between Init and Final: the digest when FInputIsHash is set, otherwise
		/// the plaintext or ciphertext being encrypted or decrypted. Each Init resets it to empty.
		/// </summary>
		private byte[] FSpool;
		/// <summary>
		/// Exists only between SignInit or VerifyInit and the matching Final when FInputIsHash is
		/// false; Final takes its digest and frees it.
		/// </summary>
		private TElBuiltInHashFunction FHashFunction;
		/// <summary>
		/// Copy of the signature passed to VerifyInit, decoded in VerifyFinal.
		/// </summary>
		private byte[] FSignature;
		/// <summary>
		/// Hash algorithm constant used to build FHashFunction. It is read only in SignInit and
		/// VerifyInit, so a change after Init has no effect on the running operation.
		/// </summary>
		private int FHashAlgorithm;
		protected override bool GetSupportsEncryption()
		{
			return true;
		}

		protected override bool GetSupportsSigning()
		{
			return true;
		}

		/// <summary>
		/// Accepts only key material whose Algorithm equals 29699 and throws otherwise. The public
		/// or secret check is left to each Init method.
		/// </summary>
		protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
		{
			if (Material.Algorithm != 29699)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			FKeyMaterial = Material;
		}

		/// <summary>
		/// Only delegates to the base class.
		/// </summary>
		protected override void WriteToOutput(byte[] Buffer, int Index, int Size)
		{
			base.WriteToOutput(Buffer, Index, Size);
		}

		/// <summary>
		/// After a reset, input is taken as an already computed digest and the hash algorithm
		/// returns to the default 28929. To have this class do the hashing, clear FInputIsHash
		/// after the reset.
		/// </summary>
		protected override void Reset()
		{
			base.Reset();
			FInputIsHash = true;
			FHashAlgorithm = 28929;
		}

		/// <summary>
		/// On explicit disposal the spool and signature references are dropped. The base disposal
		/// sits in finally, so it runs even if that clearing throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			try
			{
				if (Disposing)
				{
					FSpool = null;
					FSignature = null;
				}
			}
			finally
			{
				base.Dispose(Disposing);
			}
		}

		public TElBuiltInElgamalPublicKeyCrypto()
		{
			FHashAlgorithm = 28929;
		}

		public TElBuiltInElgamalPublicKeyCrypto(byte[] OID)
		{
			// The metaclass accepts no OID, so this constructor throws for every OID it is given;
			// algorithms are matched only by the integer constant.
			if (! ( (MetaClass)GetMetaClass() ).IsAlgorithmSupported(OID) )
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(String.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(OID)));
			FHashAlgorithm = 28929;
		}

		public TElBuiltInElgamalPublicKeyCrypto(int Alg)
		{
			if (! ( (MetaClass)GetMetaClass() ).IsAlgorithmSupported(Alg) )
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError(String.Format("Unsupported algorithm ({0})", Alg));
			FHashAlgorithm = 28929;
		}

		/// <summary>
		/// Signing needs a secret key. Detached is not used here.
		/// </summary>
		public override void SignInit(bool Detached)
		{
			if (FKeyMaterial == null)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			if (! ( FKeyMaterial.IsSecret ) )
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			// Clears any input left over from a previous operation.
			SBUtils.__Global.SetLength( ref FSpool, 0 );
			// The hash object is created now, from the FHashAlgorithm value in force at this
			// moment. SignUpdate depends on it when FInputIsHash is false.
			if (! ( FInputIsHash ) )
				FHashFunction = new TElBuiltInHashFunction(FHashAlgorithm, null, null);
		}

		/// <summary>
		/// In digest mode the chunks are concatenated, so a digest may arrive in several pieces.
		/// For example, chunks of 20 and 12 bytes give a 32-byte spool.
		/// </summary>
		public override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			if (FInputIsHash)
			{
				int OldLength = ( FSpool != null)?( FSpool ).Length :( 0 );
				SBUtils.__Global.SetLength( ref FSpool, OldLength + Size );
				SBUtils.__Global.Move(Buffer, Index, FSpool, OldLength, Size);
			}
			else
				FHashFunction.Update(Buffer, Index, Size);
		}

		/// <summary>
		/// Can be called twice: once with a null Buffer to learn the signature length in Size, then
		/// again with a buffer. FFinished makes the second call skip the signing and only copy
		/// FOutput.
		/// </summary>
		public override void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			byte[] Digest = default(byte[]);
			byte[] ABuf = default(byte[]);
			byte[] BBuf = default(byte[]);
			byte[] Encoded = default(byte[]);
			byte[] PBuf = default(byte[]);
			byte[] GBuf = default(byte[]);
			byte[] XBuf = default(byte[]);
			int EncodedSize;
			try
			{
				if (! ( FFinished ) )
				{
					// In digest mode the spool is copied into Digest unchanged; otherwise the
					// running hash is finished and its object freed and set to null.
					if (FInputIsHash)
					{
						SBUtils.__Global.SetLength( ref Digest, ( FSpool != null)?( FSpool ).Length :( 0 ) );
						SBUtils.__Global.Move(FSpool, 0, Digest, 0, ( Digest != null)?( Digest ).Length :( 0 ));
					}
					else
					{
						Digest = FHashFunction.Finish();
						object FreeAndNilTemp = FHashFunction;
						SBUtils.__Global.FreeAndNil( ref FreeAndNilTemp );
						FHashFunction = (TElBuiltInHashFunction)FreeAndNilTemp;
					}
					TLInt LP, LG, LX, LA, LB, LM;
					SBMath.__Global.LCreate(out LP);
					SBMath.__Global.LCreate(out LG);
					SBMath.__Global.LCreate(out LX);
					SBMath.__Global.LCreate(out LA);
					SBMath.__Global.LCreate(out LB);
					SBMath.__Global.LCreate(out LM);
					try
					{
						// The synchronous path is taken when the key is not a
						// TElBuiltInElgamalCryptoKey or has no pending FToken. It reads P, G and X
						// from the key and signs the digest, and the resulting pair lands in LA
						// and LB.
						if (KeyMaterial is TElBuiltInElgamalCryptoKey ? ((TElBuiltInElgamalCryptoKey)KeyMaterial).FToken == null : true)
						{
							PBuf = KeyMaterial.GetKeyProp( (byte[])( SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_P ), SBUtils.__Global.EmptyBuffer );
							XBuf = KeyMaterial.GetKeyProp( (byte[])( SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_X ), SBUtils.__Global.EmptyBuffer );
							GBuf = KeyMaterial.GetKeyProp( (byte[])( SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_G ), SBUtils.__Global.EmptyBuffer );
							SBUtils.__Global.PointerToLInt( ref LM, Digest );
							SBUtils.__Global.PointerToLInt( ref LP, PBuf );
							SBUtils.__Global.PointerToLInt( ref LG, GBuf );
							SBUtils.__Global.PointerToLInt( ref LX, XBuf );
							SBElgamal.__Global.Sign(LM, LP, LG, LX, LA, LB);
						}
						else
						{
							XBuf = KeyMaterial.GetKeyProp( (byte[])( SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_X ), SBUtils.__Global.EmptyBuffer );
							SBUtils.__Global.PointerToLInt( ref LX, XBuf );
							// On the token path only X and the digest are converted; P and G are
							// not read, and EndElgamalSigning completes the computation the token
							// refers to.
							SBUtils.__Global.PointerToLInt( ref LM, Digest, 0, ( Digest != null)?( Digest ).Length :( 0 ) );
							try
							{
								SBPKIAsync.__Global.GetGlobalAsyncCalculator().EndElgamalSigning(((TElBuiltInElgamalCryptoKey)KeyMaterial).FToken, LX, LM, LA, LB);
							}
							finally
							{
								// Runs even if EndElgamalSigning throws. When the key owns its
								// token, the token is freed and FToken becomes null, so the key's
								// next operation takes the synchronous path.
								TElBuiltInElgamalCryptoKey Key = (TElBuiltInElgamalCryptoKey)KeyMaterial;
								if (Key.FReleaseToken)
								{
									object TokenTemp = Key.FToken;
									SBUtils.__Global.FreeAndNil( ref TokenTemp );
									Key.FToken = (SBPKIAsync.TElPublicKeyComputationToken)TokenTemp;
								}
							}
						}
						// The multiplication by 4 turns the big integer's Length into a byte
						// count. For example, a Length of 32 gives a 128-byte buffer.
						SBUtils.__Global.SetLength( ref ABuf, LA.Length * 4 );
						SBUtils.__Global.SetLength( ref BBuf, LB.Length * 4 );
						SBUtils.__Global.LIntToPointer(LA, ref ABuf);
						SBUtils.__Global.LIntToPointer(LB, ref BBuf);
						// EncodeResult is called twice. The first call, with a zero size and no
						// buffer, leaves the needed length in EncodedSize; the buffer is sized to
						// it and the second call fills it.
						EncodedSize = 0;
						SBElgamal.__Global.EncodeResult(ABuf, BBuf, ref Encoded, ref EncodedSize);
						SBUtils.__Global.SetLength( ref Encoded, EncodedSize );
						SBElgamal.__Global.EncodeResult(ABuf, BBuf, ref Encoded, ref EncodedSize);
						WriteToOutput(Encoded, 0, EncodedSize);
					}
					finally
					{
						SBMath.__Global.LDestroy(ref LP);
						SBMath.__Global.LDestroy(ref LG);
						SBMath.__Global.LDestroy(ref LX);
						SBMath.__Global.LDestroy(ref LA);
						SBMath.__Global.LDestroy(ref LB);
						SBMath.__Global.LDestroy(ref LM);
					}
					// Set only after a successful signature; an exception above leaves it false,
					// so a retry recomputes.
					FFinished = true;
				}
				// When output goes to a stream nothing is copied here and Size is left unchanged.
				if (! ( FOutputIsStream ) )
				{
					// A null Buffer acts as a size query: Size returns the length of FOutput and
					// nothing is copied. A non-null buffer must be at least FOutput's length,
					// otherwise "Buffer too small" is thrown.
					if (Buffer == null)
						Size = ( FOutput != null)?( FOutput ).Length :( 0 );
					else
						if (Size >= (( FOutput != null)?( FOutput ).Length :( 0 )))
						{
							Size = ( FOutput != null)?( FOutput ).Length :( 0 );
							SBUtils.__Global.Move(FOutput, 0, Buffer, StartIndex, Size);
						}
						else
							throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Buffer too small");
				}
			}
			finally
			{
				// The local buffers are dropped in finally, so they are released on both success
				// and error.
				Digest = null;
				ABuf = null;
				BBuf = null;
				Encoded = null;
				PBuf = null;
				GBuf = null;
				XBuf = null;
			}
		}

		/// <summary>
		/// Encryption needs a public key; the input gathered in FSpool is encrypted as a single big
		/// integer in EncryptFinal.
		/// </summary>
		public override void EncryptInit()
		{
			if (FKeyMaterial == null)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			if (! ( FKeyMaterial.IsPublic ) )
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			SBUtils.__Global.SetLength( ref FSpool, 0 );
		}

		/// <summary>
		/// Chunks are appended, so a message split across calls is encrypted as one value.
		/// </summary>
		public override void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int OldLength = ( FSpool != null)?( FSpool ).Length :( 0 );
			SBUtils.__Global.SetLength( ref FSpool, OldLength + Size );
			SBUtils.__Global.Move(Buffer, Index, FSpool, OldLength, Size);
		}

		/// <summary>
		/// The whole spool becomes the integer LSource. Unlike SignFinal there is no FFinished
		/// guard and no copy to a caller's buffer; the encoded pair only goes to WriteToOutput.
		/// </summary>
		public override void EncryptFinal()
		{
			int EncodedSize;
			byte[] ABuf = default(byte[]);
			byte[] BBuf = default(byte[]);
			byte[] Encoded = default(byte[]);
			byte[] PBuf = default(byte[]);
			byte[] GBuf = default(byte[]);
			byte[] YBuf = default(byte[]);
			TLInt LSource, LP, LG, LY, LA, LB;
			try
			{
				SBMath.__Global.LCreate(out LSource);
				SBMath.__Global.LCreate(out LP);
				SBMath.__Global.LCreate(out LG);
				SBMath.__Global.LCreate(out LY);
				SBMath.__Global.LCreate(out LA);
				SBMath.__Global.LCreate(out LB);
				try
				{
					// The same dispatch as in SignFinal: without a token, P, G and Y are read from
					// the key and Encrypt runs directly. With a token, the async calculator
					// finishes the encryption of LSource.
					if (KeyMaterial is TElBuiltInElgamalCryptoKey ? ((TElBuiltInElgamalCryptoKey)KeyMaterial).FToken == null : true)
					{
						PBuf = KeyMaterial.GetKeyProp( (byte[])( SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_P ), SBUtils.__Global.EmptyBuffer );
						GBuf = KeyMaterial.GetKeyProp( (byte[])( SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_G ), SBUtils.__Global.EmptyBuffer );
						YBuf = KeyMaterial.GetKeyProp( (byte[])( SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_Y ), SBUtils.__Global.EmptyBuffer );
						SBUtils.__Global.PointerToLInt( ref LSource, FSpool );
						SBUtils.__Global.PointerToLInt( ref LP, PBuf );
						SBUtils.__Global.PointerToLInt( ref LG, GBuf );
						SBUtils.__Global.PointerToLInt( ref LY, YBuf );
						SBElgamal.__Global.Encrypt(LSource, LP, LG, LY, LA, LB);
					}
					else
					{
						// The finally below releases an owned token even when EndElgamalEncryption
						// throws.
						try
						{
							SBUtils.__Global.PointerToLInt( ref LSource, FSpool );
							SBPKIAsync.__Global.GetGlobalAsyncCalculator().EndElgamalEncryption(((TElBuiltInElgamalCryptoKey)KeyMaterial).FToken, LSource, LA, LB);
						}
						finally
						{
							TElBuiltInElgamalCryptoKey Key = (TElBuiltInElgamalCryptoKey)KeyMaterial;
							if (Key.FReleaseToken)
							{
								object TokenTemp = Key.FToken;
								SBUtils.__Global.FreeAndNil( ref TokenTemp );
								Key.FToken = (SBPKIAsync.TElPublicKeyComputationToken)TokenTemp;
							}
						}
					}
					// The two ciphertext halves are serialized and encoded with the same two-pass
					// EncodeResult sequence as the signature.
					SBUtils.__Global.SetLength( ref ABuf, LA.Length * 4 );
					SBUtils.__Global.SetLength( ref BBuf, LB.Length * 4 );
					SBUtils.__Global.LIntToPointer(LA, ref ABuf);
					SBUtils.__Global.LIntToPointer(LB, ref BBuf);
					EncodedSize = 0;
					SBElgamal.__Global.EncodeResult(ABuf, BBuf, ref Encoded, ref EncodedSize);
					SBUtils.__Global.SetLength( ref Encoded, EncodedSize );
					SBElgamal.__Global.EncodeResult(ABuf, BBuf, ref Encoded, ref EncodedSize);
					WriteToOutput(Encoded, 0, EncodedSize);
				}
				finally
				{
					SBMath.__Global.LDestroy(ref LSource);
					SBMath.__Global.LDestroy(ref LP);
					SBMath.__Global.LDestroy(ref LG);
					SBMath.__Global.LDestroy(ref LY);
					SBMath.__Global.LDestroy(ref LA);
					SBMath.__Global.LDestroy(ref LB);
				}
			}
			finally
			{
				ABuf = null;
				BBuf = null;
				Encoded = null;
				PBuf = null;
				GBuf = null;
				YBuf = null;
			}
		}

		/// <summary>
		/// Decryption needs a secret key and decodes whatever has been collected in FSpool.
		/// </summary>
		public override void DecryptInit()
		{
			if (FKeyMaterial == null)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			if (! ( FKeyMaterial.IsSecret ) )
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			SBUtils.__Global.SetLength( ref FSpool, 0 );
		}

		public override void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int OldLength = ( FSpool != null)?( FSpool ).Length :( 0 );
			SBUtils.__Global.SetLength( ref FSpool, OldLength + Size );
			SBUtils.__Global.Move(Buffer, Index, FSpool, OldLength, Size);
		}

		/// <summary>
		/// Always takes the synchronous path from the key's P, G and X; a token on the key is not
		/// consulted.
		/// </summary>
		public override void DecryptFinal()
		{
			int ASize, BSize, OutSize;
			byte[] ABuf = default(byte[]);
			byte[] BBuf = default(byte[]);
			byte[] Output = default(byte[]);
			byte[] PBuf = default(byte[]);
			byte[] GBuf = default(byte[]);
			byte[] XBuf = default(byte[]);
			TLInt LResult, LP, LG, LX, LA, LB;
			try
			{
				SBMath.__Global.LCreate(out LResult);
				SBMath.__Global.LCreate(out LP);
				SBMath.__Global.LCreate(out LG);
				SBMath.__Global.LCreate(out LX);
				SBMath.__Global.LCreate(out LA);
				SBMath.__Global.LCreate(out LB);
				try
				{
					PBuf = KeyMaterial.GetKeyProp( (byte[])( SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_P ), SBUtils.__Global.EmptyBuffer );
					GBuf = KeyMaterial.GetKeyProp( (byte[])( SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_G ), SBUtils.__Global.EmptyBuffer );
					XBuf = KeyMaterial.GetKeyProp( (byte[])( SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_X ), SBUtils.__Global.EmptyBuffer );
					SBUtils.__Global.PointerToLInt( ref LResult, FSpool );
					SBUtils.__Global.PointerToLInt( ref LP, PBuf );
					SBUtils.__Global.PointerToLInt( ref LG, GBuf );
					SBUtils.__Global.PointerToLInt( ref LX, XBuf );
					// DecodeResult is called twice: the first call with zero sizes reports the
					// lengths of the two halves, the buffers are sized to them, and the second
					// call fills them.
					ASize = 0;
					BSize = 0;
					SBElgamal.__Global.DecodeResult(FSpool, ref ABuf, ref ASize, ref BBuf, ref BSize);
					SBUtils.__Global.SetLength( ref ABuf, ASize );
					SBUtils.__Global.SetLength( ref BBuf, BSize );
					SBElgamal.__Global.DecodeResult(FSpool, ref ABuf, ref ASize, ref BBuf, ref BSize);
					// The explicit sizes limit the conversion to the decoded byte counts.
					SBUtils.__Global.PointerToLInt( ref LA, ABuf, ASize );
					SBUtils.__Global.PointerToLInt( ref LB, BBuf, BSize );
					SBElgamal.__Global.Decrypt(LP, LG, LX, LA, LB, LResult);
					// OutSize starts at the word-aligned byte length of the result, e.g. a Length
					// of 8 gives 32. Because it is passed by reference, the count written
					// afterwards is whatever LIntToPointer leaves in it.
					OutSize = LResult.Length * 4;
					SBUtils.__Global.SetLength( ref Output, OutSize );
					SBUtils.__Global.LIntToPointer(LResult, ref Output, ref OutSize);
					WriteToOutput(Output, 0, OutSize);
				}
				finally
				{
					SBMath.__Global.LDestroy(ref LResult);
					SBMath.__Global.LDestroy(ref LP);
					SBMath.__Global.LDestroy(ref LG);
					SBMath.__Global.LDestroy(ref LX);
					SBMath.__Global.LDestroy(ref LA);
					SBMath.__Global.LDestroy(ref LB);
				}
			}
			finally
			{
				ABuf = null;
				BBuf = null;
				Output = null;
				PBuf = null;
				GBuf = null;
				XBuf = null;
			}
		}

		/// <summary>
		/// Verification needs a public key. SigSize bytes of Signature starting at Index are copied
		/// into FSignature, so the caller's array may change after this call.
		/// </summary>
		public override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (FKeyMaterial == null)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			if (! ( FKeyMaterial.IsPublic ) )
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			SBUtils.__Global.SetLength( ref FSpool, 0 );
			SBUtils.__Global.SetLength( ref FSignature, SigSize );
			SBUtils.__Global.Move(Signature, Index, FSignature, 0, SigSize);
			// As in SignInit, the hash object is built from the current FHashAlgorithm only when
			// the input is raw data.
			if (! ( FInputIsHash ) )
				FHashFunction = new TElBuiltInHashFunction(FHashAlgorithm, null, null);
		}

		/// <summary>
		/// Same accumulation rule as SignUpdate: digest chunks are concatenated, and raw data goes
		/// to the hash object.
		/// </summary>
		public override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			if (FInputIsHash)
			{
				int OldLength = ( FSpool != null)?( FSpool ).Length :( 0 );
				SBUtils.__Global.SetLength( ref FSpool, OldLength + Size );
				SBUtils.__Global.Move(Buffer, Index, FSpool, OldLength, Size);
			}
			else
				FHashFunction.Update(Buffer, Index, Size);
		}

		/// <summary>
		/// Returns 0 when the signature verifies and 1 when it fails to decode or does not match.
		/// It throws only for errors such as missing key properties.
		/// </summary>
		public override int VerifyFinal()
		{
			int ASize, BSize;
			byte[] ABuf = default(byte[]);
			byte[] BBuf = default(byte[]);
			byte[] Digest = default(byte[]);
			byte[] PBuf = default(byte[]);
			byte[] GBuf = default(byte[]);
			byte[] YBuf = default(byte[]);
			TLInt LM, LP, LG, LY, LA, LB;
			try
			{
				// The digest is obtained as in SignFinal, and the hash object is freed here.
				if (FInputIsHash)
				{
					SBUtils.__Global.SetLength( ref Digest, ( FSpool != null)?( FSpool ).Length :( 0 ) );
					SBUtils.__Global.Move(FSpool, 0, Digest, 0, ( FSpool != null)?( FSpool ).Length :( 0 ));
				}
				else
				{
					Digest = FHashFunction.Finish();
					object FreeAndNilTemp2 = FHashFunction;
					SBUtils.__Global.FreeAndNil( ref FreeAndNilTemp2 );
					FHashFunction = (TElBuiltInHashFunction)FreeAndNilTemp2;
				}
				SBMath.__Global.LCreate(out LM);
				SBMath.__Global.LCreate(out LP);
				SBMath.__Global.LCreate(out LG);
				SBMath.__Global.LCreate(out LY);
				SBMath.__Global.LCreate(out LA);
				SBMath.__Global.LCreate(out LB);
				try
				{
					PBuf = KeyMaterial.GetKeyProp( (byte[])( SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_P ), SBUtils.__Global.EmptyBuffer );
					GBuf = KeyMaterial.GetKeyProp( (byte[])( SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_G ), SBUtils.__Global.EmptyBuffer );
					YBuf = KeyMaterial.GetKeyProp( (byte[])( SBCryptoProv.__Global.SB_KEYPROP_ELGAMAL_Y ), SBUtils.__Global.EmptyBuffer );
					SBUtils.__Global.PointerToLInt( ref LM, FSpool );
					SBUtils.__Global.PointerToLInt( ref LP, PBuf );
					SBUtils.__Global.PointerToLInt( ref LG, GBuf );
					SBUtils.__Global.PointerToLInt( ref LY, YBuf );
					ASize = 0;
					BSize = 0;
					// The saved signature is decoded with the size query followed by the fill
					// call. Only the second call's result is checked, and a false result returns 1
					// without reaching Verify.
					SBElgamal.__Global.DecodeResult(FSignature, ref ABuf, ref ASize, ref BBuf, ref BSize);
					SBUtils.__Global.SetLength( ref ABuf, ASize );
					SBUtils.__Global.SetLength( ref BBuf, BSize );
					if (! ( SBElgamal.__Global.DecodeResult(FSignature, ref ABuf, ref ASize, ref BBuf, ref BSize) ) )
						return 1;
					SBUtils.__Global.PointerToLInt( ref LA, ABuf, ASize );
					SBUtils.__Global.PointerToLInt( ref LB, BBuf, BSize );
					// LM is loaded from Digest here, replacing the value converted from FSpool
					// earlier, so Verify checks the signature against the digest.
					SBUtils.__Global.PointerToLInt( ref LM, Digest );
					if (SBElgamal.__Global.Verify(LM, LP, LG, LY, LA, LB))
						return 0;
					else
						return 1;
				}
				finally
				{
					SBMath.__Global.LDestroy(ref LM);
					SBMath.__Global.LDestroy(ref LP);
					SBMath.__Global.LDestroy(ref LG);
					SBMath.__Global.LDestroy(ref LY);
					SBMath.__Global.LDestroy(ref LA);
					SBMath.__Global.LDestroy(ref LB);
				}
			}
			finally
			{
				ABuf = null;
				BBuf = null;
				Digest = null;
				PBuf = null;
				GBuf = null;
				YBuf = null;
			}
		}

		/// <summary>
		/// Estimates output length from the key's size in bytes, for example Bits 2048 gives
		/// KeySize 256. Key material with another algorithm is rejected first.
		/// </summary>
		public override long EstimateOutputSize(byte[] InBuffer, long InIndex, long InSize, TSBBuiltInPublicKeyOperation Operation)
		{
			int KeySize;
			long Result = 0;
			if (KeyMaterial.Algorithm != 29699)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Bad key material");
			KeySize = KeyMaterial.Bits >> 3;
			// For encryption, input longer than the key's byte size is refused, e.g. 300 bytes
			// against a 256-byte key.
			if (Operation == TSBBuiltInPublicKeyOperation.pkoEncrypt & InSize > KeySize)
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Input too long");
			switch (Operation)
			{
				case TSBBuiltInPublicKeyOperation.pkoEncrypt:
				case TSBBuiltInPublicKeyOperation.pkoSignDetached:
					// Room for two key-sized integers plus 16 bytes for the encoding, so a
					// 256-byte key gives 528.
					Result = KeySize * 2 + 16;
					break;
				case TSBBuiltInPublicKeyOperation.pkoDecrypt:
					Result = KeySize;
					break;
				// Verification writes no output. Operations not listed here also return 0.
				case TSBBuiltInPublicKeyOperation.pkoVerify:
					Result = 0;
					break;
			}
			return Result;
		}

		/// <summary>
		/// The constructors use this result to check which algorithms are supported.
		/// </summary>
		public override TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		/// <summary>
		/// The static helpers forward to the shared metaclass instance, so they return what the
		/// instance methods below return.
		/// </summary>
		protected static string GetDescription()
		{
			return MetaClass.instance.GetDescription();
		}

		protected static string GetName()
		{
			return MetaClass.instance.GetName();
		}

		protected static bool IsAlgorithmSupported(byte[] OID)
		{
			return MetaClass.instance.IsAlgorithmSupported(OID);
		}

		protected static bool IsAlgorithmSupported(int Alg)
		{
			return MetaClass.instance.IsAlgorithmSupported(Alg);
		}

		/// <summary>
		/// Set this before SignInit or VerifyInit; it is used only when FInputIsHash is false.
		/// </summary>
		public int HashAlgorithm
		{
			get
			{
				return FHashAlgorithm;
			}
			set
			{
				FHashAlgorithm = value;
			}
		}
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		new public class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass
		{
			protected internal MetaClass() {}
			public static TElBuiltInElgamalPublicKeyCrypto.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			/// <summary>
			/// The one shared instance, returned by Instance and by GetMetaClass.
			/// </summary>
			internal readonly static new MetaClass instance = new MetaClass();
			public override Type ActualType
			{
				get
				{
					return typeof(TElBuiltInElgamalPublicKeyCrypto);
				}
			}
			
			public override object @new()
			{
				return new TElBuiltInElgamalPublicKeyCrypto();
			}
			
			public override object @new(int Alg)
			{
				return new TElBuiltInElgamalPublicKeyCrypto(Alg);
			}
			
			public override object @new(byte[] OID)
			{
				return new TElBuiltInElgamalPublicKeyCrypto(OID);
			}
			
			protected internal override string GetDescription()
			{
				return "Implements Elgamal encryption and signing functions";
			}
			
			protected internal override string GetName()
			{
				return "Elgamal";
			}
			
			/// <summary>
			/// No OID is recognized, so the OID constructor always throws.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				return false;
			}
			
			/// <summary>
			/// The only supported algorithm is the integer 29699, the same value SetKeyMaterial and
			/// EstimateOutputSize require of the key.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				return Alg == 29699;
			}
		}
		
	}
	
}
