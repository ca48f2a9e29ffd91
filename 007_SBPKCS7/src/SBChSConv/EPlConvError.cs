/*
 * Builds the exception thrown for an illegal character, with a message holding the charset's
 * GetDescription text and whether encoding or decoding failed.
 */
using System;
using System.Runtime.InteropServices;

namespace SBChSConv
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EPlConvError : System.Exception
	{
	    public EPlConvError( bool Encoding, SBChSConvBase.IPlCharset Charset, string ErrorMessage ) : base(string.Format(!System.Convert.ToBoolean(Encoding) ? "{0} decoding error: {1}" : "{0} ecoding error: {1}", (object)(Charset.GetDescription()), (object)(ErrorMessage)))
	    {
	    }

	}
	
}
