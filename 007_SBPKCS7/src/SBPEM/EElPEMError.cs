/*
 * Exception type for PEM errors; each constructor only forwards the message, and optionally the
 * code, the insert-code flag and Fake, to EZalreNoError.
 */
using SBUtils;

namespace SBPEM
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class EElPEMError : SBUtils.EZalreNoError { 

		public EElPEMError(string Message) : base(Message)
		{
		}


		public EElPEMError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}


		public EElPEMError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}
}
