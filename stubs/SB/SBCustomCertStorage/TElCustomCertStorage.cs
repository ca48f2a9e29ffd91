// Stand-in for the members of the crypto library's certificate storages that their files use and do not hold:
// the certificate list of the memory and file storages, the chain helper, the owner-less constructors.
using SBUtils;
using SBX509;

namespace SBCustomCertStorage
{
	public abstract partial class TElCustomCertStorage
	{
		protected internal TSBDisposableObjectList FCertificateList;

		protected void AddToChain(TElX509CertificateChain Chain, TElX509Certificate Certificate)
		{
			Chain.DoAdd(Certificate);
		}
	}

	public partial class TElMemoryCertStorage
	{
		public TElMemoryCertStorage() : this((Component)null)
		{
		}
	}

	public partial class TElFileCertStorage
	{
		public TElFileCertStorage() : this((Component)null)
		{
		}
	}
}
