using System.Collections;

using SBUtils;
using SBConstants;


namespace SBMessages
{
	public delegate void TSBCertIDsEvent(object Sender, SBUtils.ArrayList CertIDs);
	
	public enum TSBMessageSignatureType
	{
		mstPublicKey, mstMAC
	}
	
	public enum TSBSignOperationType
	{
		sotGeneric, sotAsyncPrepare, sotAsyncComplete
	}
}
