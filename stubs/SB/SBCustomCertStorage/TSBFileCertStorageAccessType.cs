// Stand-in for the crypto library's TSBFileCertStorageAccessType: when TElFileCertStorage reads its file.
namespace SBCustomCertStorage
{
	public enum TSBFileCertStorageAccessType
	{
		csatImmediate, csatOnDemand
	}
}
