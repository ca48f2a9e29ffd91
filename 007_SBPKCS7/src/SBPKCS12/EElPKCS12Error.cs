namespace SBPKCS12
{
	using System.Runtime.InteropServices;
	using SBUtils;

	#if !LITE

	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElPKCS12Error: SBUtils.EZalreNoError
	{
		public EElPKCS12Error(string Message): base(Message)
		{
		}

        public EElPKCS12Error(string Message, int Code, [DefaultParameterValue(0)] int Fake): base(Message, Code, Fake)
		{
		}

        public EElPKCS12Error(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake): base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}

	}

	#endif
}
