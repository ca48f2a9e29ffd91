/*
 * Public face of the PBE object. Encrypt and Decrypt check the license, answer size queries, and
 * route to the PBES1 or PBES2 worker according to the scheme table entry at FIndex. Static helpers
 * look up OIDs and algorithm constants in the parallel supported tables. The properties return
 * state set by the constructor.
 */
using System;
using SBUtils;
using SBConstants;
using SBASN1Tree;
namespace SBPKCS5
{
	public partial class TElPKCS5PBE : TSBDisposableBase
	{
		public void Decrypt(byte[] InBuffer, int InStartIndex, int InCount,
			byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			SBUtils.__Global.CheckLicenseKey();

			// An OutCount of 0 is a size query: nothing is decrypted, and the input length is
			// returned as the output size to allocate.
			if (OutCount == 0)
			{
				OutCount = InCount;
			}
			else
			if (__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex] == (int)(TSB_PKCS5_ENCRYPTION_SCHEME.esPBES1))
				DecryptPBES1(InBuffer, InStartIndex, InCount, OutBuffer, OutStartIndex, ref OutCount, Password);
			else
			if (__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex] == (int)(TSB_PKCS5_ENCRYPTION_SCHEME.esPBES2))
				DecryptPBES2(InBuffer, InStartIndex, InCount, OutBuffer, OutStartIndex, ref OutCount, Password);
			else
				throw new EElPKCS5UnsupportedError("Unsupported algorithm: " + SBUtils.__Global.IntToStr(__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex]));
		}

		public void Encrypt(byte[] InBuffer, int InStartIndex, int InCount,
			byte[] OutBuffer, int OutStartIndex, ref int OutCount, string Password)
		{
			SBUtils.__Global.CheckLicenseKey();

			// As with Decrypt, an OutCount of 0 only asks for the size. The answer adds 32 bytes
			// of headroom to the input length, so 100 input bytes report 132.
			if (OutCount == 0)
			{
				OutCount = InCount + 32;
			}
			else
			if (__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex] == (int)(TSB_PKCS5_ENCRYPTION_SCHEME.esPBES1))
				EncryptPBES1(InBuffer, InStartIndex, InCount, OutBuffer, OutStartIndex, ref OutCount, Password);
			else
			if (__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex] == (int)(TSB_PKCS5_ENCRYPTION_SCHEME.esPBES2))
				EncryptPBES2(InBuffer, InStartIndex, InCount, OutBuffer, OutStartIndex, ref OutCount, Password);
			else
				throw new EElPKCS5UnsupportedError("Unsupported algorithm: " + SBUtils.__Global.IntToStr(__Global.SB_PKCS5_PBES_FUNCTIONS[FIndex]));
		}

		public static bool IsAlgorithmSupported(int Alg)
		{
			// Only the first SB_PKCS5_SUPPORTED_COUNT entries are scanned. The algorithm table and
			// the OID table are read at the same index.
			for (int i = 0; i < __Global.SB_PKCS5_SUPPORTED_COUNT; i++)
				if (Alg == __Global.SB_PKCS5_SUPPORTED_ALGs[i])
					return true;

			return false;
		}

		public static bool IsAlgorithmSupported(byte[] OID)
		{
			for (int i = 0; i < __Global.SB_PKCS5_SUPPORTED_COUNT; i++)
				if (SBUtils.__Global.CompareContent(OID, __Global.SB_PKCS5_SUPPORTED_OIDs[i]))
					return true;

			return false;
		}

		public static int GetAlgorithmByOID(byte[] OID)
		{
			for (int i = 0; i < __Global.SB_PKCS5_SUPPORTED_COUNT; i++)
				if (SBUtils.__Global.CompareContent(OID, __Global.SB_PKCS5_SUPPORTED_OIDs[i]))
					return __Global.SB_PKCS5_SUPPORTED_ALGs[i];

			// When no OID matches, the result is SB_ALGORITHM_UNKNOWN rather than an exception.
			return SBConstants.__Global.SB_ALGORITHM_UNKNOWN;
		}

		public int Algorithm
		{
			get
			{
				return FAlgorithm;
			}
		}
        
		public TSBPKCS5Version Version
		{
			get
			{
				return FVersion;
			}
		}

		public byte[] EncryptionAlgorithmOID
		{
			get
			{
				return FEncryptionAlgorithm;
			}
		}
        
		public byte[] EncryptionAlgorithmParams
		{
			get
			{
				return FEncryptionAlgorithmParams;
			}
		}
	}
}
