// Stand-in for the crypto library's SBX509.TElBaseCertStorage: the component base of the certificate storages.
using SBUtils;

namespace SBX509
{
	public abstract class TElBaseCertStorage : TSBControlBase
	{
	}
}
