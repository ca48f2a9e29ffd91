/*
 * Adds the Elgamal operations to the public-key crypto framework and defines a key material that
 * holds SRP values. For each operation, an Init method checks the key material, clears the shared
 * FSpool buffer and asks a suitable crypto provider for a context in FContext. Update methods
 * append that provider's output to FSpool. The Final method writes FSpool out and releases the
 * context, so calls must run Init, any number of Updates, then Final. TElSRPKeyMaterial keeps its
 * big numbers in one TSRPContext and returns each one as bytes, converted on every property read.
 */
using System;
using SBUtils;
using SBSRP;
using SBMath;

namespace SBPublicKeyCrypto
{
	public partial class TElElGamalPublicKeyCrypto : TElPublicKeyCrypto
	{
		public class MetaClass : TElPublicKeyCrypto.MetaClass
		{
			public static MetaClass Instance
			{
				get
				{ 
					return instance;
				}
			}
			
			internal static readonly MetaClass instance = new MetaClass();
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElElGamalPublicKeyCrypto);
				}
			}
			
			public override object @new()
			{
				return new TElElGamalPublicKeyCrypto();
			}
			
			public override object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElElGamalPublicKeyCrypto(Manager, CryptoProvider);
			}
			
			public override object @new(int Alg, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElElGamalPublicKeyCrypto(Alg, Manager, CryptoProvider);
			}
			
			public override object @new(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElElGamalPublicKeyCrypto(OID, Manager, CryptoProvider);
			}
			
			public override object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
			{
				return new TElElGamalPublicKeyCrypto(CryptoProvider);
			}
			
			public override object @new(int Alg, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null)
			{
				return new TElElGamalPublicKeyCrypto(Alg, CryptoProvider);
			}
			
			public override object @new(byte[] OID, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null)
			{
				return new TElElGamalPublicKeyCrypto(OID, CryptoProvider);
			}
			
			protected internal override string GetDescription()
			{
				return "Implements Elgamal signing and encryption operations.";
			}
			
			protected internal override string GetName()
			{
				return "Elgamal";
			}
			
			/// <summary>
			/// No OID is accepted, so selection by OID never picks this class.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{
				return false;
			}
			
			/// <summary>
			/// Exactly two integer identifiers are accepted: ElGamalAlgorithm and
			/// ElGamalCertAlgorithm.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				return (Alg == ElGamalCertAlgorithm) || (Alg == ElGamalAlgorithm);
			}
			
			protected internal MetaClass() : base()
			{
			}
		}
		
		private const int ElGamalAlgorithm = 29699;
		private const int ElGamalCertAlgorithm = 14;
		private const int Sha1HashAlgorithm = 28929;
		/// <summary>
		/// VerifySuccess, VerifyInvalidSignature and VerifyKeyNotFound are the provider result
		/// codes that VerifyFinal maps to verification results.
		/// </summary>
		private const int VerifySuccess = 0;
		private const int VerifyInvalidSignature = 1;
		private const int VerifyKeyNotFound = 2;
		
		/// <summary>
		/// Collects the provider's output across Update calls and the Final call. Each Init empties
		/// it, and Final writes all of it out at once.
		/// </summary>
		protected internal byte[] FSpool;
		
		/// <summary>
		/// Passes the current FHashAlg to the provider as a hash-algorithm OID, so providers chosen
		/// in the Init methods see the hash setting.
		/// </summary>
		protected internal override void AdjustContextProps(SBCryptoProv.TElCPParameters Params)
		{
			base.AdjustContextProps(Params);
			Params.Add(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBUtils.__Global.GetOIDByHashAlgorithm(FHashAlg), 0);
		}
		
		/// <summary>
		/// Requires key material with a public key, resets the spool and opens a signing context.
		/// Detached selects pkoSignDetached when choosing the provider.
		/// </summary>
		protected internal override void SignInit(bool Detached)
		{
			if (FKeyMaterial == null)
				throw new EElPublicKeyCryptoError("Bad key material");
			if (!FKeyMaterial.PublicKey)
				throw new EElPublicKeyCryptoError("Bad key material");
			SBUtils.__Global.SetLength(ref FSpool, 0);
			SBCryptoProv.TElCPParameters LParams = new SBCryptoProv.TElCPParameters();
			try
			{
				AdjustContextProps(LParams);
				FContext = GetSuitableCryptoProvider(Detached ? TSBPublicKeyOperation.pkoSignDetached : TSBPublicKeyOperation.pkoSign, ElGamalAlgorithm, LParams).SignInit(ElGamalAlgorithm, FKeyMaterial.FKey, Detached, LParams);
			}
			finally
			{
				// The parameter object is freed in finally, so it is released whether the provider
				// lookup or SignInit throws.
				object LObject = LParams;
				SBUtils.__Global.FreeAndNil(ref LObject);
				LParams = LObject as SBCryptoProv.TElCPParameters;
			}
		}
		
		/// <summary>
		/// Appends the signing output for this chunk to FSpool, using the same two-call sizing as
		/// every other Update and Final here.
		/// </summary>
		protected internal override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			int LSize;
			int LInputSize;
			byte[] LTemp = null;
			SBCryptoProv.TElCustomCryptoProvider LProv;
			LProv = FContext.CryptoProvider;
			LInputSize = 0;
			// The first call passes no buffer and a size of zero; the provider reports in
			// LInputSize how many bytes it will produce.
			LProv.SignUpdate(FContext, Buffer, Index, Size, ref LTemp, 0, ref LInputSize);
			LSize = (FSpool == null ? 0 : FSpool.Length);
			// Grows the spool to make room after the existing bytes. For example, 10 spooled bytes
			// and 20 reported give 30, with the write starting at offset 10.
			SBUtils.__Global.SetLength(ref FSpool, (LSize + LInputSize));
			LProv.SignUpdate(FContext, Buffer, Index, Size, ref FSpool, LSize, ref LInputSize);
			// Trims the spool to the old length plus the size the provider actually wrote in the
			// second call.
			SBUtils.__Global.SetLength(ref FSpool, (LSize + LInputSize));
		}
		
		/// <summary>
		/// Sizes and appends the last signing output the same way, emits the whole spool as the
		/// signature and releases the context.
		/// </summary>
		protected internal override void SignFinal()
		{
			int LSize;
			int LInputSize;
			byte[] LTemp = null;
			SBCryptoProv.TElCustomCryptoProvider LProv;
			LProv = FContext.CryptoProvider;
			LInputSize = 0;
			LProv.SignFinal(FContext, ref LTemp, 0, ref LInputSize);
			LSize = (FSpool == null ? 0 : FSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, (LSize + LInputSize));
			LProv.SignFinal(FContext, ref FSpool, LSize, ref LInputSize);
			SBUtils.__Global.SetLength(ref FSpool, (LSize + LInputSize));
			// The whole accumulated spool is written to output, not only the bytes from this final
			// call.
			WriteToOutput(FSpool, 0, (FSpool == null ? 0 : FSpool.Length));
			// Release ends the context, so a new SignInit is needed before signing again.
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		
		/// <summary>
		/// Needs key material with a public key; opens an encryption context through a provider
		/// that supports pkoEncrypt.
		/// </summary>
		protected internal override void EncryptInit()
		{
			if (FKeyMaterial == null)
				throw new EElPublicKeyCryptoError("Bad key material");
			if (!FKeyMaterial.PublicKey)
				throw new EElPublicKeyCryptoError("Bad key material");
			SBUtils.__Global.SetLength(ref FSpool, 0);
			SBCryptoProv.TElCPParameters LParams = new SBCryptoProv.TElCPParameters();
			try
			{
				AdjustContextProps(LParams);
				FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoEncrypt, ElGamalAlgorithm, LParams).EncryptInit(ElGamalAlgorithm, 0, FKeyMaterial.FKey, LParams);
			}
			finally
			{
				object LObject = LParams;
				SBUtils.__Global.FreeAndNil(ref LObject);
				LParams = LObject as SBCryptoProv.TElCPParameters;
			}
		}
		
		/// <summary>
		/// Appends this chunk's ciphertext to FSpool using the query-then-write sizing.
		/// </summary>
		protected internal override void EncryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int LSize;
			int LInputSize;
			byte[] LTemp = null;
			SBCryptoProv.TElCustomCryptoProvider LProv;
			LProv = FContext.CryptoProvider;
			LInputSize = 0;
			LProv.EncryptUpdate(FContext, Buffer, Index, Size, ref LTemp, 0, ref LInputSize);
			LSize = (FSpool == null ? 0 : FSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, (LSize + LInputSize));
			LProv.EncryptUpdate(FContext, Buffer, Index, Size, ref FSpool, LSize, ref LInputSize);
			SBUtils.__Global.SetLength(ref FSpool, (LSize + LInputSize));
		}
		
		/// <summary>
		/// Adds the provider's final ciphertext, writes the full spool to output and releases the
		/// context.
		/// </summary>
		protected internal override void EncryptFinal()
		{
			int LSize;
			int LInputSize;
			byte[] LTemp = null;
			SBCryptoProv.TElCustomCryptoProvider LProv;
			LProv = FContext.CryptoProvider;
			LInputSize = 0;
			LProv.EncryptFinal(FContext, ref LTemp, 0, ref LInputSize);
			LSize = (FSpool == null ? 0 : FSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, (LSize + LInputSize));
			LProv.EncryptFinal(FContext, ref FSpool, LSize, ref LInputSize);
			SBUtils.__Global.SetLength(ref FSpool, (LSize + LInputSize));
			WriteToOutput(FSpool, 0, (FSpool == null ? 0 : FSpool.Length));
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		
		/// <summary>
		/// Decryption checks SecretKey rather than PublicKey before opening the context.
		/// </summary>
		protected internal override void DecryptInit()
		{
			if (FKeyMaterial == null)
				throw new EElPublicKeyCryptoError("Bad key material");
			if (!FKeyMaterial.SecretKey)
				throw new EElPublicKeyCryptoError("Bad key material");
			SBUtils.__Global.SetLength(ref FSpool, 0);
			SBCryptoProv.TElCPParameters LParams = new SBCryptoProv.TElCPParameters();
			try
			{
				AdjustContextProps(LParams);
				FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoDecrypt, ElGamalAlgorithm, LParams).DecryptInit(ElGamalAlgorithm, 0, FKeyMaterial.FKey, LParams);
			}
			finally
			{
				object LObject = LParams;
				SBUtils.__Global.FreeAndNil(ref LObject);
				LParams = LObject as SBCryptoProv.TElCPParameters;
			}
		}
		
		/// <summary>
		/// Appends decrypted bytes for this chunk to FSpool.
		/// </summary>
		protected internal override void DecryptUpdate(byte[] Buffer, int Index, int Size)
		{
			int LSize;
			int LInputSize;
			byte[] LTemp = null;
			SBCryptoProv.TElCustomCryptoProvider LProv;
			LProv = FContext.CryptoProvider;
			LInputSize = 0;
			LProv.DecryptUpdate(FContext, Buffer, Index, Size, ref LTemp, 0, ref LInputSize);
			LSize = (FSpool == null ? 0 : FSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, (LSize + LInputSize));
			LProv.DecryptUpdate(FContext, Buffer, Index, Size, ref FSpool, LSize, ref LInputSize);
			SBUtils.__Global.SetLength(ref FSpool, (LSize + LInputSize));
		}
		
		/// <summary>
		/// Adds the final plaintext bytes, writes the spool and releases the context.
		/// </summary>
		protected internal override void DecryptFinal()
		{
			int LSize;
			int LInputSize;
			byte[] LTemp = null;
			SBCryptoProv.TElCustomCryptoProvider LProv;
			LProv = FContext.CryptoProvider;
			LInputSize = 0;
			LProv.DecryptFinal(FContext, ref LTemp, 0, ref LInputSize);
			LSize = (FSpool == null ? 0 : FSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, (LSize + LInputSize));
			LProv.DecryptFinal(FContext, ref FSpool, LSize, ref LInputSize);
			SBUtils.__Global.SetLength(ref FSpool, (LSize + LInputSize));
			WriteToOutput(FSpool, 0, (FSpool == null ? 0 : FSpool.Length));
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		
		/// <summary>
		/// The signature is handed to the provider here, before any data; Detached selects
		/// pkoVerifyDetached.
		/// </summary>
		protected internal override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (FKeyMaterial == null)
				throw new EElPublicKeyCryptoError("Bad key material");
			if (!FKeyMaterial.PublicKey)
				throw new EElPublicKeyCryptoError("Bad key material");
			SBUtils.__Global.SetLength(ref FSpool, 0);
			SBCryptoProv.TElCPParameters LParams = new SBCryptoProv.TElCPParameters();
			try
			{
				AdjustContextProps(LParams);
				FContext = GetSuitableCryptoProvider(Detached ? TSBPublicKeyOperation.pkoVerifyDetached : TSBPublicKeyOperation.pkoVerify, ElGamalAlgorithm, LParams).VerifyInit(ElGamalAlgorithm, FKeyMaterial.FKey, Signature, Index, SigSize, LParams);
			}
			finally
			{
				object LObject = LParams;
				SBUtils.__Global.FreeAndNil(ref LObject);
				LParams = LObject as SBCryptoProv.TElCPParameters;
			}
		}
		
		/// <summary>
		/// Feeds data to the verifier, keeping any bytes the provider returns in FSpool.
		/// </summary>
		protected internal override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			int LSize;
			int LInputSize;
			byte[] LTemp = null;
			SBCryptoProv.TElCustomCryptoProvider LProv;
			LProv = FContext.CryptoProvider;
			LInputSize = 0;
			LProv.VerifyUpdate(FContext, Buffer, Index, Size, ref LTemp, 0, ref LInputSize);
			LSize = (FSpool == null ? 0 : FSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, (LSize + LInputSize));
			LProv.VerifyUpdate(FContext, Buffer, Index, Size, ref FSpool, LSize, ref LInputSize);
			SBUtils.__Global.SetLength(ref FSpool, (LSize + LInputSize));
		}
		
		/// <summary>
		/// Finishes verification, maps the provider's integer result to a
		/// TSBPublicKeyVerificationResult and releases the context before returning.
		/// </summary>
		protected internal override TSBPublicKeyVerificationResult VerifyFinal()
		{
			int LSize;
			int LInputSize;
			int LResult;
			byte[] LTemp = null;
			SBCryptoProv.TElCustomCryptoProvider LProv;
			LProv = FContext.CryptoProvider;
			LInputSize = 0;
			LProv.VerifyFinal(FContext, ref LTemp, 0, ref LInputSize);
			LSize = (FSpool == null ? 0 : FSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, (LSize + LInputSize));
			// The second call's return value is the verification code; the first call's return
			// value is ignored.
			LResult = LProv.VerifyFinal(FContext, ref FSpool, LSize, ref LInputSize);
			SBUtils.__Global.SetLength(ref FSpool, (LSize + LInputSize));
			TSBPublicKeyVerificationResult _tmp_func_ret;
			{
				switch (LResult)
				{
					case VerifySuccess:
						_tmp_func_ret = TSBPublicKeyVerificationResult.pkvrSuccess;
						break;
					case VerifyInvalidSignature:
						_tmp_func_ret = TSBPublicKeyVerificationResult.pkvrInvalidSignature;
						break;
					case VerifyKeyNotFound:
						_tmp_func_ret = TSBPublicKeyVerificationResult.pkvrKeyNotFound;
						break;
					// Any code other than the three known ones becomes pkvrFailure.
					default:
						_tmp_func_ret = TSBPublicKeyVerificationResult.pkvrFailure;
						break;
				}
			}
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
			return _tmp_func_ret;
		}
		
		/// <summary>
		/// Gives a size bound from the modulus length P in bytes. With a 128-byte P, encrypt and
		/// detached sign give 128*2+16 = 272, decrypt gives 128 and verify gives 0. Operations not
		/// listed, such as pkoSign, also return 0.
		/// </summary>
		protected internal override int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation)
		{
			int _tmp_func_ret = 0;
			if (!(KeyMaterial is TElElGamalKeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");
			// For encryption, input longer than P is rejected. With a 128-byte P, a 129-byte input
			// throws.
			if ((Operation == TSBPublicKeyOperation.pkoEncrypt) && (InSize > ((KeyMaterial as TElElGamalKeyMaterial).P == null ? 0 : (KeyMaterial as TElElGamalKeyMaterial).P.Length)))
				throw new EElPublicKeyCryptoError("Input is too long");
			switch (Operation)
			{
				case TSBPublicKeyOperation.pkoEncrypt:
				case TSBPublicKeyOperation.pkoSignDetached:
					{
						_tmp_func_ret = (((KeyMaterial as TElElGamalKeyMaterial).P == null ? 0 : (KeyMaterial as TElElGamalKeyMaterial).P.Length) * 2) + 16;
						break;
					}
				case TSBPublicKeyOperation.pkoDecrypt:
					{
						_tmp_func_ret = (KeyMaterial as TElElGamalKeyMaterial).P == null ? 0 : (KeyMaterial as TElElGamalKeyMaterial).P.Length;
						break;
					}
				case TSBPublicKeyOperation.pkoVerify:
					{
						_tmp_func_ret = 0;
						break;
					}
			}
			return _tmp_func_ret;
		}
		
		/// <summary>
		/// Restores defaults: input treated as a hash, binary encodings, and Sha1HashAlgorithm as
		/// the hash.
		/// </summary>
		protected internal void Reset()
		{
			FInputIsHash = true;
			FInputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FOutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FHashAlg = Sha1HashAlgorithm;
		}
		
		protected override void Dispose(bool Disposing)
		{
			base.Dispose(Disposing);
		}
		
		protected internal override bool GetSupportsEncryption()
		{
			return true;
		}
		
		protected internal override bool GetSupportsSigning()
		{
			return true;
		}
		
		/// <summary>
		/// While FBusy is set the call returns without changing the key; otherwise only
		/// TElElGamalKeyMaterial is accepted.
		/// </summary>
		protected internal override void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
			if (FBusy)
				return;
			if (!(Material is TElElGamalKeyMaterial))
				throw new EElPublicKeyCryptoError("Invalid key material type");
			FKeyMaterial = Material;
		}
		
		public TElElGamalPublicKeyCrypto(byte[] OID, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) : base(CryptoProvider)
		{
			if (!(GetMetaClass() as MetaClass).IsAlgorithmSupported(OID))
				throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
			FHashAlg = Sha1HashAlgorithm;
		}
		
		/// <summary>
		/// The constructors check the identifier against the MetaClass and throw if it is not
		/// supported; each sets FHashAlg to Sha1HashAlgorithm.
		/// </summary>
		public TElElGamalPublicKeyCrypto(int Alg, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) : base(CryptoProvider)
		{
			if (!(GetMetaClass() as MetaClass).IsAlgorithmSupported(Alg))
				throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
			FHashAlg = Sha1HashAlgorithm;
		}
		
		public TElElGamalPublicKeyCrypto(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Manager, CryptoProvider)
		{
			if (!(GetMetaClass() as MetaClass).IsAlgorithmSupported(OID))
				throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
			FHashAlg = Sha1HashAlgorithm;
		}
		
		public TElElGamalPublicKeyCrypto(int Alg, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Manager, CryptoProvider)
		{
			if (!(GetMetaClass() as MetaClass).IsAlgorithmSupported(Alg))
				throw new EElPublicKeyCryptoError("Unsupported algorithm: {0}");
			FHashAlg = Sha1HashAlgorithm;
		}
		
		/// <summary>
		/// Encodes two values A and B into one blob with SBElgamal. The encoded bytes are copied
		/// into Blob at BlobIndex only if they fit in the caller's BlobSize. BlobSize is always set
		/// to the length the encoder returned, so a caller can retry with a larger buffer.
		/// </summary>
		public void EncodeResult(byte[] A, int AIndex, int ASize, byte[] B, int BIndex, int BSize, ref byte[] Blob, int BlobIndex, ref int BlobSize)
		{
			byte[] LA = SBUtils.__Global.Copy(A, AIndex, ASize);
			byte[] LB = SBUtils.__Global.Copy(B, BIndex, BSize);
			byte[] LBlob = null;
			// A scratch buffer of the caller's size is passed, so the encoder works with the same
			// capacity the caller offered.
			SBUtils.__Global.SetLength(ref LBlob, BlobSize);
			int LBlobSize = BlobSize;
			SBElgamal.__Global.EncodeResult(LA, LB, ref LBlob, ref LBlobSize);
			if (LBlobSize <= BlobSize)
				SBUtils.__Global.Move(LBlob, 0, Blob, BlobIndex, LBlobSize);
			BlobSize = LBlobSize;
		}
		
		/// <summary>
		/// Reverses EncodeResult: splits Blob into A and B. Both are copied out only when each fits
		/// its given size. ASize and BSize always return the decoded lengths, even when nothing was
		/// copied.
		/// </summary>
		public void DecodeResult(byte[] Blob, int BlobIndex, int BlobSize, ref byte[] A, int AIndex, ref int ASize, ref byte[] B, int BIndex, ref int BSize)
		{
			byte[] LBlob = SBUtils.__Global.Copy(Blob, BlobIndex, BlobSize);
			byte[] LA = null, LB = null;
			SBUtils.__Global.SetLength(ref LA, ASize);
			SBUtils.__Global.SetLength(ref LB, BSize);
			int LASize = ASize;
			int LBSize = BSize;
			SBElgamal.__Global.DecodeResult(LBlob, ref LA, ref LASize, ref LB, ref LBSize);
			if (LASize <= ASize && LBSize <= BSize)
			{
				SBUtils.__Global.Move(LA, 0, A, AIndex, LASize);
				SBUtils.__Global.Move(LB, 0, B, BIndex, LBSize);
			}
			ASize = LASize;
			BSize = LBSize;
		}
		
		/// <summary>
		/// Returns the shared singleton, which the constructors use for their algorithm checks.
		/// </summary>
		public override TElPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
		
		/// <summary>
		/// Static helpers delegating to the singleton, for use without an instance.
		/// </summary>
		protected internal static string GetDescription()
		{
			return MetaClass.instance.GetDescription();
		}
		
		protected internal static string GetName()
		{
			return MetaClass.instance.GetName();
		}
		
		protected internal static bool IsAlgorithmSupported(byte[] OID)
		{
			return MetaClass.instance.IsAlgorithmSupported(OID);
		}
		
		protected internal static bool IsAlgorithmSupported(int Alg)
		{
			return MetaClass.instance.IsAlgorithmSupported(Alg);
		}
	}
	
	public partial class TElSRPKeyMaterial : TElPublicKeyMaterial
	{
		public class MetaClass : TElPublicKeyMaterial.MetaClass
		{
			public static MetaClass Instance
			{
				get
				{ 
					return instance;
				}
			}
			
			internal static readonly MetaClass instance = new MetaClass();
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElSRPKeyMaterial);
				}
			}
			
			public override object @new()
			{
				return new TElSRPKeyMaterial();
			}
			
			public override object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElSRPKeyMaterial(Manager, Prov);
			}
			
			public override object @new(SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElSRPKeyMaterial(Prov);
			}
			
			protected internal MetaClass() : base()
			{
			}
		}
		
		/// <summary>
		/// Holds every SRP value; each property reads one field of this context and converts it to
		/// bytes.
		/// </summary>
		protected internal SBSRP.TSRPContext FSRPContext;
		
		protected internal byte[] GetSalt()
		{
			return SBSRP.__Global.LIntToBytes(FSRPContext.Salt);
		}
		
		protected internal byte[] GetN()
		{
			return SBSRP.__Global.LIntToBytes(FSRPContext.N);
		}
		
		protected internal byte[] GetG()
		{
			return SBSRP.__Global.LIntToBytes(FSRPContext.G);
		}
		
		protected internal byte[] GetX()
		{
			return SBSRP.__Global.LIntToBytes(FSRPContext.X);
		}
		
		protected internal byte[] GetA()
		{
			return SBSRP.__Global.LIntToBytes(FSRPContext.A);
		}
		
		protected internal byte[] GetK()
		{
			return SBSRP.__Global.LIntToBytes(FSRPContext.K);
		}
		
		protected internal byte[] GetA_small()
		{
			return SBSRP.__Global.LIntToBytes(FSRPContext.A_Small);
		}
		
		protected internal byte[] GetB()
		{
			return SBSRP.__Global.LIntToBytes(FSRPContext.B);
		}
		
		protected internal byte[] GetB_small()
		{
			return SBSRP.__Global.LIntToBytes(FSRPContext.B_Small);
		}
		
		protected internal byte[] GetV()
		{
			return SBSRP.__Global.LIntToBytes(FSRPContext.V);
		}
		
		protected internal byte[] GetU()
		{
			return SBSRP.__Global.LIntToBytes(FSRPContext.U);
		}
		
		protected internal byte[] GetS()
		{
			return SBSRP.__Global.LIntToBytes(FSRPContext.S);
		}
		
		/// <summary>
		/// Both constructors prepare FSRPContext with SrpInitContext before any value is loaded.
		/// </summary>
		public TElSRPKeyMaterial(SBCryptoProv.TElCustomCryptoProvider Prov) : base(Prov)
		{
			SBSRP.__Global.SrpInitContext(ref FSRPContext);
		}
		
		public TElSRPKeyMaterial(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			SBSRP.__Global.SrpInitContext(ref FSRPContext);
		}
		
		/// <summary>
		/// Copies all twelve values from another TElSRPKeyMaterial through its byte properties and
		/// then marks the context initialized. Any other source type throws.
		/// </summary>
		public override void Assign(SBCustomCrypto.TElKeyMaterial Source)
		{
			if (!(Source is TElSRPKeyMaterial))
				throw new EElPublicKeyCryptoError("Invalid key material type");
			TElSRPKeyMaterial LSource = Source as TElSRPKeyMaterial;
			SBSRP.__Global.LInitBytes(FSRPContext.N, LSource.N);
			SBSRP.__Global.LInitBytes(FSRPContext.Salt, LSource.Salt);
			SBSRP.__Global.LInitBytes(FSRPContext.G, LSource.G);
			SBSRP.__Global.LInitBytes(FSRPContext.X, LSource.X);
			SBSRP.__Global.LInitBytes(FSRPContext.A, LSource.A);
			SBSRP.__Global.LInitBytes(FSRPContext.K, LSource.K);
			SBSRP.__Global.LInitBytes(FSRPContext.A_Small, LSource.A_small);
			SBSRP.__Global.LInitBytes(FSRPContext.B, LSource.B);
			SBSRP.__Global.LInitBytes(FSRPContext.B_Small, LSource.B_small);
			SBSRP.__Global.LInitBytes(FSRPContext.V, LSource.V);
			SBSRP.__Global.LInitBytes(FSRPContext.U, LSource.U);
			SBSRP.__Global.LInitBytes(FSRPContext.S, LSource.S);
			FSRPContext.Initialized = true;
		}
		
		/// <summary>
		/// Loads N, G, Salt and V from separate byte arrays, then runs SrpServerInit on the
		/// context. It returns true whenever no exception is thrown.
		/// </summary>
		public bool LoadPublic(byte[] N, byte[] G, byte[] Salt, byte[] V)
		{
			bool _tmp_func_ret = false;
			SBSRP.__Global.LInitBytes(FSRPContext.N, N);
			SBSRP.__Global.LInitBytes(FSRPContext.Salt, Salt);
			SBSRP.__Global.LInitBytes(FSRPContext.G, G);
			SBSRP.__Global.LInitBytes(FSRPContext.V, V);
			SBSRP.__Global.SrpServerInit(ref FSRPContext);
			_tmp_func_ret = true;
			return _tmp_func_ret;
		}
		
		/// <summary>
		/// Parses four length-prefixed fields in the order N, G, Salt, B. N, G and B have two-byte
		/// big-endian lengths; Salt has a one-byte length. Example with lengths 3, 1, 2, 4: fields
		/// start at offsets 0, 5, 8 and 11, and the buffer must be 17 bytes. SrpServerInit is not
		/// called here.
		/// </summary>
		public bool LoadPublic(byte[] Buffer)
		{
			bool _tmp_func_ret = false;
			int LBufSize;
			int LOffset;
			byte[] LData = null;
			bool LFine = true;
			LBufSize = Buffer == null ? 0 : Buffer.Length;
			LOffset = 0;
			if (LFine && ((LOffset + 2) > LBufSize))
				LFine = false;
			int LLen = 0;
			if (LFine)
			{
				// Reads the big-endian length: bytes 0x01 0x00 give 256.
				LLen = (((int)(Buffer[0 + LOffset])) << 8) | (int)Buffer[1 + LOffset];
				SBUtils.__Global.SetLength(ref LData, LLen);
				// Checks that the declared data lies inside the buffer; once LFine is false, every
				// later step is skipped.
				if (LFine && (LLen + LOffset + 2) > LBufSize)
					LFine = false;
			}
			if (LFine)
			{
				SBUtils.__Global.Move(Buffer, 2 + LOffset, LData, 0, LLen);
				// Each field is converted from bytes into the context's big number through a
				// string form.
				SBMath.__Global.LInit(ref FSRPContext.N, SBUtils.__Global.BinaryToString(LData));
			}
			// The offset skips the two length bytes plus the data; later steps only use it while
			// LFine is still true.
			LOffset = LOffset + LLen + 2;
			if (LFine && ((LOffset + 2) > LBufSize))
				LFine = false;
			if (LFine)
			{
				LLen = (((int)(Buffer[0 + LOffset])) << 8) | (int)Buffer[1 + LOffset];
				SBUtils.__Global.SetLength(ref LData, LLen);
				if (LFine && (LLen + LOffset + 2) > LBufSize)
					LFine = false;
			}
			if (LFine)
			{
				SBUtils.__Global.Move(Buffer, 2 + LOffset, LData, 0, LLen);
				SBMath.__Global.LInit(ref FSRPContext.G, SBUtils.__Global.BinaryToString(LData));
			}
			LOffset = LOffset + LLen + 2;
			if (LFine && ((LOffset + 2) > LBufSize))
				LFine = false;
			if (LFine)
			{
				// Salt's length is a single byte, so it is at most 255.
				LLen = (int)Buffer[0 + LOffset];
				SBUtils.__Global.SetLength(ref LData, LLen);
				if (LFine && (LLen + LOffset + 1) > LBufSize)
					LFine = false;
			}
			if (LFine)
			{
				SBUtils.__Global.Move(Buffer, 1 + LOffset, LData, 0, LLen);
				SBMath.__Global.LInit(ref FSRPContext.Salt, SBUtils.__Global.BinaryToString(LData));
			}
			// Salt occupies one length byte plus its data.
			LOffset = LOffset + LLen + 1;
			if (LFine && ((LOffset + 2) > LBufSize))
				LFine = false;
			if (LFine)
			{
				LLen = (((int)(Buffer[0 + LOffset])) << 8) | (int)Buffer[1 + LOffset];
				SBUtils.__Global.SetLength(ref LData, LLen);
				if (LFine && (LLen + LOffset + 2) > LBufSize)
					LFine = false;
			}
			if (LFine)
			{
				SBUtils.__Global.Move(Buffer, 2 + LOffset, LData, 0, LLen);
				SBMath.__Global.LInit(ref FSRPContext.B, SBUtils.__Global.BinaryToString(LData));
			}
			// On false, fields decoded before the failure stay loaded in the context.
			_tmp_func_ret = LFine;
			return _tmp_func_ret;
		}
		
		/// <summary>
		/// Builds a new key material on the same provider and copies all SRP values into it with
		/// Assign.
		/// </summary>
		public override SBCustomCrypto.TElKeyMaterial Clone()
		{
			SBCustomCrypto.TElKeyMaterial _tmp_result_;
			_tmp_result_ = new TElSRPKeyMaterial(FProvider);
			_tmp_result_.Assign(this);
			return _tmp_result_;
		}
		
		public override TElPublicKeyMaterial.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
		
		/// <summary>
		/// Each property builds a fresh byte form of the current context value on every read.
		/// </summary>
		public byte[] Salt { get { return GetSalt(); } }
		
		public byte[] N { get { return GetN(); } }
		
		public byte[] G { get { return GetG(); } }
		
		public byte[] X { get { return GetX(); } }
		
		public byte[] A { get { return GetA(); } }
		
		public byte[] K { get { return GetK(); } }
		
		public byte[] A_small { get { return GetA_small(); } }
		
		public byte[] B { get { return GetB(); } }
		
		public byte[] B_small { get { return GetB_small(); } }
		
		public byte[] V { get { return GetV(); } }
		
		public byte[] U { get { return GetU(); } }
		
		public byte[] S { get { return GetS(); } }
		
	}
	
}
