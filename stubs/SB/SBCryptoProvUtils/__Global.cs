// Stand-in for the crypto library's SBCryptoProvUtils unit: property buffers and operation classes of the providers.
using System;
using SBUtils;

namespace SBCryptoProvUtils
{
	public partial class __Global
	{
		/// <summary>An integer property as 4 big-endian bytes.</summary>
		public static byte[] GetBufferFromInteger(int Value)
		{
			return SBUtils.__Global.GetByteArrayFromDWordBE((uint)Value);
		}

		/// <summary>Reads an integer property of up to 4 big-endian bytes; Default when the buffer is empty.</summary>
		public static int GetIntegerPropFromBuffer(byte[] Value, int Default)
		{
			if (Value == null || Value.Length == 0) return Default;
			int r = 0;
			for (int i = Math.Max(0, Value.Length - 4); i < Value.Length; i++) r = (r << 8) | Value[i];
			return r;
		}

		public static byte[] GetBufferFromBool(bool Value) { return new byte[] { (byte)(Value ? 1 : 0) }; }

		public static bool GetBoolFromBuffer(byte[] Value, bool Default)
		{
			if (Value == null || Value.Length == 0) return Default;
			return Value[0] != 0;
		}

		// operation codes of the providers: 1 sign, 2 verify, 3 derive, 5 agree, 7 hash, 9 decrypt key,
		// 11 create key, 12 generate random
		public static bool IsAlgorithmIndependentOperation(int Operation) { return Operation == 12; }

		public static bool IsKeyDrivenOperation(int Operation)
		{
			return Operation != 7 && Operation != 11 && Operation != 12;
		}

		/// <summary>Operations that need the secret half of a key: sign, derive, decrypt, agree, decrypt key.</summary>
		public static bool IsSecretKeyOperation(int Operation)
		{
			return Operation == 1 || Operation == 3 || Operation == 4 || Operation == 5 || Operation == 9;
		}

		/// <summary>
		/// Reads the IV of a CBC cipher from its DER parameters (an OCTET STRING); Mode becomes CBC (2).
		/// </summary>
		public static bool ExtractSymmetricCipherParams(byte[] AlgOID, byte[] AlgParams, ref int Mode, ref byte[] IV)
		{
			if (AlgParams == null || AlgParams.Length < 2 || AlgParams[0] != 4 || AlgParams[1] >= 0x80 || AlgParams.Length < 2 + AlgParams[1])
				return false;
			IV = SBUtils.__Global.Copy(AlgParams, 2, AlgParams[1]);
			Mode = 2;
			return true;
		}
	}
}
