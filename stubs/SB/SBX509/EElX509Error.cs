// Stand-in for the crypto library's SBX509.EElX509Error: the error of certificate and key file operations.
using System.Runtime.InteropServices;
using SBUtils;

namespace SBX509
{
	public class EElX509Error : EElCertificateError
	{
		public EElX509Error(string Message, int Code, [DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake)
		{
		}
	}
}
