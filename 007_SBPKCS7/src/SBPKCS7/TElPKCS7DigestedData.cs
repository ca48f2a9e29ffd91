/*
 * Plain holder for a digested-data structure: version, digest algorithm and its parameters, the
 * content and its digest. Every property reads or writes its field directly with no checks or
 * computation, and the empty constructor leaves the arrays null and the version 0.
 */
using System;


namespace SBPKCS7
{

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TElPKCS7DigestedData
	{
		internal int FVersion;
		
		internal byte[] FDigestAlgorithm;
		
		internal byte[] FDigestAlgorithmParams;
		
		internal byte[] FContent;
		
		internal byte[] FDigest;
		
		public TElPKCS7DigestedData()
		{
		}
		
		public byte[] DigestAlgorithm
		{
			get
			{
				return FDigestAlgorithm;
			}
			
			set
			{
				FDigestAlgorithm = value;
			}
		}
		
		public byte[] DigestAlgorithmParams
		{
			get
			{
				return FDigestAlgorithmParams;
			}
			
			set
			{
				FDigestAlgorithmParams = value;
			}
		}
		
		public byte[] Content
		{
			get
			{
				return FContent;
			}
			
			set
			{
				FContent = value;
			}
		}
		
		public byte[] Digest
		{
			get
			{
				return FDigest;
			}
			
			set
			{
				FDigest = value;
			}
		}
		
		public int Version
		{
			get
			{
				return FVersion;
			}
			
			set
			{
				FVersion = value;
			}
		}
	}
}
