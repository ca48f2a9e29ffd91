// Stands in for SBX509.TElX509Certificate as far as the HTTPS client needs it (the server certificate it hands to
// OnCertificateValidate); the rest of the class belongs to the certificates stand-in.
using System;

namespace SBX509
{
	public partial class TElX509Certificate
	{
		private byte[] FDER;

		public void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
		{
			FDER = new byte[Size];
			Array.Copy(Buffer, StartIndex, FDER, 0, Size);
		}
	}
}
