// Stands in for the crypto library's SBCryptoProvDefault unit: the default provider type is kept by the default manager.
using SBCryptoProv;

namespace SBCryptoProvDefault
{
	public class __Global
	{
		public static void SetDefaultCryptoProviderType(TElCustomCryptoProvider.MetaClass Value)
		{
			SBCryptoProvManager.__Global.DefaultCryptoProviderManager().SetDefaultCryptoProviderType(Value);
		}
	}
}
