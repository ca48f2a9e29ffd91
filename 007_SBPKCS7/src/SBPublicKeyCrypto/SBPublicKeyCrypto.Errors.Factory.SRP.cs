using System;
using System.Collections.Generic;
using SBCryptoProv;

namespace SBPublicKeyCrypto
{
	/// <summary>Error raised by the public-key classes (bad key material, unsupported algorithm...).</summary>
	public class EElPublicKeyCryptoError : SBUtils.EZalreNoError
	{
		public EElPublicKeyCryptoError(string Message) : base(Message)
		{
		}
	}

	/// <summary>Error of an asynchronous public-key operation, carrying the message the worker reported.</summary>
	public class EElPublicKeyCryptoAsyncError : EElPublicKeyCryptoError
	{
		public EElPublicKeyCryptoAsyncError(string Message) : base(Message)
		{
		}
	}

	/// <summary>The result of a verification as a code, in the order of TSBPublicKeyVerificationResult.</summary>
	public enum TSBPublicKeyCryptoErrorCode
	{
		pkcSuccess, pkcInvalidSignature, pkcOperationNotPossible, pkcInvalidParameter
	}

	/// <summary>
	/// Creates the public-key object for an algorithm (OID or number) from the classes registered
	/// with it, handing on the provider manager or provider it was made with.
	/// </summary>
	public class TElPublicKeyCryptoFactory
	{
		protected List<TElPublicKeyCrypto.MetaClass> FRegisteredClasses = new List<TElPublicKeyCrypto.MetaClass>();
		protected TElCustomCryptoProviderManager FCryptoProviderManager;
		protected TElCustomCryptoProvider FCryptoProvider;

		public TElPublicKeyCryptoFactory(TElCustomCryptoProviderManager Manager)
		{
			FCryptoProviderManager = Manager;
			RegisterDefaultClasses();
		}

		public TElPublicKeyCryptoFactory(TElCustomCryptoProvider CryptoProvider)
		{
			FCryptoProvider = CryptoProvider;
			RegisterDefaultClasses();
		}

		protected virtual void RegisterDefaultClasses()
		{
			RegisterClass(TElRSAPublicKeyCrypto.MetaClass.Instance);
			RegisterClass(TElDSAPublicKeyCrypto.MetaClass.Instance);
			RegisterClass(TElElGamalPublicKeyCrypto.MetaClass.Instance);
			RegisterClass(TElECDSAPublicKeyCrypto.MetaClass.Instance);
			RegisterClass(TElDHPublicKeyCrypto.MetaClass.Instance);
		}

		public void RegisterClass(TElPublicKeyCrypto.MetaClass Cls)
		{
			FRegisteredClasses.Add(Cls);
		}

		public TElPublicKeyCrypto CreateInstance(byte[] OID)
		{
			foreach (TElPublicKeyCrypto.MetaClass c in FRegisteredClasses)
				if (c.IsAlgorithmSupported(OID))
					return (TElPublicKeyCrypto)c.@new(OID, FCryptoProviderManager, FCryptoProvider);
			return null;
		}

		public TElPublicKeyCrypto CreateInstance(int Alg)
		{
			foreach (TElPublicKeyCrypto.MetaClass c in FRegisteredClasses)
				if (c.IsAlgorithmSupported(Alg))
					return (TElPublicKeyCrypto)c.@new(Alg, FCryptoProviderManager, FCryptoProvider);
			return null;
		}

		public bool IsAlgorithmSupported(byte[] OID)
		{
			return FRegisteredClasses.Exists(c => c.IsAlgorithmSupported(OID));
		}

		public bool IsAlgorithmSupported(int Alg)
		{
			return FRegisteredClasses.Exists(c => c.IsAlgorithmSupported(Alg));
		}
	}

	/// <summary>The public-key object for SRP key material; the SRP exchange itself is done by the key material.</summary>
	public partial class TElSRPPublicKeyCrypto : TElPublicKeyCrypto
	{
		public TElSRPPublicKeyCrypto(TElCustomCryptoProvider CryptoProvider = null) : base(CryptoProvider)
		{
		}
	}
}
