using System;
using System.Linq;
using System.Runtime.InteropServices;
using SBUtils;
using SBPublicKeyCrypto;
using SBAlgorithmIdentifier;

namespace SBPublicKeyCrypto {
	// Summary:
	//     This class provides an ECDSA signing and verification functionality for the application.
	// 
	// Description:
	//     <c>TElECDSAPublicKeyCrypto</c> class encapsulates the ECDSA signing and verification functionality.
	//     First, the component has to be supplied with key materials, <see cref="TElECKeyMaterial"/> class.
	//     Then one of the signing/verifying functions has to be used, to create a cryptographic message.
	//     
	//     See SetKeyMaterial for more details on key materials.
	// 
	// Remarks:
	//     It should be noted, that filling in the <see cref="TElPublicKeyCrypto.OID"/> property with wrong algorithm identifier
	//     results in an invalid processing of the cryptographic messages. For your convenience, the class
	//     provides a set of routines to determine the algorithm by its OID or its id constant. Note, that
	//     <c>IsAlgorithmSupported</c> indicates the algorithm is supported by the component, not the crypto
	//     provider.
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElECDSAPublicKeyCrypto : TElPublicKeyCrypto {
        // Summary:
        //     This class defines class (static) properties and methods on TElECDSAPublicKeyCrypto.
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElPublicKeyCrypto.MetaClass {
			protected internal MetaClass() {
			}
			
			public static TElECDSAPublicKeyCrypto.MetaClass Instance {
				get {
					return instance;
				}
			}
			
			internal static readonly TElECDSAPublicKeyCrypto.MetaClass instance = new TElECDSAPublicKeyCrypto.MetaClass();
			
			// Summary:
			//     Type of the associated class.
			public override Type ActualType {
				get {
					return typeof(TElECDSAPublicKeyCrypto);
				}
			}
			
			// Summary:
			//     The new constructor creates a new (empty) instance of the class.
			//
			// Returns:
			//     A new (empty) instance of the class.
			public override object @new() {
				return new TElECDSAPublicKeyCrypto();
			}
			
			// Summary:
			//     The new constructor createw a new instance of the class and assigns the selected
			//     component as the crypto provider.
			//
			// Parameters:
			//   CryptoProvider:
			//     The crypto provider.
			//
			// Returns:
			//     A new instance of the class.
			public override object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
				return new TElECDSAPublicKeyCrypto(Manager, CryptoProvider);
			}
			
			// Summary:
			//     The new constructor creates a new instance of the class with selected algorithm
			//     and crypto provider.
			//
			// Parameters:
			//   Alg:
			//     The algorithm's signature.
			//
			//   CryptoProvider:
			//     The crypto provider.
			//
			// Returns:
			//     A new instance of the class.
			public override object @new(int Alg, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
				return new TElECDSAPublicKeyCrypto(Alg, Manager, CryptoProvider);
			}
			
			// Summary:
			//     The new constructor creates a new instance of the class with selected algorithm
			//     and crypto provider.
			//
			// Parameters:
			//   CryptoProvider:
			//     The crypto provider.
			//
			//   OID:
			//     ASN.1 OID of the signature algorithm.
			//
			// Returns:
			//     A new instance of the class.
			public override object @new(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
				return new TElECDSAPublicKeyCrypto(OID, Manager, CryptoProvider);
			}
			
			// Summary:
			//     The new constructor creates the new instance of the class and initializes the
			//     class properties with the values of the parameters provided.
			//
			// Parameters:
			//   CryptoProvider:
			//     The crypto provider.
			//
			// Returns:
			//     A new instance of the class.
			public override object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
				return new TElECDSAPublicKeyCrypto(CryptoProvider);
			}
			
			// Summary:
			//     The new constructor creates a new instance of the class with selected algorithm
			//     and crypto provider.
			//
			// Parameters:
			//   Alg:
			//     The algorithm's signature.
			//
			//   CryptoProvider:
			//     The crypto provider.
			//
			// Returns:
			//     A new instance of the class.
			public override object @new(int Alg, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
				return new TElECDSAPublicKeyCrypto(Alg, CryptoProvider);
			}
			
			// Summary:
			//     The new constructor creates a new instance of the class with selected algorithm
			//     and crypto provider.
			//
			// Parameters:
			//   CryptoProvider:
			//     The crypto provider.
			//
			//   OID:
			//     ASN.1 OID of the signature algorithm.
			//
			// Returns:
			//     A new instance of the class.
			public override object @new(byte[] OID, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
				return new TElECDSAPublicKeyCrypto(OID, CryptoProvider);
			}
			
			// Summary:
			//     Returns the description of the class.
			//
			// Returns:
			//     The description of the class.
			protected internal override string GetDescription() {
				return @"Implements ECDSA signing functionality";
			}
			
			
			// Summary:
			//     Returns the name of the class.
			//
			// Returns:
			//     The name of the class.
			protected internal override string GetName() {
				return @"ECDSA";
			}
			
			
			// Summary:
			//     This method checks if the algorithm is supported by the component.
			//
			// Parameters:
			//   OID:
			//     ASN.1 OID of the signature algorithm.
			//
			// Returns:
			//     True for supported algorithm, False otherwise.
			protected internal override bool IsAlgorithmSupported(byte[] OID) {
				// Matching is by byte content of the OID, covering the standard, recommended,
				// specified, key and plain OIDs.
				return SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA1)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_RECOMMENDED)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA224)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA256)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA384)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SHA512)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_SPECIFIED)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_EC_KEY)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA1)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA224)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA256)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA384)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA512)
					|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_RIPEMD160);
			}
			
			
			// Summary:
			//     This method checks if the algorithm is supported by the component.
			//
			// Parameters:
			//   Alg:
			//     The algorithm's signature.
			//
			// Returns:
			//     True for supported algorithm, False otherwise.
			protected internal override bool IsAlgorithmSupported(int Alg) {
				// The supported integer ids are 15–20, 22 and 27–32. Any other value, including 21
				// and 23–26, is rejected.
				return (Alg >= 15 && Alg <= 20)
					|| (Alg == 22)
					|| (Alg >= 27 && Alg <= 32);
			}
			
		}
		
		
		protected internal byte[] FOID;
		protected internal byte[] FSpool;
		// Summary:
		//     This method initializes the signing routine.
		// 
		// Description:
		//     <c>SignInit</c> initializes the signing of an ECDSA-based signature using the key material
		//     set by the <c>SetKeyMaterial</c> method.
		// 
		// Parameters:
		//   Detached:
		//     Detached indicator.
		protected internal override void SignInit(bool Detached) {
			// The type and secret-part checks run before FSpool is cleared and before a context is
			// created. A rejected call therefore leaves the previous state untouched.
			if (!(FKeyMaterial is TElECKeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");
			if (!FKeyMaterial.SecretKey)
				throw new EElPublicKeyCryptoError("Bad key material");
			// Clears data left over from an earlier operation, because the update and final
			// methods append to FSpool instead of replacing it.
			SBUtils.__Global.SetLength(ref FSpool, 0);
			SBCryptoProv.TElCPParameters Ctx;
			Ctx = new SBCryptoProv.TElCPParameters();
			try {
				// The context properties must be filled before the provider is chosen, because
				// both GetSuitableCryptoProvider and SignInit receive Ctx.
				AdjustContextProps(Ctx);
				// The same algorithm constant is passed to the provider lookup and to SignInit, so
				// the selected provider is the one that creates the context.
				FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoSignDetached, 29702, Ctx).SignInit(29702, FKeyMaterial.FKey, Detached, Ctx, null, null);
			}
			finally {
				// Ctx is routed through an object local because FreeAndNil takes a ref object. The
				// parameters are freed even if provider lookup or SignInit throws.
				object tmpCtx_inline = Ctx;
				SBUtils.__Global.FreeAndNil(ref tmpCtx_inline);
				Ctx = tmpCtx_inline as SBCryptoProv.TElCPParameters;
			}
		}
		
		// Summary:
		//     This method signs a part of the message.
		// 
		// Description:
		//     <c>SignUpdate</c> is used during an incremental calculation of the digital signature. Different
		//     data blocks are provided by subsequent <c>SignUpdate</c> calls until the whole message is
		//     processed.
		// 
		// Parameters:
		//   Buffer:
		//     The buffer, containing data to be signed.
		//
		//   Index:
		//     The starting position of data within the buffer.
		//
		//   Size:
		//     Size of the data block.
		protected internal override void SignUpdate(byte[] Buffer, int Index, int Size) {
			int O;
			int OSize;
			byte[] Output = default(byte[]);
			SBCryptoProv.TElCustomCryptoProvider cp = FContext.CryptoProvider;
			OSize = 0;
			cp.SignUpdate(FContext, Buffer, Index, Size, ref Output, 0, ref OSize, null, null, null);
			// The provider is called twice per block: first with a null output to learn the size
			// into OSize, then into FSpool at offset O after growing it. Output therefore
			// accumulates across calls rather than being overwritten.
			O = ((FSpool == null) ? 0 : FSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, O + OSize);
			cp.SignUpdate(FContext, Buffer, Index, Size, ref FSpool, O, ref OSize, null, null, null);
			// Trims FSpool to what the second call actually wrote, since it may write fewer bytes
			// than the size reported by the first call. For example, with O = 10, a reported 64
			// and an actual 0, the length goes back to 10.
			SBUtils.__Global.SetLength(ref FSpool, O + OSize);
		}
		
		// Summary:
		//     This method completes the signing routine.
		// 
		// Description:
		//     As soon the <c>SignUpdate</c> method processes the message, the signing has to be finalized
		//     to actually get the cryptographic message. <c>SignFinal</c> flushes all pending buffers and
		//     prepares the final block(s). The collected data is written to the output when the
		//     cryptographic message is ready.
		protected internal override void SignFinal() {
			int O;
			int OSize;
			byte[] Output = default(byte[]);
			SBCryptoProv.TElCustomCryptoProvider cp = FContext.CryptoProvider;
			OSize = 0;
			cp.SignFinal(FContext, ref Output, 0, ref OSize, null, null, null);
			// Uses the same two-call pattern as SignUpdate, so the final block is appended after
			// everything spooled by earlier updates.
			O = ((FSpool == null) ? 0 : FSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, O + OSize);
			cp.SignFinal(FContext, ref FSpool, O, ref OSize, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, O + OSize);
			// The whole spool is written to the output only here. Nothing reaches the output
			// before SignFinal, so an unfinished signing emits nothing.
			WriteToOutput(FSpool, 0, ((FSpool == null) ? 0 : FSpool.Length));
			// The context is released only after a normal finish. If a provider call above throws,
			// FContext is not released here.
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		
		// Summary:
		//     This routine initializes signature verification.
		// 
		// Description:
		//     <c>VerifyInit</c> initializes ECDSA-based signature verification of the cryptographic message.
		//     If the signature is detached, it is provided in the signature input. If not, the signature
		//     is extracted from the message being verified. For a message with attached signature, <c>Signature</c>
		//     parameter is ignored.
		// 
		// Parameters:
		//   Detached:
		//     Detached indicator.
		//
		//   Signature:
		//     The signature to be verified. Might be <c>Null</c> for a message with attached signature.
		//
		//   Index:
		//     The starting position of the data within the buffer.
		//
		//   SigSize:
		//     Size of the signature.
		protected internal override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize) {
			if (!(FKeyMaterial is TElECKeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");
			// Verification needs only the public part of the key, while signing requires the
			// secret part.
			if (!FKeyMaterial.PublicKey)
				throw new EElPublicKeyCryptoError("Bad key material");
			SBUtils.__Global.SetLength(ref FSpool, 0);
			SBCryptoProv.TElCPParameters Ctx;
			Ctx = new SBCryptoProv.TElCPParameters();
			try {
				AdjustContextProps(Ctx);
				// Signature, Index and SigSize are passed to the provider at init time. The update
				// calls carry only message data.
				FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoVerifyDetached, 29702, Ctx).VerifyInit(29702, FKeyMaterial.FKey, Signature, Index, SigSize, Ctx, null, null);
			}
			finally {
				object tmpCtx_inline = Ctx;
				SBUtils.__Global.FreeAndNil(ref tmpCtx_inline);
				Ctx = tmpCtx_inline as SBCryptoProv.TElCPParameters;
			}
		}
		
		// Summary:
		//     This method verifies a part of the cryptographic message.
		// 
		// Description:
		//     <c>VerifyUpdate</c> is used during an incremental signature verification. Different data
		//     blocks are provided by subsequent <c>VerifyUpdate</c> calls until the whole message is
		//     processed.
		// 
		// Parameters:
		//   Buffer:
		//     The buffer, containing message data to be verified.
		//
		//   Index:
		//     The starting position of the data within the buffer.
		//
		//   Size:
		//     Size of the message block.
		protected internal override void VerifyUpdate(byte[] Buffer, int Index, int Size) {
			int O;
			int OSize;
			byte[] Output = default(byte[]);
			SBCryptoProv.TElCustomCryptoProvider cp = FContext.CryptoProvider;
			OSize = 0;
			cp.VerifyUpdate(FContext, Buffer, Index, Size, ref Output, 0, ref OSize, null, null, null);
			O = ((FSpool == null) ? 0 : FSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, O + OSize);
			cp.VerifyUpdate(FContext, Buffer, Index, Size, ref FSpool, O, ref OSize, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, O + OSize);
		}
		
		// Summary:
		//     This method completes the verification routine.
		// 
		// Description:
		//     As soon the <c>VerifyUpdate</c> method processes the cryptographic message, the verification
		//     has to be finalized. <c>VerifyFinal</c> indicates whether the verification was successful
		//     or not. The collected data is written to the output.
		// 
		// Returns:
		//     The result of the verification.
		protected internal override TSBPublicKeyVerificationResult VerifyFinal() {
			int O;
			int OSize;
			byte[] Output = default(byte[]);
			SBCryptoProv.TElCustomCryptoProvider cp = FContext.CryptoProvider;
			OSize = 0;
			cp.VerifyFinal(FContext, ref Output, 0, ref OSize, null, null, null);
			O = ((FSpool == null) ? 0 : FSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, O + OSize);
			TSBPublicKeyVerificationResult Result;
			// The return code of the second, real VerifyFinal call is the one that sets the
			// result. Codes 0, 1 and 2 map to success, invalid signature and key not found, and
			// any other value maps to failure.
			int RR = cp.VerifyFinal(FContext, ref FSpool, O, ref OSize, null, null, null);
			switch (RR) {
				case 0:
					Result = TSBPublicKeyVerificationResult.pkvrSuccess;
					break;
				case 1:
					Result = TSBPublicKeyVerificationResult.pkvrInvalidSignature;
					break;
				case 2:
					Result = TSBPublicKeyVerificationResult.pkvrKeyNotFound;
					break;
				default:
					Result = TSBPublicKeyVerificationResult.pkvrFailure;
					break;
			}
			// The spool is trimmed and written out even when verification did not succeed, so the
			// output receives the collected data in every case.
			SBUtils.__Global.SetLength(ref FSpool, O + OSize);
			WriteToOutput(FSpool, 0, ((FSpool == null) ? 0 : FSpool.Length));
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
			return Result;
		}
		
		protected internal override int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation) {
			// Only the detached sign and verify forms, and operations outside the four listed, get
			// past this check. Encrypt, decrypt and attached sign or verify always throw.
			if (Operation == TSBPublicKeyOperation.pkoEncrypt || Operation == TSBPublicKeyOperation.pkoDecrypt
				|| Operation == TSBPublicKeyOperation.pkoSign || Operation == TSBPublicKeyOperation.pkoVerify)
				throw new EElPublicKeyCryptoError("Unsupported operation");
			// This check reads the KeyMaterial property, while the size below reads FKeyMaterial
			// directly.
			if (!(KeyMaterial is TElECKeyMaterial))
				throw new EElPublicKeyCryptoError("Invalid key material type");
			if (Operation == TSBPublicKeyOperation.pkoSignDetached && !FKeyMaterial.SecretKey)
				throw new EElPublicKeyCryptoError("Bad key material");
			int OutSize;
			if (Operation == TSBPublicKeyOperation.pkoSignDetached) {
				// The size comes from the byte length of N, with 0 when N is null.
				int Size = (((TElECKeyMaterial)(FKeyMaterial)).N == null) ? 0 : ((TElECKeyMaterial)(FKeyMaterial)).N.Length;
				// Two values of N's length plus 16 bytes of headroom. For example, a 32-byte N
				// gives 32*2+16 = 80.
				OutSize = (Size << 1) + 16;
				// A zero-length or null N would give 16, so a fixed 8192 is returned instead.
				if (OutSize == 16)
					OutSize = 8192;
			}
			else
				OutSize = 0;
			return OutSize;
		}
		
		
		/// <summary>
		/// Sets input and output encodings back to binary and clears the input-is-hash flag. The
		/// key material, OID and hash algorithm are left as they are.
		/// </summary>
		protected internal void Reset() {
			FInputIsHash = false;
			FInputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FOutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
		}
		
		
		protected internal override void AdjustContextProps(SBCryptoProv.TElCPParameters Params) {
			base.AdjustContextProps(Params);
			// For the recommended OID, the hash is replaced by the one the key material
			// recommends, every time the context is prepared. This check is skipped while no key
			// material is set.
			if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_RECOMMENDED) && FKeyMaterial != null)
				FHashAlg = ((TElECKeyMaterial)(FKeyMaterial)).RecommendedHashAlgorithm;
			// The plain-ECDSA flag is always added, as true only for the PLAIN_* OIDs and false
			// otherwise. The provider therefore never has to assume a default.
			if (SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA1)
				|| SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA224)
				|| SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA256)
				|| SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA384)
				|| SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_SHA512)
				|| SBUtils.__Global.CompareContent(FOID, SBConstants.__Global.SB_OID_ECDSA_PLAIN_RIPEMD160)) {
				Params.Add(SBCryptoProv.__Global.SB_CTXPROP_EC_PLAIN_ECDSA, SBCryptoProvUtils.__Global.GetBufferFromBool(true));
			}
			else {
				Params.Add(SBCryptoProv.__Global.SB_CTXPROP_EC_PLAIN_ECDSA, SBCryptoProvUtils.__Global.GetBufferFromBool(false));
			}
			// The hash property is added after FHashAlg may have been changed above, so the
			// recommended hash is the one sent.
			Params.Add(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBUtils.__Global.GetOIDByAlgorithm(FHashAlg));
		}
		
		protected override void Dispose(bool Disposing) {
			FOID = null;
			FSpool = null;
			base.Dispose(Disposing);
		}
		#region Property accessors

		protected internal override bool GetSupportsEncryption() {
			return false;
		}
		
		protected internal override bool GetSupportsSigning() {
			return true;
		}
		
		protected internal override void SetKeyMaterial(SBPublicKeyCrypto.TElPublicKeyMaterial Material) {
			// While an operation is running, a new key is silently ignored instead of raising an
			// error.
			if (FBusy)
				return;
			if (Material is TElECKeyMaterial)
				FKeyMaterial = Material;
			else
				throw new EElPublicKeyCryptoError("Bad key material");
		}
		#endregion

		// Summary:
		//     The constructor assigns the specified component as the crypto provider.
		// 
		// Parameters:
		//   CryptoProvider:
		//     The crypto provider.
		public TElECDSAPublicKeyCrypto(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Manager, CryptoProvider) {
			// The OID is validated before anything is stored, so an unsupported OID never leaves a
			// half-built instance with FOID set.
			if (!((MetaClass)(GetMetaClass())).IsAlgorithmSupported(OID))
				throw new EElPublicKeyCryptoError(string.Format("Unsupported algorithm: {0}", SBUtils.__Global.OIDToStr(OID)));
			FOID = OID;
			// The hash algorithm is derived from the OID through its signature-algorithm id.
			FHashAlg = SBUtils.__Global.GetHashAlgorithmBySigAlgorithm(SBUtils.__Global.GetSigAlgorithmByOID(OID));
		}
		
		// Summary:
		//     This method reads signing/verification parameters from its argument.
		// 
		// Description:
		//     <c>LoadParameters</c> takes the hash algorithm from an ECDSA algorithm identifier.
		// 
		// Parameters:
		//   AlgorithmIdentifier:
		//     The algorithm parameters to be loaded.
		public override void LoadParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier) {
			// Only an ECDSA algorithm identifier is accepted, and only its hash algorithm is
			// copied in.
			if (AlgorithmIdentifier is TElECDSAAlgorithmIdentifier)
				HashAlgorithm = ((TElECDSAAlgorithmIdentifier)(AlgorithmIdentifier)).HashAlgorithm;
			else
				throw new EElPublicKeyCryptoError("Invalid algorithm identifier");
		}
		
		// Summary:
		//     This method writes signing/verification parameters to its argument.
		// 
		// Description:
		//     <c>SaveParameters</c> stores the hash algorithm in an ECDSA algorithm identifier.
		// 
		// Parameters:
		//   AlgorithmIdentifier:
		//     The algorithm identifier output.
		public override void SaveParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier) {
			if (AlgorithmIdentifier is TElECDSAAlgorithmIdentifier)
				((TElECDSAAlgorithmIdentifier)(AlgorithmIdentifier)).HashAlgorithm = this.HashAlgorithm;
			else
				throw new EElPublicKeyCryptoError("Invalid algorithm identifier");
		}
		
		public void EncodeSignature(byte[] R, int RIndex, int RSize, byte[] S, int SIndex, int SSize, ref byte[] Sig, int SigIndex, ref int SigSize) {
			// R and S are copied out of their buffers at the given offsets before encoding.
			byte[] Rb = SBUtils.__Global.Copy(R, RIndex, RSize);
			byte[] Sb = SBUtils.__Global.Copy(S, SIndex, SSize);
			byte[] Ss = default(byte[]);
			// The temporary buffer is sized to the caller's SigSize. On entry, SigSize is the room
			// available in Sig at SigIndex.
			SBUtils.__Global.SetLength(ref Ss, SigSize);
			int lSigSize = SigSize;
			SBDSA.__Global.EncodeSignature(Rb, Sb, ref Ss, ref lSigSize);
			// The bytes are copied only when the encoding fits. Either way SigSize returns the
			// needed length, so a caller can call again with a larger buffer.
			if (lSigSize <= SigSize)
				SBUtils.__Global.Move(Ss, 0, Sig, SigIndex, lSigSize);
			SigSize = lSigSize;
		}
		
		/// <summary>
		/// Follows the same size contract as EncodeSignature, applied to both parts. RSize and
		/// SSize are capacities on entry and the needed lengths on return.
		/// </summary>
		public void DecodeSignature(byte[] Sig, int SigIndex, int SigSize, ref byte[] R, int RIndex, ref int RSize, ref byte[] S, int SIndex, ref int SSize) {
			byte[] Rb = default(byte[]);
			byte[] Sb = default(byte[]);
			byte[] Ss = SBUtils.__Global.Copy(Sig, SigIndex, SigSize);
			SBUtils.__Global.SetLength(ref Rb, RSize);
			SBUtils.__Global.SetLength(ref Sb, SSize);
			int lRSize = RSize;
			int lSSize = SSize;
			SBDSA.__Global.DecodeSignature(Ss, ref Rb, ref lRSize, ref Sb, ref lSSize);
			// R and S are written only when both fit. If either is too large, neither output
			// buffer is touched.
			if (lRSize <= RSize && lSSize <= SSize) {
				SBUtils.__Global.Move(Rb, 0, R, RIndex, lRSize);
				SBUtils.__Global.Move(Sb, 0, S, SIndex, lSSize);
			}
			RSize = lRSize;
			SSize = lSSize;
		}
		
		// Summary:
        //     This method provides meta class owning this method.
        //
        // Returns:
        //     A meta class object associated with TElECDSAPublicKeyCrypto.
		public override TElPublicKeyCrypto.MetaClass GetMetaClass() {
			return MetaClass.instance;
		}
		
		// Summary:
		//     This method provides the description of the class.
		//
		// Returns:
		//     The description of the algorithm implementation
		protected internal static string GetDescription() {
			return MetaClass.instance.GetDescription();
		}
		
		// Summary:
		//     This method provides the name of the class.
		//
		// Returns:
		//     The name of the algorithm implementation
		protected internal static string GetName() {
			return MetaClass.instance.GetName();
		}
		
		// Summary:
		//     This method checks the support of the algorithm by the class.
		//
		// Parameters:
		//   OID:
		//     ASN.1 OID of the signature algorithm.
		//
		// Returns:
		//     True if the algorithm is supported, False otherwise
		protected internal static bool IsAlgorithmSupported(byte[] OID) {
			return MetaClass.instance.IsAlgorithmSupported(OID);
		}
		
		// Summary:
		//     This method checks the support of the algorithm by the class.
		//
		// Parameters:
		//   Alg:
		//     The algorithm's signature.
		//
		// Returns:
		//     True if the algorithm is supported, False otherwise
		protected internal static bool IsAlgorithmSupported(int Alg) {
			return MetaClass.instance.IsAlgorithmSupported(Alg);
		}
		
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElECDHPublicKeyCrypto : TElPublicKeyCrypto {
        // Summary:
        //     This class defines class (static) properties and methods on TElECDHPublicKeyCrypto.
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : TElPublicKeyCrypto.MetaClass {
			protected internal MetaClass() {
			}
			
			public static TElECDHPublicKeyCrypto.MetaClass Instance {
				get {
					return instance;
				}
			}
			
			internal static readonly TElECDHPublicKeyCrypto.MetaClass instance = new TElECDHPublicKeyCrypto.MetaClass();
			
			// Summary:
			//     Type of the associated class.
			public override Type ActualType {
				get {
					return typeof(TElECDHPublicKeyCrypto);
				}
			}
			
			
			// Summary:
			//     The new constructor creates a new (empty) instance of the class.
			//
			// Returns:
			//     A new (empty) instance of the class.
			public override object @new() {
				return new TElECDHPublicKeyCrypto();
			}
			
			// Summary:
			//     The new constructor createw a new instance of the class and assigns the selected
			//     component as the crypto provider.
			//
			// Parameters:
			//   CryptoProvider:
			//     The crypto provider.
			//
			// Returns:
			//     A new instance of the class.
			public override object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
				return new TElECDHPublicKeyCrypto(Manager, CryptoProvider);
			}
			
			// Summary:
			//     The new constructor creates a new instance of the class with selected algorithm
			//     and crypto provider.
			//
			// Parameters:
			//   Alg:
			//     The algorithm's signature.
			//
			//   CryptoProvider:
			//     The crypto provider.
			//
			// Returns:
			//     A new instance of the class.
			public override object @new(int Alg, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
				return new TElECDHPublicKeyCrypto(Alg, Manager, CryptoProvider);
			}
			
			// Summary:
			//     The new constructor creates a new instance of the class with selected algorithm
			//     and crypto provider.
			//
			// Parameters:
			//   CryptoProvider:
			//     The crypto provider.
			//
			//   OID:
			//     ASN.1 OID of the signature algorithm.
			//
			// Returns:
			//     A new instance of the class.
			public override object @new(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
				return new TElECDHPublicKeyCrypto(OID, Manager, CryptoProvider);
			}
			
			// Summary:
			//     The new constructor creates a new instance of the class with selected algorithm
			//     and crypto provider.
			//
			// Parameters:
			//   Alg:
			//     The algorithm's signature.
			//
			//   CryptoProvider:
			//     The crypto provider.
			//
			// Returns:
			//     A new instance of the class.
			public override object @new(int Alg, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
				return new TElECDHPublicKeyCrypto(Alg, CryptoProvider);
			}
			
			// Summary:
			//     The new constructor creates a new instance of the class with selected algorithm
			//     and crypto provider.
			//
			// Parameters:
			//   CryptoProvider:
			//     The crypto provider.
			//
			//   OID:
			//     ASN.1 OID of the signature algorithm.
			//
			// Returns:
			//     A new instance of the class.
			public override object @new(byte[] OID, [DefaultParameterValue(null)]SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
				return new TElECDHPublicKeyCrypto(OID, CryptoProvider);
			}
			
			// Summary:
			//     The new constructor createw a new instance of the class and assigns the specified
			//     component as the crypto provider.
			//
			// Parameters:
			//   CryptoProvider:
			//     The crypto provider.
			//
			// Returns:
			//     A new instance of the class.
			public override object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
				return new TElECDHPublicKeyCrypto(CryptoProvider);
			}
			
			// Summary:
			//     Returns the description of the class.
			//
			// Returns:
			//     The description of the class.
			protected internal override string GetDescription() {
				return @"Implements base ECDH key exchange functionality";
			}
			
			
			// Summary:
			//     Returns the name of the class.
			//
			// Returns:
			//     The name of the class.
			protected internal override string GetName() {
				return @"ECDH";
			}
			
			
			// Summary:
			//     This method checks if the algorithm is supported by the component.
			//
			// Parameters:
			//   OID:
			//     The algorithm's signature.
			//
			// Returns:
			//     True for supported algorithm, False otherwise.
			protected internal override bool IsAlgorithmSupported(byte[] OID) {
				// No OID is accepted, so the OID constructors always fail for this class and an
				// instance is reached only through the algorithm id or provider constructors.
				return false;
			}
			
			
			// Summary:
			//     This method checks if the algorithm is supported by the component.
			//
			// Parameters:
			//   Alg:
			//     The algorithm's signature.
			//
			// Returns:
			//     True for supported algorithm, False otherwise.
			protected internal override bool IsAlgorithmSupported(int Alg) {
				// Only the ECDH algorithm constant is accepted, which is the same value passed to
				// the provider in the init methods.
				return Alg == 29705;
			}
			
		}
		
		protected internal byte[] FSpool;
		// Summary:
		//     This method initializes the encryption routine.
		// 
		// Description:
		//     <c>EncryptInit</c> initializes ECDH parameter negotiations with "meta encryption" of public
		//     key provided by <see cref="TElECKeyMaterial"/>. In other words, the message sent to the other
		//     party is in at least two times bigger than the public key of the key material.
		protected internal override void EncryptInit() {
			// Encryption needs the public part of the key.
			if (FKeyMaterial == null)
				throw new EElPublicKeyCryptoError("Bad key material");
			if (!FKeyMaterial.PublicKey)
				throw new EElPublicKeyCryptoError("Bad key material");
			SBUtils.__Global.SetLength(ref FSpool, 0);
			SBCryptoProv.TElCPParameters Ctx;
			Ctx = new SBCryptoProv.TElCPParameters();
			try {
				AdjustContextProps(Ctx);
				// The ECDH algorithm constant is used both to pick the provider and to start the
				// context, with 0 as the second argument.
				FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoEncrypt, 29705, Ctx).EncryptInit(29705, 0, FKeyMaterial.FKey, Ctx, null, null);
			}
			finally {
				object tmpCtx_inline = Ctx;
				SBUtils.__Global.FreeAndNil(ref tmpCtx_inline);
				Ctx = tmpCtx_inline as SBCryptoProv.TElCPParameters;
			}
		}
		
		// Summary:
		//     This method encrypts a part of the message.
		// 
		// Description:
		//     <c>EncryptUpdate</c> is used during an incremental encryption of the message. Different data
		//     blocks are provided by subsequent <c>EncryptUpdate</c> calls until the whole message is processed.
		// 
		// Parameters:
		//   Buffer:
		//     The buffer, containing data to be encrypted.
		//
		//   Index:
		//     The starting position of data within the buffer.
		//
		//   Size:
		//     Size of the data block.
		protected internal override void EncryptUpdate(byte[] Buffer, int Index, int Size) {
			int O;
			int OSize;
			byte[] Output = default(byte[]);
			SBCryptoProv.TElCustomCryptoProvider cp = FContext.CryptoProvider;
			OSize = 0;
			cp.EncryptUpdate(FContext, Buffer, Index, Size, ref Output, 0, ref OSize, null, null, null);
			// This uses the same two-call size-then-fill pattern as the ECDSA updates, appending
			// to FSpool.
			O = ((FSpool == null) ? 0 : FSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, O + OSize);
			cp.EncryptUpdate(FContext, Buffer, Index, Size, ref FSpool, O, ref OSize, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, O + OSize);
		}
		
		// Summary:
		//     This method completes the encryption with "meta encryption" of ECDH parameters.
		// 
		// Description:
		//     As soon the <c>EncryptUpdate</c> method processes the message, the encryption has to be finalized
		//     to actually get the cryptographic message. <c>EncryptFinal</c> flushes all pending buffers
		//     and prepares the final block(s). The collected data is written to the output when the
		//     cryptographic message is ready and contains ECDH parameters "meta encrypted"
		//     with the supplied public key (that is, the key length is increased 2 times).
		protected internal override void EncryptFinal() {
			int O;
			int OSize;
			byte[] Output = default(byte[]);
			SBCryptoProv.TElCustomCryptoProvider cp = FContext.CryptoProvider;
			OSize = 0;
			cp.EncryptFinal(FContext, ref Output, 0, ref OSize, null, null, null);
			O = ((FSpool == null) ? 0 : FSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, O + OSize);
			cp.EncryptFinal(FContext, ref FSpool, O, ref OSize, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, O + OSize);
			// The collected data is emitted only in the final step, after which the context is
			// released.
			WriteToOutput(FSpool, 0, ((FSpool == null) ? 0 : FSpool.Length));
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		
		// Summary:
		//     This method initializes the decryption routine.
		// 
		// Description:
		//     <c>DecryptInit</c> initializes ECDH parameter negotiations with "meta decryption".
		protected internal override void DecryptInit() {
			// Decryption checks only that key material exists. The secret-part check is left to
			// the provider.
			if (FKeyMaterial == null)
				throw new EElPublicKeyCryptoError("Bad key material");
			SBUtils.__Global.SetLength(ref FSpool, 0);
			SBCryptoProv.TElCPParameters Ctx;
			Ctx = new SBCryptoProv.TElCPParameters();
			try {
				AdjustContextProps(Ctx);
				FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoDecrypt, 29705, Ctx).DecryptInit(29705, 0, FKeyMaterial.FKey, Ctx, null, null);
			}
			finally {
				object tmpCtx_inline = Ctx;
				SBUtils.__Global.FreeAndNil(ref tmpCtx_inline);
				Ctx = tmpCtx_inline as SBCryptoProv.TElCPParameters;
			}
		}
		
		// Summary:
		//     This method decrypts a part of the message.
		// 
		// Description:
		//     <c>DecryptUpdate</c> is used during an incremental decryption of the message. Different data
		//     blocks are provided by subsequent <c>DecryptUpdate</c> calls until the whole message is processed.
		// 
		// Parameters:
		//   Buffer:
		//     The buffer, containing data to be decrypted.
		//
		//   Index:
		//     The starting position of data within the buffer.
		//
		//   Size:
		//     Size of data block.
		protected internal override void DecryptUpdate(byte[] Buffer, int Index, int Size) {
			int O;
			int OSize;
			byte[] Output = default(byte[]);
			SBCryptoProv.TElCustomCryptoProvider cp = FContext.CryptoProvider;
			OSize = 0;
			cp.DecryptUpdate(FContext, Buffer, Index, Size, ref Output, 0, ref OSize, null, null, null);
			O = ((FSpool == null) ? 0 : FSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, O + OSize);
			cp.DecryptUpdate(FContext, Buffer, Index, Size, ref FSpool, O, ref OSize, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, O + OSize);
		}
		
		// Summary:
		//     This method completes the decryption with "meta decryption" of ECDH parameters.
		// 
		// Description:
		//     As soon the <c>DecryptUpdate</c> method processes the cryptographic message, the decryption
		//     has to be finalized. <c>DecryptFinal</c> returns ECDH parameters in plain.
		//     
		//     The collected data is written to the output.
		protected internal override void DecryptFinal() {
			int O;
			int OSize;
			byte[] Output = default(byte[]);
			SBCryptoProv.TElCustomCryptoProvider cp = FContext.CryptoProvider;
			OSize = 0;
			cp.DecryptFinal(FContext, ref Output, 0, ref OSize, null, null, null);
			O = ((FSpool == null) ? 0 : FSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, O + OSize);
			cp.DecryptFinal(FContext, ref FSpool, O, ref OSize, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, O + OSize);
			WriteToOutput(FSpool, 0, ((FSpool == null) ? 0 : FSpool.Length));
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		protected internal override int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation) {
			// Only sign and verify are rejected here. Any other operation gets a size based on the
			// field.
			if (Operation == TSBPublicKeyOperation.pkoSign || Operation == TSBPublicKeyOperation.pkoVerify)
				throw new EElPublicKeyCryptoError("Algorithm does not support signing");
			if (!(KeyMaterial is TElECKeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");
			// The field size is rounded up to whole bytes. For example, 521 bits gives (521+7)>>3
			// = 66 bytes.
			int OutLen = ((TElECKeyMaterial)(FKeyMaterial)).FieldBits;
			OutLen = (OutLen + 7) >> 3;
			// Encryption output is estimated as two field-sized values plus one byte. For example,
			// 32 bytes gives 32*2+1 = 65.
			if (Operation == TSBPublicKeyOperation.pkoEncrypt)
				return (OutLen << 1) + 1;
			else
				return OutLen;
		}
		#region Property accessors

		protected internal override bool GetSupportsEncryption() {
			return true;
		}
		
		protected internal override bool GetSupportsSigning() {
			return false;
		}
		
		protected internal override void SetKeyMaterial(SBPublicKeyCrypto.TElPublicKeyMaterial Material) {
			if (FBusy)
				return;
			// Unlike ECDSA, this check happens after the busy test, so a wrong type passed during
			// an operation is ignored instead of rejected.
			if (!(Material is TElECKeyMaterial))
				throw new EElPublicKeyCryptoError("Bad key material");
			FKeyMaterial = Material;
		}
		#endregion

		public TElECDHPublicKeyCrypto(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider) {
		}
		// Summary:
		//     The constructor createw a new instance of the class and assigns the specified
		//     component as the crypto provider.
		//
		//    Parameters:
		//   CryptoProvider:
		//      The crypto provider.
		public TElECDHPublicKeyCrypto(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Manager, CryptoProvider) {
		}
		
		// Summary:
		//     This method reads signing/verification parameters from its argument.
		// 
		// Description:
		//     <c>LoadParameters</c> method is actually obsolete, since ECDH does not employ any algorithm parameters.
		//     The method fails unless supplied with an EC algorithm identifier.
		//     
		// Parameters:
		//   AlgorithmIdentifier:
		//     The algorithm parameters to be loaded.
		public override void LoadParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier) {
			// Any EC algorithm identifier is accepted and nothing is read from it. Other
			// identifier types throw.
			if (AlgorithmIdentifier is TElECAlgorithmIdentifier)
				return;
			throw new EElPublicKeyCryptoError("Invalid algorithm identifier");
		}
		
		// Summary:
		//     This method writes signing/verification parameters to its argument.
		// 
		// Description:
		//     <c>SaveParameters</c> method is actually obsolete, since ECDH does not employ any
		//     algorithm parameters. The method fails unless supplied with an EC algorithm identifier.
		// 
		// Parameters:
		//   AlgorithmIdentifier:
		//     The algorithm identifier output.
		public override void SaveParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier) {
			// Nothing is written to the identifier. This method only checks the identifier's type.
			if (AlgorithmIdentifier is TElECAlgorithmIdentifier)
				return;
			throw new EElPublicKeyCryptoError("Invalid algorithm identifier");
		}
		
        // Summary:
        //     This method provides meta class owning this method.
        //
        // Returns:
        //     A meta class object associated with TElECDHPublicKeyCrypto.
		public override TElPublicKeyCrypto.MetaClass GetMetaClass() {
			return MetaClass.instance;
		}
		
		// Summary:
		//     This method provides the description of the class.
		//
		// Returns:
		//     The description of the class
		protected internal static string GetDescription() {
			return MetaClass.instance.GetDescription();
		}
		
		// Summary:
		//     This method provides the name of the class.
		//
		// Returns:
		//     The name of the class
		protected internal static string GetName() {
			return MetaClass.instance.GetName();
		}
		
		// Summary:
		//     This method checks if the algorithm is supported.
		//
		// Parameters:
		//   OID:
		//     ASN.1 OID of the algorithm.
		//
		// Returns:
		//     True for supported algorithm, False otherwise
		protected internal static bool IsAlgorithmSupported(byte[] OID) {
			return MetaClass.instance.IsAlgorithmSupported(OID);
		}
		
		// Summary:
		//     This method checks if the algorithm is supported.
		//
		// Parameters:
		//   Alg:
		//     The algorithm's signature.
		//
		// Returns:
		//     True for supported algorithm, False otherwise
		protected internal static bool IsAlgorithmSupported(int Alg) {
			return MetaClass.instance.IsAlgorithmSupported(Alg);
		}
	}
}
