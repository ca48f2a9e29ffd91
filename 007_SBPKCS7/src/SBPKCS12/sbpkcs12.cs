/*
 * Holds the PKCS#12 error codes, key-derivation IDs and identifier buffers, plus helpers for
 * integers and PBE parameters. BufToInt and IntToBuf convert between int and big-endian byte
 * content. ProcessPBEAlgorithmParams and SavePBEAlgorithmParams read and build the
 * salt-and-iteration-count SEQUENCE with that integer form, so a saved pair parses back to the
 * same values. CompareLongIntMem compares integer contents that may differ by one leading zero
 * byte. RaisePKCS12Error turns a nonzero code into an EElPKCS12Error and returns quietly on zero.
 */
using System;
using System.Security.Cryptography;
using SBStrUtils;
using SBUtils;
using SBConstants;
using SBMath;
using SBASN1;
using SBASN1Tree;
using SBX509;
using SBPKCS7;
using SBSHA;
using SBRDN;
using SBPEM;
using SBPKCS8;

namespace SBPKCS12
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class __Global
	{
    	/// <summary>
    	/// Error codes run consecutively from 7937 to 7958; RaisePKCS12Error has a message for each
    	/// code up to 7956.
    	/// </summary>
    	public const int SB_PKCS12_ERROR_INVALID_ASN_DATA = 7937;
		public const int SB_PKCS12_ERROR_NO_DATA = 7938;
		public const int SB_PKCS12_ERROR_INVALID_DATA = 7939;
		public const int SB_PKCS12_ERROR_INVALID_VERSION = 7940;
		public const int SB_PKCS12_ERROR_INVALID_CONTENT = 7941;
		public const int SB_PKCS12_ERROR_INVALID_AUTHENTICATED_SAFE_DATA = 7942;
		public const int SB_PKCS12_ERROR_INVALID_MAC_DATA = 7943;
		public const int SB_PKCS12_ERROR_INVALID_SAFE_CONTENTS = 7944;
		public const int SB_PKCS12_ERROR_INVALID_SAFE_BAG = 7945;
		public const int SB_PKCS12_ERROR_INVALID_SHROUDED_KEY_BAG = 7946;
		public const int SB_PKCS12_ERROR_UNKNOWN_PBE_ALGORITHM = 7947;
		public const int SB_PKCS12_ERROR_INTERNAL_ERROR = 7948;
		public const int SB_PKCS12_ERROR_INVALID_PBE_ALGORITHM_PARAMS = 7949;
		public const int SB_PKCS12_ERROR_INVALID_CERT_BAG = 7950;
		public const int SB_PKCS12_ERROR_UNSUPPORTED_CERTIFICATE_TYPE = 7951;
		public const int SB_PKCS12_ERROR_INVALID_PRIVATE_KEY = 7952;
		public const int SB_PKCS12_ERROR_INVALID_MAC = 7953;
		public const int SB_PKCS12_ERROR_NO_CERTIFICATES = 7954;
		public const int SB_PKCS12_ERROR_INVALID_PASSWORD = 7955;
		public const int SB_PKCS12_ERROR_BUFFER_TOO_SMALL = 7956;
		public const int SB_PKCS12_ERROR_INVALID_CRL_BAG = 7957;
		public const int SB_PKCS12_ERROR_UNSUPPORTED_CRL_TYPE = 7958;

    	/// <summary>
    	/// These values 1, 2 and 3 match the PKCS#12 key-derivation ID bytes that choose between
    	/// key, IV and MAC material.
    	/// </summary>
    	internal const int SB_PKCS12_KEYDERIVATION_ID_KEY = 1;
		internal const int SB_PKCS12_KEYDERIVATION_ID_IV = 2;
		internal const int SB_PKCS12_KEYDERIVATION_ID_MAC = 3;

		internal static SBUtils.TBufferTypeConst SB_OID_KEY_BAG = (SBUtils.TBufferTypeConst) "\x2A\x86\x48\x86\xF7\x0D\x01\x0C\x0A\x01\x01";
		internal static SBUtils.TBufferTypeConst SB_OID_PKCS8_SHROUDED_KEY_BAG = (SBUtils.TBufferTypeConst) "\x2A\x86\x48\x86\xF7\x0D\x01\x0C\x0A\x01\x02";
		internal static SBUtils.TBufferTypeConst SB_OID_CERT_BAG = (SBUtils.TBufferTypeConst) "\x2A\x86\x48\x86\xF7\x0D\x01\x0C\x0A\x01\x03";
		internal static SBUtils.TBufferTypeConst SB_OID_CRL_BAG = (SBUtils.TBufferTypeConst) "\x2A\x86\x48\x86\xF7\x0D\x01\x0C\x0A\x01\x04";
		internal static SBUtils.TBufferTypeConst SB_OID_SECRET_BAG = (SBUtils.TBufferTypeConst) "\x2A\x86\x48\x86\xF7\x0D\x01\x0C\x0A\x01\x05";
		internal static SBUtils.TBufferTypeConst SB_OID_SAFE_CONTENTS_BAG = (SBUtils.TBufferTypeConst) "\x2A\x86\x48\x86\xF7\x0D\x01\x0C\x0A\x01\x06";
		internal static SBUtils.TBufferTypeConst SB_OID_LOCAL_KEY_ID = (SBUtils.TBufferTypeConst) "\x2A\x86\x48\x86\xF7\x0D\x01\x09\x15";
		internal static SBUtils.TBufferTypeConst SB_OID_CERT_TYPE_X509 = (SBUtils.TBufferTypeConst) "\x2A\x86\x48\x86\xF7\x0D\x01\x09\x16\x01";
		internal static SBUtils.TBufferTypeConst SB_OID_CRL_TYPE_X509 = (SBUtils.TBufferTypeConst) "\x2A\x86\x48\x86\xF7\x0D\x01\x09\x17\x01";

		public static int BufToInt(byte[] Buffer)
		{
			// A null buffer counts as empty and yields 0.
			int length = Buffer != null ? Buffer.Length : 0;
			int result = 0;
			// More than four bytes cannot fit an int, so such input gives 0 rather than a
			// truncated value.
			if (length > 4)
				return result;
			int multiplier = 1;
			// Reads the bytes as big-endian, from the last byte up: {0x01, 0x00} gives 0*1 + 1*256
			// = 256.
			for (int index = length - 1; index >= 0; index--)
			{
				result += Buffer[index] * multiplier;
				multiplier <<= 8;
			}
			return result;
		}


		public static byte[] IntToBuf(int Number)
		{
			byte[] buffer;
			int index;
			byte[] result = default(byte[]);
			// Zero still needs one content byte, so it encodes as {0x00}.
			if (Number == 0)
				result = SBUtils.__Global.GetByteArrayFromByte((byte) 0);
			else
			{
				// Five bytes leave room for four value bytes plus a zero pad byte; bytes fill from
				// the end backward.
				index = 5;
				buffer = new byte[index];
				while (Number > 0)
				{
					index--;
					buffer[index] = (byte)(Number & 0xFF);
					Number >>= 8;
				}
				// A top byte of 0x80 or more would read as negative in a signed encoding, so a
				// zero byte is put in front: 200 becomes {0x00, 0xC8}, while 256 stays {0x01,
				// 0x00}.
				if (buffer[index] >= 0x80)
				{
					index--;
					buffer[index] = 0;
				}
				// Copies only the used tail, from index to the end, so the result has no extra
				// leading zeros.
				SBUtils.__Global.SetLength(ref result, buffer.Length - index);
				SBUtils.__Global.Move(buffer, index, result, 0, result.Length);
			}
			return result;
		}


		public static void RaisePKCS12Error(int ErrorCode)
		{
			// Code 0 means success and returns; every other code throws, and codes without their
			// own case, such as the two CRL codes, get a message containing the number.
			switch (ErrorCode)
			{
				case SB_PKCS12_ERROR_INVALID_ASN_DATA:
					throw new EElPKCS12Error("Invalid ASN.1 sequence");
				case SB_PKCS12_ERROR_NO_DATA:
					throw new EElPKCS12Error("No data");
				case SB_PKCS12_ERROR_INVALID_DATA:
					throw new EElPKCS12Error("Invalid data");
				case SB_PKCS12_ERROR_INVALID_VERSION:
					throw new EElPKCS12Error("Invalid version");
				case SB_PKCS12_ERROR_INVALID_CONTENT:
					throw new EElPKCS12Error("Invalid content");
				case SB_PKCS12_ERROR_INVALID_AUTHENTICATED_SAFE_DATA:
					throw new EElPKCS12Error("Invalid authenticated safe data");
				case SB_PKCS12_ERROR_INVALID_MAC_DATA:
					throw new EElPKCS12Error("Invalid MAC data");
				case SB_PKCS12_ERROR_INVALID_SAFE_CONTENTS:
					throw new EElPKCS12Error("Invalid safe contents");
				case SB_PKCS12_ERROR_INVALID_SAFE_BAG:
					throw new EElPKCS12Error("Invalid safe bag");
				case SB_PKCS12_ERROR_INVALID_SHROUDED_KEY_BAG:
					throw new EElPKCS12Error("Shrowded key bag");
				case SB_PKCS12_ERROR_UNKNOWN_PBE_ALGORITHM:
					throw new EElPKCS12Error("invalid PBE algorithm");
				case SB_PKCS12_ERROR_INTERNAL_ERROR:
					throw new EElPKCS12Error("Internal error");
				case SB_PKCS12_ERROR_INVALID_PBE_ALGORITHM_PARAMS:
					throw new EElPKCS12Error("Invalid PBE algorithm");
				case SB_PKCS12_ERROR_INVALID_CERT_BAG:
					throw new EElPKCS12Error("Invalid certificate bag");
				case SB_PKCS12_ERROR_UNSUPPORTED_CERTIFICATE_TYPE:
					throw new EElPKCS12Error("Unsupported certificate type");
				case SB_PKCS12_ERROR_INVALID_PRIVATE_KEY:
					throw new EElPKCS12Error("Invalid private key");
				case SB_PKCS12_ERROR_INVALID_MAC:
					throw new EElPKCS12Error("Invalid MAC");
				case SB_PKCS12_ERROR_NO_CERTIFICATES:
					throw new EElPKCS12Error("No certificates found");
				case SB_PKCS12_ERROR_INVALID_PASSWORD:
					throw new EElPKCS12Error("Invalid password");
				case SB_PKCS12_ERROR_BUFFER_TOO_SMALL:
					throw new EElPKCS12Error("Buffer too small");
				default:
					throw new EElPKCS12Error("PKCS#12 error#" + ErrorCode.ToString());
				case 0:
					break;
			}
		}


		/// <summary>
		/// On any false return Salt and Iterations keep their previous values, so callers must
		/// check the result before using them.
		/// </summary>
		internal static bool ProcessPBEAlgorithmParams(byte[] Buffer, ref byte[] Salt, ref int Iterations)
		{
			SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if (!tag.LoadFromBuffer(Buffer))
					return false;
				// The buffer must hold exactly one top-level element, with no trailing data.
				if (tag.Count != 1)
					return false;
				// the parameters must be a SEQUENCE
				if (!tag.GetField(0).IsConstrained || tag.GetField(0).TagId != 0x30)
					return false;
				SBASN1Tree.TElASN1ConstrainedTag sequence = tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
				// Exactly two fields are required, so a SEQUENCE with extra or missing fields is
				// rejected.
				if (sequence.Count != 2)
					return false;
				// salt is an OCTET STRING, iteration count an INTEGER
				if (sequence.GetField(0).IsConstrained || sequence.GetField(0).TagId != 0x04
					|| sequence.GetField(1).IsConstrained || sequence.GetField(1).TagId != 0x02)
					return false;
				Salt = (sequence.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
				byte[] iterationsBuffer = (sequence.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
				// An iteration count longer than four bytes reads as 0 through BufToInt.
				Iterations = BufToInt(iterationsBuffer);
				return true;
			}
			finally 
			{
				// FreeAndNil takes an object by reference, so the tag goes through an object local
				// and the cleared value is copied back.
				object tagObject = tag;
				SBUtils.__Global.FreeAndNil(ref tagObject);
				tag = tagObject as SBASN1Tree.TElASN1ConstrainedTag;
			}
		}


		/// <summary>
		/// Fills the caller's Tag, which must be empty and which the caller keeps and frees, with
		/// SEQUENCE { OCTET STRING salt, INTEGER iterations }, the layout ProcessPBEAlgorithmParams
		/// accepts; it always returns true.
		/// </summary>
		internal static bool SavePBEAlgorithmParams(byte[] Salt, int Iterations, SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			Tag.TagId = 0x30;
			SBASN1Tree.TElASN1SimpleTag field = Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			field.TagId = 0x04;
			field.Content = SBUtils.__Global.CloneBuffer(Salt);
			field = Tag.GetField(Tag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			field.TagId = 0x02;
			// IntToBuf adds a zero pad when needed, which BufToInt reads back to the same value.
			field.Content = IntToBuf(Iterations);
			return true;
		}


		/// <summary>
		/// Treats the buffers as integer contents that are equal if they differ only by one leading
		/// zero byte, for example {0x00, 0xC8} and {0xC8}.
		/// </summary>
		internal static bool CompareLongIntMem(byte[] Buffer1, byte[] Buffer2)
		{
			bool result = false;
			int length1 = Buffer1 != null ? Buffer1.Length : 0;
			int length2 = Buffer2 != null ? Buffer2.Length : 0;
			// Lengths that differ by two or more can never match, so the method returns false
			// before comparing any bytes.
			if (length1 != length2 && length1 + 1 != length2 && length1 - 1 != length2)
				return result;
			if (length1 == length2)
				result = SBUtils.__Global.CompareMem(Buffer1, 0, Buffer2, 0);
			else if (length1 + 1 == length2)
				result = Buffer2[0] == 0 && SBUtils.__Global.CompareMem(Buffer1, 0, Buffer2, 1);
			else if (length1 - 1 == length2)
				result = Buffer1[0] == 0 && SBUtils.__Global.CompareMem(Buffer1, 1, Buffer2, 0);
			return result;
		}

	}

	/// <summary>
	/// Adds no members; it exposes the same static constants and helpers under the name Unit.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class Unit : __Global
	{
	}
}
