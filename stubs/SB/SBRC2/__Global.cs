// Stands in for the crypto library's RC2 unit (SBRC2): BouncyCastle's RC2Engine, and the RC2-CBC ASN.1 parameters.
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using SBBlockCipher;

namespace SBRC2
{
	public class __Global
	{
		// RFC 2268: the version field of RC2-CBC parameters encodes the effective key bits.
		static readonly int[] Versions = { 160, 40, 120, 64, 58, 128 };

		/// <summary>The 64-word table holds the key bytes; the engines bound to it do the rounds.</summary>
		public static void ExpandKey(byte[] Key, out ushort[] ExpandedKey)
		{
			ExpandedKey = new ushort[64];
			for (int i = 0; i < Key.Length && i < 128; i++)
				ExpandedKey[i >> 1] |= (ushort)(Key[i] << ((i & 1) * 8));
			TElBlockEngines.Bind(ExpandedKey, () => new RC2Engine(), new KeyParameter(Key));
		}

		public static void Encrypt(ref uint B0, ref uint B1, ushort[] ExpandedKey)
		{
			TElBlockEngines.Run8(TElBlockEngines.Get(ExpandedKey, true), ref B0, ref B1);
		}

		public static void Decrypt(ref uint B0, ref uint B1, ushort[] ExpandedKey)
		{
			TElBlockEngines.Run8(TElBlockEngines.Get(ExpandedKey, false), ref B0, ref B1);
		}

		/// <summary>Reads RC2CBCParameter ::= SEQUENCE { version INTEGER OPTIONAL, iv OCTET STRING }; KeyLength is in bits.</summary>
		public static bool ParseASN1Params(byte[] Params, ref byte[] IV, ref int KeyLength)
		{
			try
			{
				Asn1Sequence seq = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(Params));
				int i = 0;
				KeyLength = 32;
				if (seq[0] is DerInteger)
				{
					int v = DerInteger.GetInstance(seq[i++]).IntValueExact;
					int j = System.Array.IndexOf(Versions, v);
					KeyLength = v < 256 ? (j >= 0 && (j & 1) == 0 ? Versions[j + 1] : -1) : v;
					if (KeyLength < 0)
						return false;
				}
				IV = Asn1OctetString.GetInstance(seq[i]).GetOctets();
				return true;
			}
			catch (System.Exception)
			{
				return false;
			}
		}

		public static void WriteASN1Params(byte[] IV, int KeyBits, ref byte[] Params)
		{
			int j = System.Array.IndexOf(Versions, KeyBits);
			int v = KeyBits >= 256 ? KeyBits : (j > 0 && (j & 1) == 1 ? Versions[j - 1] : KeyBits);
			Params = new DerSequence(DerInteger.ValueOf(v), new DerOctetString(IV ?? new byte[0])).GetEncoded();
		}
	}
}
