using SBCryptoProv;
using M = SBCryptoProv.TElCustomCryptoProviderManager;
using Prov = SBCryptoProv.TElCustomCryptoProvider;

namespace SBPublicKeyCrypto
{
	// The constructor forms the metaclasses and the callers use; each hands on to the full form
	// (algorithm or OID, provider manager, provider) of its class.

	public partial class TElPublicKeyCrypto
	{
		public TElPublicKeyCrypto() : this((Prov)null) { }
		public TElPublicKeyCrypto(int Alg, M Manager, Prov CryptoProvider) : this(Manager, CryptoProvider) { }
		public TElPublicKeyCrypto(byte[] OID, M Manager, Prov CryptoProvider) : this(Manager, CryptoProvider) { }
		public TElPublicKeyCrypto(int Alg, Prov CryptoProvider) : this(Alg, null, CryptoProvider) { }
		public TElPublicKeyCrypto(byte[] OID, Prov CryptoProvider) : this(OID, null, CryptoProvider) { }
	}

	public partial class TElRSAPublicKeyCrypto
	{
		public TElRSAPublicKeyCrypto() : this((Prov)null) { }
		public TElRSAPublicKeyCrypto(M Manager, Prov CryptoProvider) : this((byte[])SBConstants.__Global.SB_OID_RSAENCRYPTION, Manager, CryptoProvider) { }
		public TElRSAPublicKeyCrypto(Prov CryptoProvider) : this((M)null, CryptoProvider) { }
		public TElRSAPublicKeyCrypto(int Alg, Prov CryptoProvider = null) : this(Alg, null, CryptoProvider) { }
		public TElRSAPublicKeyCrypto(byte[] OID, Prov CryptoProvider = null) : this(OID, null, CryptoProvider) { }
	}

	public partial class TElDSAPublicKeyCrypto
	{
		public TElDSAPublicKeyCrypto() : this((Prov)null) { }
		public TElDSAPublicKeyCrypto(M Manager, Prov CryptoProvider) : this((byte[])SBConstants.__Global.SB_OID_DSA, Manager, CryptoProvider) { }
		public TElDSAPublicKeyCrypto(Prov CryptoProvider) : this((M)null, CryptoProvider) { }
		public TElDSAPublicKeyCrypto(int Alg, Prov CryptoProvider = null) : this(Alg, null, CryptoProvider) { }
		public TElDSAPublicKeyCrypto(byte[] OID, Prov CryptoProvider = null) : this(OID, null, CryptoProvider) { }
	}

	public partial class TElElGamalPublicKeyCrypto
	{
		public TElElGamalPublicKeyCrypto() : this((Prov)null) { }
		public TElElGamalPublicKeyCrypto(M Manager, Prov CryptoProvider) : base(Manager, CryptoProvider) { FHashAlg = Sha1HashAlgorithm; }
		public TElElGamalPublicKeyCrypto(Prov CryptoProvider) : this((M)null, CryptoProvider) { }
	}

	public partial class TElECDSAPublicKeyCrypto
	{
		public TElECDSAPublicKeyCrypto() : this((Prov)null) { }
		public TElECDSAPublicKeyCrypto(M Manager, Prov CryptoProvider) : this((byte[])SBConstants.__Global.SB_OID_ECDSA_SHA1, Manager, CryptoProvider) { }
		public TElECDSAPublicKeyCrypto(int Alg, M Manager, Prov CryptoProvider) : this(SBUtils.__Global.GetOIDBySigAlgorithm(Alg), Manager, CryptoProvider) { }
		public TElECDSAPublicKeyCrypto(Prov CryptoProvider) : this((M)null, CryptoProvider) { }
		public TElECDSAPublicKeyCrypto(int Alg, Prov CryptoProvider = null) : this(Alg, null, CryptoProvider) { }
		public TElECDSAPublicKeyCrypto(byte[] OID, Prov CryptoProvider = null) : this(OID, null, CryptoProvider) { }
	}

	public partial class TElDHPublicKeyCrypto
	{
		public TElDHPublicKeyCrypto() : this((Prov)null) { }
		public TElDHPublicKeyCrypto(int Alg, M Manager, Prov CryptoProvider) : this(Manager, CryptoProvider) { }
		public TElDHPublicKeyCrypto(byte[] OID, M Manager, Prov CryptoProvider) : this(Manager, CryptoProvider) { }
		public TElDHPublicKeyCrypto(int Alg, Prov CryptoProvider) : this(Alg, null, CryptoProvider) { }
		public TElDHPublicKeyCrypto(byte[] OID, Prov CryptoProvider) : this(OID, null, CryptoProvider) { }
	}

	public partial class TElECDHPublicKeyCrypto
	{
		public TElECDHPublicKeyCrypto() : this((Prov)null) { }
		public TElECDHPublicKeyCrypto(int Alg, M Manager, Prov CryptoProvider) : this(Manager, CryptoProvider) { }
		public TElECDHPublicKeyCrypto(byte[] OID, M Manager, Prov CryptoProvider) : this(Manager, CryptoProvider) { }
		public TElECDHPublicKeyCrypto(int Alg, Prov CryptoProvider) : this(Alg, null, CryptoProvider) { }
		public TElECDHPublicKeyCrypto(byte[] OID, Prov CryptoProvider) : this(OID, null, CryptoProvider) { }
	}

	public partial class TElPublicKeyMaterial
	{
		public TElPublicKeyMaterial() : this((Prov)null) { }
	}

	public partial class TElDSAKeyMaterial
	{
		public TElDSAKeyMaterial() : this((Prov)null) { }
	}

	public partial class TElECKeyMaterial
	{
		public TElECKeyMaterial() : this((Prov)null) { }
	}

	public partial class TElElGamalKeyMaterial
	{
		public TElElGamalKeyMaterial() : this((Prov)null) { }
	}

	public partial class TElRSAKeyMaterial
	{
		public TElRSAKeyMaterial() : this((Prov)null) { }
	}

	public partial class TElDHKeyMaterial
	{
		public TElDHKeyMaterial() : this((Prov)null) { }
	}

	public partial class TElSRPKeyMaterial
	{
		public TElSRPKeyMaterial() : this((Prov)null) { }
	}

	internal partial class TElPublicKeyMaterialWorkingThread
	{
		public TElPublicKeyMaterialWorkingThread(TElPublicKeyMaterial Owner) : this(true) { FOwner = Owner; }
	}

	internal partial class TElPublicKeyCryptoWorkingThread
	{
		public TElPublicKeyCryptoWorkingThread(TElPublicKeyCrypto Owner) : this(true) { FOwner = Owner; }
	}
}
