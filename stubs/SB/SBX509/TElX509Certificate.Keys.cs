// Stand-in for the crypto library's SBX509.TElX509Certificate, its private key: kept as the DER key the
// storages and PKCS#12 hand over (PKCS#1 RSAPrivateKey, DSA or EC private key).
using SBUtils;
using SBCryptoProv;

namespace SBX509
{
	public partial class TElX509Certificate
	{
		private byte[] FPrivateKey;
		private TElCustomCryptoProviderManager FCryptoProviderManager;

		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get { return FCryptoProviderManager; }
			set { FCryptoProviderManager = value; }
		}

		public bool PrivateKeyExists
		{
			get { return FPrivateKey != null && FPrivateKey.Length > 0; }
		}

		/// <summary>A key held in memory can always be exported.</summary>
		public bool PrivateKeyExtractable
		{
			get { return PrivateKeyExists; }
		}

		public void LoadKeyFromBuffer(byte[] Buffer)
		{
			FPrivateKey = SBUtils.__Global.CloneBuffer(Buffer);
		}

		public void SaveKeyToBuffer(out byte[] Buffer)
		{
			Buffer = SBUtils.__Global.CloneBuffer(FPrivateKey);
		}

		partial void CloneKey(TElX509Certificate Dest, bool CopyPrivateKey)
		{
			Dest.FPrivateKey = CopyPrivateKey ? SBUtils.__Global.CloneBuffer(FPrivateKey) : null;
			Dest.FCryptoProviderManager = FCryptoProviderManager;
		}
	}
}
