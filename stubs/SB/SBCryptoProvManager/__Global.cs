// Stand-in for the crypto library's SBCryptoProvManager unit: the process-wide provider manager with the built-in provider.
using SBCryptoProv;

namespace SBCryptoProvManager
{
	/// <summary>The manager the library uses by default: it starts with the built-in provider registered.</summary>
	public class TElBuiltInCryptoProviderManager : TElCustomCryptoProviderManager
	{
		public override void Init()
		{
			RegisterCryptoProvider(SBCryptoProvBuiltIn.__Global.BuiltInCryptoProvider());
		}
	}

	public partial class __Global
	{
		static TElCustomCryptoProviderManager FDefaultManager;
		static readonly object FLock = new object();

		public static TElCustomCryptoProviderManager DefaultCryptoProviderManager()
		{
			lock (FLock)
			{
				if (FDefaultManager == null)
				{
					FDefaultManager = new TElBuiltInCryptoProviderManager();
					SBUtils.__Global.RegisterGlobalObject(FDefaultManager);
				}
				return FDefaultManager;
			}
		}
	}
}
