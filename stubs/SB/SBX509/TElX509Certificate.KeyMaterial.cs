// Stand-in for the crypto library's SBX509.TElX509Certificate, its key as the library's key material (RSA and DSA
// keys: the public part from the certificate, the secret part when a private key was loaded).
using Org.BouncyCastle.Crypto.Parameters;
using SBCryptoProv;
using SBPublicKeyCrypto;

namespace SBX509
{
	public partial class TElX509Certificate
	{
		/// <summary>The certificate's key; null for key types other than RSA and DSA.</summary>
		public TElPublicKeyMaterial KeyMaterial
		{
			get
			{
				TElPublicKeyMaterial Result;
				RsaKeyParameters Rsa = PublicKey as RsaKeyParameters;
				DsaPublicKeyParameters Dsa = PublicKey as DsaPublicKeyParameters;
				if (Rsa != null)
				{
					byte[] M = Rsa.Modulus.ToByteArrayUnsigned(), E = Rsa.Exponent.ToByteArrayUnsigned();
					TElRSAKeyMaterial Key = new TElRSAKeyMaterial(FCryptoProviderManager, (TElCustomCryptoProvider)null);
					Key.LoadPublic(M, 0, M.Length, E, 0, E.Length);
					Result = Key;
				}
				else if (Dsa != null)
				{
					byte[] P = Dsa.Parameters.P.ToByteArrayUnsigned(), Q = Dsa.Parameters.Q.ToByteArrayUnsigned();
					byte[] G = Dsa.Parameters.G.ToByteArrayUnsigned(), Y = Dsa.Y.ToByteArrayUnsigned();
					TElDSAKeyMaterial Key = new TElDSAKeyMaterial(FCryptoProviderManager, (TElCustomCryptoProvider)null);
					Key.ImportPublicKey(P, 0, P.Length, Q, 0, Q.Length, G, 0, G.Length, Y, 0, Y.Length);
					Result = Key;
				}
				else
					return null;
				if (PrivateKeyExists)
					Result.LoadSecret(FPrivateKey, 0, FPrivateKey.Length);
				return Result;
			}
		}
	}
}
