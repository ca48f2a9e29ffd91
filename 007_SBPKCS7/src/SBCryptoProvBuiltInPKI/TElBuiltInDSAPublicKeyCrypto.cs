/*
 * Signs and verifies with DSA as a built-in public-key crypto provider. A caller sets key
 * material, then calls SignInit, SignUpdate as often as needed and SignFinal, or the same three
 * steps for verifying. Init creates the hash function that Update feeds, unless FInputIsHash is
 * set; in that case Update appends the caller's ready digest to FSpool. The Final methods take the
 * digest and pass it to SBDSA with the key's P, Q, G and X or Y values. Signing can instead finish
 * an asynchronous computation held as a token on the key, and the nested MetaClass singleton names
 * the algorithm, checks OIDs and codes, and creates instances.
 */
using System;
using System.Runtime.InteropServices;
using SBCryptoProv;
using SBCryptoProvBuiltIn;

namespace SBCryptoProvBuiltInPKI
{
	#region Begin types declaration

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElBuiltInDSAPublicKeyCrypto : TElBuiltInPublicKeyCrypto
	{
		#region Variables declaration

		/// <summary>
		/// Algorithm OID chosen by the constructor; it is empty when the parameterless constructor
		/// is used.
		/// </summary>
		protected internal byte[] FOID;
		/// <summary>
		/// In hash-input mode, collects the bytes passed to each Update call; Init resets it to
		/// zero length.
		/// </summary>
		protected internal byte[] FSpool;
		protected internal SBCryptoProvBuiltInHash.TElBuiltInHashFunction FHashFunction;
		/// <summary>
		/// Copy of the encoded signature taken by VerifyInit and decoded later in VerifyFinal.
		/// </summary>
		protected internal byte[] FSignature;

		#endregion

		#region Methods declaration

		/// <summary>
		/// Maps the key's hash-algorithm OID property to an algorithm code, falling back to SHA-1
		/// when the OID is not recognised; without key material it returns the unknown code.
		/// </summary>
		protected internal int GetUsedHashFunction()
		{
			int result = 0;
			byte[] Param = null;
			int WU9Alg = 0;
			try
			{
				if (FKeyMaterial != null)
				{
					Param = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM, SBUtils.__Global.EmptyBuffer);
					WU9Alg = SBUtils.__Global.GetHashAlgorithmByOID(Param);
					if (WU9Alg == SBConstants.__Global.SB_ALGORITHM_UNKNOWN)
						WU9Alg = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
				}
				else
					WU9Alg = SBConstants.__Global.SB_ALGORITHM_UNKNOWN;

				result = WU9Alg;
				return result;
			}
			finally
			{
				Param = null;
			}
		}

		protected override bool GetSupportsEncryption()
		{
			return false;
		}

		protected override bool GetSupportsSigning()
		{
			return true;
		}

		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			// Rejects any key whose Algorithm is not this fixed code, so later casts and DSA
			// property reads match the key type.
			if (Material.Algorithm != 29698)
				throw new EElBuiltInCryptoProviderError(@"Bad key material");

			FKeyMaterial = Material;
		}

		protected override void WriteToOutput(byte[] Buffer, int Index, int Size)
		{
			base.WriteToOutput(Buffer, Index, Size);
		}

		protected override void Reset()
		{
			// Clearing FInputIsHash after the base reset puts the next operation back into hashing
			// the raw input.
			base.Reset();
			FInputIsHash = false;
		}

		protected override void Dispose(bool Disposing)
		{
			// The IsDestroying guard keeps a second dispose from running this cleanup again; the
			// base dispose still runs in the finally block whenever the guard passes.
			if (!this.IsDestroying())
			{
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
		}

		public TElBuiltInDSAPublicKeyCrypto()
		{
			FOID = SBUtils.__Global.EmptyBuffer;
		}

		public TElBuiltInDSAPublicKeyCrypto(byte[] OID)
			:
			base()
		{
			// FOID is stored before the check, so the exception text can show the OID that was
			// rejected.
			FOID = OID;
			if (!((TElBuiltInDSAPublicKeyCrypto.MetaClass)this.GetMetaClass()).IsAlgorithmSupported(OID))
				throw new EElBuiltInCryptoProviderError(string.Format(@"Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(OID)));
		}

		public TElBuiltInDSAPublicKeyCrypto(int Alg)
			:
			base()
		{
			FOID = SBUtils.__Global.EmptyBuffer;
			// An unsupported code leaves FOID empty, which makes the check below throw. A
			// supported code looks up the public-key OID first and uses the signature-algorithm
			// OID only if that lookup gives nothing.
			if (((TElBuiltInDSAPublicKeyCrypto.MetaClass)this.GetMetaClass()).IsAlgorithmSupported(Alg))
			{
				FOID = SBUtils.__Global.GetOIDByPKAlgorithm(Alg);
				if ((FOID == null) || (FOID.Length == 0))
					FOID = SBUtils.__Global.GetOIDBySigAlgorithm(Alg);
			}
			
			if (SBUtils.__Global.CompareContent(FOID, SBUtils.__Global.EmptyBuffer))
				throw new EElBuiltInCryptoProviderError(string.Format(@"Unsupported algorithm ({0})", (Int32)(Alg)));
		}

		/// <summary>
		/// Encodes r and s into one signature blob. SigSize is the caller's capacity on entry and
		/// the encoded length on exit. If the encoding is longer than the capacity, nothing is
		/// copied, so a call with too small a SigSize works as a size query.
		/// </summary>
		public void EncodeSignature(byte[] R, int RIndex, int RSize, byte[] S, int SIndex, int SSize, ref byte[] Sig, int SigIndex, ref int SigSize)
		{
			byte[] RR = null;
			byte[] SS = null;
			byte[] _Sig = null;
			int _SigSize = 0;
			try
			{
				RR = SBUtils.__Global.Copy(R, RIndex, RSize);
				SS = SBUtils.__Global.Copy(S, SIndex, SSize);
				SBUtils.__Global.SetLength(ref _Sig, SigSize);
				_SigSize = SigSize;
				SBDSA.__Global.EncodeSignature(RR, SS, ref _Sig, ref _SigSize);
				if (_SigSize <= SigSize)
					SBUtils.__Global.Move(_Sig, 0, Sig, SigIndex, _SigSize);
				SigSize = _SigSize;
			}
			finally
			{
				RR = null;
				SS = null;
				_Sig = null;
			}
		}

		/// <summary>
		/// Splits an encoded signature into r and s. RSize and SSize are capacities on entry and
		/// the actual lengths on exit. The bytes are copied only if both parts fit; otherwise the
		/// caller receives just the required sizes.
		/// </summary>
		public void DecodeSignature(byte[] Sig, int SigIndex, int SigSize, ref byte[] R, int RIndex, ref int RSize, ref byte[] S, int SIndex, ref int SSize)
		{
			byte[] _R = null;
			byte[] _S = null;
			byte[] SS = null;
			int _RSize = 0;
			int _SSize = 0;
			try
			{
				SS = SBUtils.__Global.Copy(Sig, SigIndex, SigSize);
				SBUtils.__Global.SetLength(ref _R, RSize);
				SBUtils.__Global.SetLength(ref _S, SSize);
				_RSize = RSize;
				_SSize = SSize;
				SBDSA.__Global.DecodeSignature(SS, ref _R, ref _RSize, ref _S, ref _SSize);
				if ((_RSize <= RSize) && (_SSize <= SSize))
				{
					SBUtils.__Global.Move(_R, 0, R, RIndex, _RSize);
					SBUtils.__Global.Move(_S, 0, S, SIndex, _SSize);
				}

				RSize = _RSize;
				SSize = _SSize;
			}
			finally
			{
				_R = null;
				_S = null;
				SS = null;
			}
		}

		public override void SignInit(bool Detached)
		{
			// Signing needs a secret key. SignInit must run before SignUpdate, because in hashing
			// mode it creates the FHashFunction that SignUpdate feeds.
			if (!FKeyMaterial.IsSecret)
				throw new EElBuiltInCryptoProviderError(@"Bad key material");

			SBUtils.__Global.SetLength(ref FSpool, 0);
			if (!FInputIsHash)
				FHashFunction = new SBCryptoProvBuiltInHash.TElBuiltInHashFunction(this.GetUsedHashFunction(), null, null);
		}

		public override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			if (FInputIsHash)
			{
				// Each call grows FSpool by Size and appends the bytes, so a digest split over
				// several calls is joined in order.
				int Len = (FSpool != null) ? FSpool.Length : 0;
				SBUtils.__Global.SetLength(ref FSpool, Len + Size);
				SBUtils.__Global.Move(Buffer, Index, FSpool, Len, Size);
			}
			else
				FHashFunction.Update(Buffer, Index, Size);
		}

		public override void SignFinal(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			byte[] Spool = null;
			int R1LSize = 0;
			int R2LSize = 0;
			int RSize = 0;
			byte[] R1L = null;
			byte[] R2L = null;
			byte[] R = null;
			SBMath.TLInt R1;
			SBMath.TLInt R2;
			SBMath.TLInt R3;
			byte[] PL = null;
			byte[] Q = null;
			byte[] G = null;
			byte[] X = null;
			TElBuiltInDSACryptoKey Material = null;
			object Temp = null;
			SBPKIAsync.TElPublicKeyAsyncCalculator WrC = null;
			SBPKIAsync.TElPublicKeyComputationToken WrCT = null;
			try
			{
				// FFinished makes the signature get computed only once. Later calls skip straight
				// to returning the buffered output.
				if (!FFinished)
				{
					if (FInputIsHash)
					{
						SBUtils.__Global.SetLength(ref Spool, ((FSpool != null) ? FSpool.Length : 0));
						SBUtils.__Global.Move(FSpool, 0, Spool, 0, ((Spool != null) ? Spool.Length : 0));
					}
					else
					{
						// Finishing releases the hash object, so a new SignInit is needed before
						// any further SignUpdate.
						Spool = FHashFunction.Finish();
						Temp = FHashFunction;
						SBUtils.__Global.FreeAndNil(ref Temp);
						FHashFunction = Temp as SBCryptoProvBuiltInHash.TElBuiltInHashFunction;
					}

					// Without an asynchronous token the signature is computed here from the key's
					// P, Q, G and X.
					if (((FKeyMaterial as TElBuiltInDSACryptoKey) == null) || (((TElBuiltInDSACryptoKey)(FKeyMaterial)).FToken == null))
					{
						R1LSize = 0;
						R2LSize = 0;
						PL = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, null);
						Q = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, null);
						G = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, null);
						X = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_X, null);
						// This first call is made only to learn the sizes of r and s. Its return
						// value is ignored, and the second call below, with buffers of those
						// sizes, is the one that is checked.
						SBDSA.__Global.SignEx(Spool, ((Spool != null) ? Spool.Length : 0), PL, ((PL != null) ? PL.Length : 0), Q, ((Q != null) ? Q.Length : 0), G, ((G != null) ? G.Length : 0), X, ((X != null) ? X.Length : 0), ref R1L, ref R1LSize, ref R2L, ref R2LSize);
						SBUtils.__Global.SetLength(ref R1L, R1LSize);
						SBUtils.__Global.SetLength(ref R2L, R2LSize);
						if (!SBDSA.__Global.SignEx(Spool, ((Spool != null) ? Spool.Length : 0), PL, ((PL != null) ? PL.Length : 0), Q, ((Q != null) ? Q.Length : 0), G, ((G != null) ? G.Length : 0), X, ((X != null) ? X.Length : 0), ref R1L, ref R1LSize, ref R2L, ref R2LSize))
							throw new EElBuiltInCryptoProviderError(@"Signing failed");
					}
					else
					{
						// With a token, the asynchronous calculator finishes the signature from X
						// and the digest and returns r and s as big integers.
						try
						{
							SBMath.__Global.LCreate(out R1);
							SBMath.__Global.LCreate(out R2);
							SBMath.__Global.LCreate(out R3);
							try
							{
								X = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_X, null);
								SBUtils.__Global.PointerToLInt(ref R1, X, 0, ((X != null) ? X.Length : 0));
								WrC = SBPKIAsync.__Global.GetGlobalAsyncCalculator();
								WrCT = ((TElBuiltInDSACryptoKey)(FKeyMaterial)).FToken;
								WrC.EndDSASigning(WrCT, R1, Spool, 0, ((Spool != null) ? Spool.Length : 0), R2, R3);
								// Buffers are sized at four bytes per unit of Length;
								// LIntToPointer then sets the sizes to the bytes actually written.
								R1LSize = R2.Length * 4;
								R2LSize = R3.Length * 4;
								SBUtils.__Global.SetLength(ref R1L, R1LSize);
								SBUtils.__Global.SetLength(ref R2L, R2LSize);
								SBUtils.__Global.LIntToPointer(R2, ref R1L, 0, ref R1LSize);
								SBUtils.__Global.LIntToPointer(R3, ref R2L, 0, ref R2LSize);
							}
							finally
							{
								SBMath.__Global.LDestroy(ref R1);
								SBMath.__Global.LDestroy(ref R2);
								SBMath.__Global.LDestroy(ref R3);
							}
						}
						finally
						{
							Material = FKeyMaterial as TElBuiltInDSACryptoKey;
							// The token is freed only when the key is flagged to release it. The
							// finally block also runs when signing throws.
							if (Material.FReleaseToken)
							{
								Temp = Material.FToken;
								SBUtils.__Global.FreeAndNil(ref Temp);
								Material.FToken = Temp as SBPKIAsync.TElPublicKeyComputationToken;
							}
						}
					}

					// Same two-pass pattern as above: the first call gives the encoded length, and
					// the second call fills the buffer.
					RSize = 0;
					SBDSA.__Global.EncodeSignature(R1L, R2L, ref R, ref RSize);
					SBUtils.__Global.SetLength(ref R, RSize);
					if (!SBDSA.__Global.EncodeSignature(R1L, R2L, ref R, ref RSize))
						throw new EElBuiltInCryptoProviderError(@"Signing failed");

					WriteToOutput(R, 0, RSize);
					FFinished = true;
				}

				if (!FOutputIsStream)
				{
					// With a null Buffer, only the required Size is returned, so the caller can
					// allocate and call again; the signature is not computed a second time.
					if (Buffer == null)
						Size = (FOutput != null) ? FOutput.Length : 0;
					else
					{
						if (Size >= ((FOutput != null) ? FOutput.Length : 0))
						{
							Size = (FOutput != null) ? FOutput.Length : 0;
							SBUtils.__Global.Move(FOutput, 0, Buffer, StartIndex, Size);
						}
						else
							throw new EElBuiltInCryptoProviderError(@"Buffer too small");
					}
				}
			}
			finally
			{
				Spool = null;
				R1L = null;
				R2L = null;
				R = null;
				PL = null;
				Q = null;
				G = null;
				X = null;
			}
		}

		public override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			byte[] R = null;
			// Verifying needs a public key, and this method must run before VerifyUpdate for the
			// same reason as SignInit.
			if (!FKeyMaterial.IsPublic)
				throw new EElBuiltInCryptoProviderError(@"Bad key material");

			try
			{
				SBUtils.__Global.SetLength(ref FSpool, 0);
				SBUtils.__Global.SetLength(ref R, SigSize);
				SBUtils.__Global.Move(Signature, Index, R, 0, SigSize);
				int Len = SigSize;
				SBUtils.__Global.SetLength(ref FSignature, Len);
				SBUtils.__Global.Move(R, 0, FSignature, 0, Len);
				if (!FInputIsHash)
					FHashFunction = new SBCryptoProvBuiltInHash.TElBuiltInHashFunction(this.GetUsedHashFunction(), null, null);
			}
			finally
			{
				R = null;
			}
		}

		public override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			if (FInputIsHash)
			{
				int Len = (FSpool != null) ? FSpool.Length : 0;
				SBUtils.__Global.SetLength(ref FSpool, Len + Size);
				SBUtils.__Global.Move(Buffer, Index, FSpool, Len, Size);
			}
			else
				FHashFunction.Update(Buffer, Index, Size);
		}

		/// <summary>
		/// Returns 0 when the signature is valid and 1 for any other outcome, including an empty
		/// signature or one that cannot be decoded. Missing key material is thrown as an error
		/// instead.
		/// </summary>
		public override int VerifyFinal()
		{
			byte[] R = null;
			byte[] S = null;
			int RL = 0;
			int SL = 0;
			byte[] H = null;
			byte[] P = null;
			byte[] Q = null;
			byte[] G = null;
			byte[] Y = null;
			object Temp = null;
			try
			{
				if (!FKeyMaterial.IsPublic)
					throw new EElBuiltInCryptoProviderError(@"Bad key material");

				if (FInputIsHash)
				{
					SBUtils.__Global.SetLength(ref H, ((FSpool != null) ? FSpool.Length : 0));
					SBUtils.__Global.Move(FSpool, 0, H, 0, ((FSpool != null) ? FSpool.Length : 0));
					// The spool is emptied here so that a later verification does not start from
					// stale digest bytes.
					SBUtils.__Global.SetLength(ref FSpool, 0);
				}
				else
				{
					H = FHashFunction.Finish();
					Temp = FHashFunction;
					SBUtils.__Global.FreeAndNil(ref Temp);
					FHashFunction = Temp as SBCryptoProvBuiltInHash.TElBuiltInHashFunction;
				}

				if ((((FSignature != null) ? FSignature.Length : 0) <= 0))
					return 1;

				RL = 0; SL = 0;
				// First decode only reports the lengths of r and s; zero lengths mean the blob is
				// unusable.
				SBDSA.__Global.DecodeSignature(FSignature, ref R, ref RL, ref S, ref SL);
				if ((RL <= 0) || (SL <= 0))
					return 1;

				SBUtils.__Global.SetLength(ref R, RL);
				SBUtils.__Global.SetLength(ref S, SL);
				if (!SBDSA.__Global.DecodeSignature(FSignature, ref R, ref RL, ref S, ref SL))
					return 1;

				// The buffers are trimmed again because the second decode may report shorter
				// lengths than the first.
				SBUtils.__Global.SetLength(ref R, RL);
				SBUtils.__Global.SetLength(ref S, SL);
				P = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_P, null);
				Q = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Q, null);
				G = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_G, null);
				Y = FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_Y, null);
				if (SBDSA.__Global.ValidateSignature(H, P, Q, G, Y, R, S))
					return 0;
				else
					return 1;
			}
			finally
			{
				R = null;
				S = null;
				H = null;
				P = null;
				Q = null;
				G = null;
				Y = null;
			}
		}

		/// <summary>
		/// Gives an upper bound on signature size from the bit length of Q. Encrypt, decrypt and
		/// verify are rejected. For example, the default of 160 bits gives (160&gt;&gt;3)&lt;&lt;1
		/// = 40 bytes for r and s, plus 16 for encoding overhead, which is 56; 256 bits gives 80.
		/// </summary>
		public override long EstimateOutputSize(byte[] InBuffer, long InIndex, long InSize, TSBBuiltInPublicKeyOperation Operation)
		{
			long result = 0;
			int QS = 0;
			switch (Operation)
			{
				case TSBBuiltInPublicKeyOperation.pkoEncrypt:
				case TSBBuiltInPublicKeyOperation.pkoDecrypt:
				case TSBBuiltInPublicKeyOperation.pkoVerify:
					throw new EElBuiltInCryptoProviderError(@"Unsupported operation");
			}

			if ((Operation == TSBBuiltInPublicKeyOperation.pkoSign) && (!FKeyMaterial.IsSecret))
				throw new EElBuiltInCryptoProviderError(@"Bad key material");

			// 160 is passed as the fallback value for when the Q-bit-length property gives none.
			QS = SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKeyMaterial.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DSA_QBITS, null), 160);
			result = ((QS >> 3) << 1) + 16;
			return result;
		}

		public override TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass() { return TElBuiltInDSAPublicKeyCrypto.MetaClass.Instance; }

		protected static string GetDescription() { return TElBuiltInDSAPublicKeyCrypto.MetaClass.Instance.GetDescription(); }
		protected static string GetName() { return TElBuiltInDSAPublicKeyCrypto.MetaClass.Instance.GetName(); }
		protected static bool IsAlgorithmSupported(byte[] OID) { return TElBuiltInDSAPublicKeyCrypto.MetaClass.Instance.IsAlgorithmSupported(OID); }
		protected static bool IsAlgorithmSupported(int Alg) { return TElBuiltInDSAPublicKeyCrypto.MetaClass.Instance.IsAlgorithmSupported(Alg); }

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass
		{
			/// <summary>
			/// Single shared instance; the static helpers above and the constructors' checks go
			/// through it.
			/// </summary>
			public static MetaClass Instance { get { return instance; } }

			protected internal MetaClass() : base() { }

			internal static readonly MetaClass instance = new MetaClass();

			public override System.Type ActualType { get { return typeof(TElBuiltInDSAPublicKeyCrypto); } }
			/// <summary>
			/// Factory overloads that mirror the three constructors, so the algorithm-code and OID
			/// overloads throw on unsupported input.
			/// </summary>
			public override object @new() { return new TElBuiltInDSAPublicKeyCrypto(); }
			public override object @new(int Alg) { return new TElBuiltInDSAPublicKeyCrypto(Alg); }
			public override object @new(byte[] OID) { return new TElBuiltInDSAPublicKeyCrypto(OID); }

			protected internal override string GetDescription() { return @"Implements DSA signing functionality"; }
			protected internal override string GetName() { return @"DSA"; }
			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				// Accepts both the plain DSA OID and the DSA-with-SHA-1 OID.
				return (SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA_SHA1));
			}

			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				// Only these two algorithm codes are accepted; the Alg constructor depends on this
				// to find an OID.
				return ((Alg == 4) || (Alg == 5));
			}

		}

		#endregion
	}

	#endregion
}
