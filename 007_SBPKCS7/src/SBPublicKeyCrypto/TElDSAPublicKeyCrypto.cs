using System;

namespace SBPublicKeyCrypto
{
	#if !SBSILVERLIGHT
	#else
	using EStreamException = System.IO.IOException;
	#endif

	using SBUtils;
	using SBConstants;
	using SBPublicKeyCrypto;
	using SBASN1Tree;
	using SBCustomCrypto;
	using SBASN1;
	using SBProgress;
	using SBDSA;
	using SBAlgorithmIdentifier;
	using SBRDN;
	using SBX509;

	/// <summary>
	/// Represents a DSA cryptographic provider.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public partial class TElDSAPublicKeyCrypto : TElPublicKeyCrypto
	{
		protected internal byte[] FOID;

		protected internal byte[] FSpool;

		protected internal override void SignInit(bool Detached)
		{
			if (!(FKeyMaterial is TElDSAKeyMaterial))
    		{
    			throw new EElPublicKeyCryptoError("Bad key material");
    		}
    		if (!FKeyMaterial.SecretKey)
    		{
    			throw new EElPublicKeyCryptoError("Bad key material");
    		}
			SBUtils.__Global.SetLength(ref FSpool, 0);
			
			SBCryptoProv.TElCPParameters Params = new SBCryptoProv.TElCPParameters();
			try
    		{
    			AdjustContextProps(Params);
    			TSBPublicKeyOperation Operation;
    			if (Detached)
    				Operation = TSBPublicKeyOperation.pkoSignDetached;
    			else
    				Operation = TSBPublicKeyOperation.pkoSign;
    			FContext = this.GetSuitableCryptoProvider(Operation, 29698, Params).SignInit(29698, FKeyMaterial.FKey, Detached, Params, (SBUtils.TSBProgressFunc) null, null);
    		}
    		finally
    		{
    			object ParamsObj = Params;
    			SBUtils.__Global.FreeAndNil(ref ParamsObj);
    			Params = ParamsObj as SBCryptoProv.TElCPParameters;
    		}
  		}
		

		protected internal override void SignUpdate(byte[] Buffer, int Index, int Size)
		{
			int PrevSize;
			int OutSize;
			byte[] Output = null;
			SBCryptoProv.TElCustomCryptoProvider CP = FContext.CryptoProvider;
			OutSize = 0;
			CP.SignUpdate(FContext, Buffer, Index, Size, ref Output, 0, ref OutSize, null, null, null);
			byte[] intFSpool = FSpool;
			PrevSize = (intFSpool == null ? 0 : intFSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, PrevSize + OutSize);
			CP.SignUpdate(FContext, Buffer, Index, Size, ref FSpool, PrevSize, ref OutSize, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, PrevSize + OutSize);
		}
		

		protected internal override void SignFinal()
		{
			int PrevSize;
			int OutSize;
			byte[] Output = null;
			SBUtils.TSBProgressFunc ProgFunc;
			if (FWorkingThread != null)
      			ProgFunc = new SBUtils.TSBProgressFunc((FWorkingThread as TElPublicKeyCryptoWorkingThread).ProgressHandler);
      		else
      			ProgFunc = null;
			SBCryptoProv.TElCustomCryptoProvider CP = FContext.CryptoProvider;
			OutSize = 0;
			CP.SignFinal(FContext, ref Output, 0, ref OutSize, null, null, null);
			byte[] intFSpool = FSpool;
			PrevSize = (intFSpool == null ? 0 : intFSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, PrevSize + OutSize);
			CP.SignFinal(FContext, ref FSpool, PrevSize, ref OutSize, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, PrevSize + OutSize);
			byte[] intFSpool1 = FSpool;
			WriteToOutput(intFSpool1, 0, (intFSpool1 == null ? 0 : intFSpool1.Length));
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
		}
		

		protected internal override void VerifyInit(bool Detached, byte[] Signature, int Index, int SigSize)
		{
			if (!(FKeyMaterial is TElDSAKeyMaterial))
    		{
    			throw new EElPublicKeyCryptoError("Bad key material");
    		}
    		if (!FKeyMaterial.PublicKey)
    		{
    			throw new EElPublicKeyCryptoError("Bad key material");
    		}
			SBUtils.__Global.SetLength(ref FSpool, 0);
			
			SBCryptoProv.TElCPParameters Params = new SBCryptoProv.TElCPParameters();
			try
    		{
    			AdjustContextProps(Params);
    			TSBPublicKeyOperation Operation;
    			if (Detached)
    				Operation = TSBPublicKeyOperation.pkoVerifyDetached;
    			else
    				Operation = TSBPublicKeyOperation.pkoVerify;
    			FContext = this.GetSuitableCryptoProvider(Operation, 29698, Params).VerifyInit(29698, FKeyMaterial.FKey, Signature, Index, SigSize, Params, (SBUtils.TSBProgressFunc) null, null);
    		}
    		finally
    		{
    			object ParamsObj = Params;
    			SBUtils.__Global.FreeAndNil(ref ParamsObj);
    			Params = ParamsObj as SBCryptoProv.TElCPParameters;
    		}
  		}
		

		protected internal override void VerifyUpdate(byte[] Buffer, int Index, int Size)
		{
			int PrevSize;
			int OutSize;
			byte[] Output = null;
			SBCryptoProv.TElCustomCryptoProvider CP = FContext.CryptoProvider;
			OutSize = 0;
			CP.VerifyUpdate(FContext, Buffer, Index, Size, ref Output, 0, ref OutSize, null, null, null);
			byte[] intFSpool = FSpool;
			PrevSize = (intFSpool == null ? 0 : intFSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, PrevSize + OutSize);
			CP.VerifyUpdate(FContext, Buffer, Index, Size, ref FSpool, PrevSize, ref OutSize, null, null, null);
			SBUtils.__Global.SetLength(ref FSpool, PrevSize + OutSize);
		}
		

		protected internal override TSBPublicKeyVerificationResult VerifyFinal()
		{
			int PrevSize;
			int OutSize;
			byte[] Output = null;
			TSBPublicKeyVerificationResult result;
    		int SBResult;
			SBUtils.TSBProgressFunc ProgFunc;
			if (FWorkingThread != null)
      			ProgFunc = new SBUtils.TSBProgressFunc((FWorkingThread as TElPublicKeyCryptoWorkingThread).ProgressHandler);
      		else
      			ProgFunc = null;
			SBCryptoProv.TElCustomCryptoProvider CP = FContext.CryptoProvider;
			OutSize = 0;
			CP.VerifyFinal(FContext, ref Output, 0, ref OutSize, null, null, null);
			byte[] intFSpool = FSpool;
			PrevSize = (intFSpool == null ? 0 : intFSpool.Length);
			SBUtils.__Global.SetLength(ref FSpool, PrevSize + OutSize);
			SBResult = CP.VerifyFinal(FContext, ref FSpool, PrevSize, ref OutSize, null, null, null);
      		switch (SBResult)
      		{
      			case 0 : result = TSBPublicKeyVerificationResult.pkvrSuccess;
      			break;
      			case 1 : result = TSBPublicKeyVerificationResult.pkvrInvalidSignature;
      			break;
      			case 2 : result = TSBPublicKeyVerificationResult.pkvrKeyNotFound;
      			break;
      			default: result = TSBPublicKeyVerificationResult.pkvrFailure;
      			break;
      		}
			SBUtils.__Global.SetLength(ref FSpool, PrevSize + OutSize);
			byte[] intFSpool1 = FSpool;
			WriteToOutput(intFSpool1, 0, (intFSpool1 == null ? 0 : intFSpool1.Length));
			FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
			return result;
		}
		

		protected internal override int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation)
		{
    		if (((int) Operation >= ((int) TSBPublicKeyOperation.pkoEncrypt) && (int) Operation <= ((int) TSBPublicKeyOperation.pkoSign)) || (Operation == TSBPublicKeyOperation.pkoVerify)) 
    		{
    			throw new EElPublicKeyCryptoError("Unsupported operation");
    		}
    		if (!(this.KeyMaterial is TElDSAKeyMaterial))
    		{
    			throw new EElPublicKeyCryptoError("Invalid key material type");
    		}
    		if ((Operation == TSBPublicKeyOperation.pkoSignDetached) && (!FKeyMaterial.SecretKey))
    		{
    			throw new EElPublicKeyCryptoError("Bad key material");
    		}
    		if (Operation == TSBPublicKeyOperation.pkoSignDetached) 
    			return ((FKeyMaterial as TElDSAKeyMaterial).QBits >> 3) * 2 + 16;
    		else
				return 0;
    	}
		
		protected internal void Reset()
		{
			FInputIsHash = false;
			FInputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			FOutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
		}

		protected internal override void AdjustContextProps(SBCryptoProv.TElCPParameters Params)
		{
			base.AdjustContextProps(Params);
			Params.Add(SBCryptoProv.__Global.SB_CTXPROP_HASH_ALGORITHM, SBUtils.__Global.GetOIDByAlgorithm(HashAlgorithm), 0);
		}
		
		protected override void Dispose(bool Disposing)
		{
			FOID = null;
			FSpool = null;
			base.Dispose(Disposing);
		}

		protected internal override bool GetSupportsEncryption()
		{
    		return false;
    	}
    	
		protected internal override bool GetSupportsSigning()
		{
    		return true;
    	}
    	
    	protected internal override void SetKeyMaterial(TElPublicKeyMaterial Material)
		{
    		if (FBusy)
    			return;
    		if (Material is TElDSAKeyMaterial) 
    			FKeyMaterial = Material;
    		else
    			throw new EElPublicKeyCryptoError("Bad key material");
    	}
		
		public TElDSAPublicKeyCrypto(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
				base(Manager, CryptoProvider)
		{
			FOID = OID;
			if (!((MetaClass) GetMetaClass()).IsAlgorithmSupported(OID))
    		{
    			throw new EElPublicKeyCryptoError(String.Format("Unsupported algorithm: {0}", SBUtils.__Global.OIDToStr(OID)));
    		}
    		int Alg = SBUtils.__Global.GetAlgorithmByOID(OID, false);
    		int HashAlg = SBUtils.__Global.GetHashAlgorithmBySigAlgorithm(Alg);
    		if (HashAlg != 32767) 
    			FHashAlg = HashAlg;
		}
		

		public TElDSAPublicKeyCrypto(int Alg, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : 
				base(Manager, CryptoProvider)
		{
			FOID = SBUtils.__Global.EmptyBuffer;
    		if (((MetaClass) this.GetMetaClass()).IsAlgorithmSupported(Alg)) 
    		{
    			FOID = SBUtils.__Global.GetOIDByPKAlgorithm(Alg);
				if ((FOID == null ? 0 : FOID.Length) == 0)
    				FOID = SBUtils.__Global.GetOIDBySigAlgorithm(Alg);
    		}
    		int HashAlg = SBUtils.__Global.GetHashAlgorithmBySigAlgorithm(Alg);
    		if (HashAlg != 32767) 
    			FHashAlg = HashAlg;
    		if (SBUtils.__Global.CompareContent(FOID, SBUtils.__Global.EmptyBuffer)) 
			{
				throw new EElPublicKeyCryptoError(String.Format("Unsupported algorithm: {0}", Alg));
			}
		}
		

		public override void LoadParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is TElDSAAlgorithmIdentifier) 
				this.HashAlgorithm = AlgorithmIdentifier.SignatureHashAlgorithm;
			else
				throw new EElPublicKeyCryptoError("Invalid algorithm identifier");
		}

		public override void SaveParameters(TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			if (AlgorithmIdentifier is TElDSAAlgorithmIdentifier) 
				return;
			else
				throw new EElPublicKeyCryptoError("Invalid algorithm identifier");
		}

		public void EncodeSignature(byte[] R, int RIndex, int RSize, byte[] S, int SIndex, int SSize, ref byte[] Sig, int SigIndex, ref int SigSize)
		{
    		byte[] SigR, SigS, Signature;
    		SigR = SBUtils.__Global.Copy(R, RIndex, RSize);
    		SigS = SBUtils.__Global.Copy(S, SIndex, SSize);
    		Signature = null;
    		SBUtils.__Global.SetLength(ref Signature, SigSize);
    		int _SigSize = SigSize;
    		SBDSA.__Global.EncodeSignature(SigR, SigS, ref Signature, ref _SigSize);
    		if (_SigSize <= SigSize)
    		{
    			SBUtils.__Global.Move(Signature, 0, Sig, SigIndex, _SigSize);
    		}
    		SigSize = _SigSize;
    	}
		

		public void DecodeSignature(byte[] Sig, int SigIndex, int SigSize, ref byte[] R, int RIndex, ref int RSize, ref byte[] S, int SIndex, ref int SSize)
		{
    		byte[] LocalR = null, LocalS = null, Signature;
    		Signature = SBUtils.__Global.Copy(Sig, SigIndex, SigSize);
        	SBUtils.__Global.SetLength(ref LocalR, RSize);
        	SBUtils.__Global.SetLength(ref LocalS, SSize);
        	
        	int _RSize = RSize;
        	int _SSize = SSize;
    		SBDSA.__Global.DecodeSignature(Signature, ref LocalR, ref _RSize, ref LocalS, ref _SSize);
    		if ((_RSize <= RSize) && (_SSize <= SSize))
    		{
    			SBUtils.__Global.Move(LocalR, 0, R, RIndex, _RSize);
    			SBUtils.__Global.Move(LocalS, 0, S, SIndex, _SSize);
    		}
    		RSize = _RSize;
    		SSize = _SSize;
		}

		public override SBPublicKeyCrypto.TElPublicKeyCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
		
		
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
		
		
		
		//==============================================================================
		//	TElDSAPublicKeyCrypto.MetaClass
		//==============================================================================
		
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass : SBPublicKeyCrypto.TElPublicKeyCrypto.MetaClass {
		
			protected internal MetaClass() { }  // protection
			
			public static MetaClass Instance { get { return instance; } } 
			internal static readonly MetaClass instance = new MetaClass();


			public override System.Type ActualType { get { return typeof(TElDSAPublicKeyCrypto); } }

			public override object @new() { return new TElDSAPublicKeyCrypto(); }
			public override object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) { return new TElDSAPublicKeyCrypto(Manager, CryptoProvider); }
			public override object @new(int Alg, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) { return new TElDSAPublicKeyCrypto(Alg, Manager, CryptoProvider); }
			public override object @new(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) { return new TElDSAPublicKeyCrypto(OID, Manager, CryptoProvider); }
			public override object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) { return new TElDSAPublicKeyCrypto(CryptoProvider); }
			public override object @new(int Alg, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) { return new TElDSAPublicKeyCrypto(Alg, CryptoProvider); }
			public override object @new(byte[] OID, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) { return new TElDSAPublicKeyCrypto(OID, CryptoProvider); }

			protected internal override string GetDescription() { return "Implements DSA signing functionality"; }
			protected internal override string GetName() { return "DSA"; }

			protected internal override bool IsAlgorithmSupported(byte[] OID)
			{ return SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA) || SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA_SHA1); }
			
			protected internal override bool IsAlgorithmSupported(int Alg)
			{
				switch (Alg)
				{
					case 4 :
					case 5 :
						return true;
				}
			
				if (Alg == 29698) 
				{
					return true;
				}
				return false;
			}
		
		} // class TElDSAPublicKeyCrypto.MetaClass

	} // class TElDSAPublicKeyCrypto
}
