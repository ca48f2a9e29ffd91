/*
 * Declares enums for the kind of message signature and the stage of a sign operation.
 */
using System.Collections;

using SBUtils;
using SBConstants;


namespace SBMessages
{
	public enum TSBMessageSignatureType
	{
		mstPublicKey, mstMAC
	}
	
	public enum TSBSignOperationType
	{
		sotGeneric, sotAsyncPrepare, sotAsyncComplete
	}
}
