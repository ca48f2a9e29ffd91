/*
 * Declares socket and SOCKS callbacks that pass request details in and let the handler abort,
 * choose, accept or allow through ref parameters.
 */
using SBUtils;
using SBConstants;


namespace SBSocket
{	
	public delegate void TElSocketSecondaryEvent(object Sender, TElSocket Socket, int State, ref bool AbortConnect);
	
	/// <summary>
	/// The handler picks one of the offered AuthMethods values through AuthMethod, or sets Cancel.
	/// </summary>
	public delegate void TSBSocksAuthMethodChooseEvent(object Sender, int[] AuthMethods, ref int AuthMethod, ref bool Cancel);
	
	public delegate void TSBSocksAuthPasswordEvent(object Sender, string Username, string Password, ref bool Accept);
	
	public delegate void TSBSocksConnectEvent(object Sender, string DestHost, int DestPort, ref bool Allow);
}
