/*
 * Converts binary data to and from PEM text blocks: a BEGIN line with a label, optional Proc-Type
 * and DEK-Info headers, a base64 body and an END line. EncodeEx can encrypt the data first, using
 * a random IV and a key that DeriveKey builds from the passphrase and that IV, and it writes the
 * cipher name and hex IV into the DEK-Info header. Decode reads these back, rebuilds the same key,
 * decrypts, and in CBC mode strips the padding itself. Both use a size-query protocol through
 * OutSize, which TElPEMProcessor handles by calling each routine twice, first to learn the needed
 * size. The IsBase64 and IsPEMSequence helpers only check the shape of a buffer, and RaisePEMError
 * turns Decode's error codes into exceptions.
 */
namespace SBPEM;

#region Imports

using System;
using SBUtils;
using SBCryptoProv;
using SBHashFunction;
using SBSymmetricCrypto;
using static SBUtils.__Global;
#endregion

public partial class __Global {

/// <summary>
/// Return codes of Decode; RaisePEMError turns the four nonzero ones into exceptions.
/// </summary>
public const int PEM_DECODE_RESULT_OK = 0;
public const int PEM_DECODE_RESULT_INVALID_FORMAT = 7425;
public const int PEM_DECODE_RESULT_INVALID_PASSPHRASE = 7426;
public const int PEM_DECODE_RESULT_NOT_ENOUGH_SPACE = 7427;
public const int PEM_DECODE_RESULT_UNKNOWN_CIPHER = 7428;

/// <summary>
/// Algorithm identifiers passed to the symmetric factory; IDENTITY makes EncodeEx skip encryption
/// entirely.
/// </summary>
internal const int SB_SYMMETRIC_ALGORITHMS__ALGORITHM_DES_CBC = 28674;
internal const int SB_SYMMETRIC_ALGORITHMS__ALGORITHM_3DES_EDE3_CBC = 28675;
internal const int SB_SYMMETRIC_ALGORITHMS__ALGORITHM_AES_128_CBC = 28677;
internal const int SB_SYMMETRIC_ALGORITHMS__ALGORITHM_AES_192_CBC = 28678;
internal const int SB_SYMMETRIC_ALGORITHMS__ALGORITHM_AES_256_CBC = 28679;
internal const int SB_SYMMETRIC_ALGORITHMS__ALGORITHM_IDENTITY = 28682;
internal const int SB_DIGEST_ALGORITHM_MD5 = 28930;

/// <summary>
/// Result codes of Base64Decode, which Decode maps onto the PEM codes above.
/// </summary>
private const int SB_BINARY_CONVERT_RESULT_OK = 0;
private const int SB_BINARY_CONVERT_RESULT_INVALID_FORMAT = 1;
private const int SB_BINARY_CONVERT_RESULT_NOT_ENOUGH_SPACE = 3;

/// <summary>
/// Chooses 3DES when Encrypt is set and no encryption otherwise, and passes everything else to
/// EncodeEx unchanged.
/// </summary>
public static bool Encode(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, string Header, bool Encrypt, string PassPhrase)
{
	int Algorithm;
	if (Encrypt)
		Algorithm = SB_SYMMETRIC_ALGORITHMS__ALGORITHM_3DES_EDE3_CBC;
	else
		Algorithm = SB_SYMMETRIC_ALGORITHMS__ALGORITHM_IDENTITY;
	return EncodeEx(InBuffer, ref OutBuffer, ref OutSize, Header, Algorithm, PassPhrase);
}

/// <summary>
/// Fixes the mode to CBC.
/// </summary>
public static bool EncodeEx(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, string Header, int EncryptionAlgorithm, string PassPhrase) {
	return EncodeEx(InBuffer, ref OutBuffer, ref OutSize, Header, EncryptionAlgorithm, TSBSymmetricCryptoMode.cmCBC, PassPhrase);
}

/// <summary>
/// Builds the PEM text in OutBuffer, with OutSize as both input and output. If OutSize is -1, the
/// method allocates OutBuffer itself. If OutSize is below the needed size, it returns false and
/// sets OutSize to the required length. Otherwise OutBuffer must already hold the result. An
/// unsupported algorithm and mode pair, or a failing factory, gives false with OutSize 0.
/// </summary>
public static bool EncodeEx(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, string Header,
	int EncryptionAlgorithm, TSBSymmetricCryptoMode EncryptionMode, string PassPhrase)
{
	byte[] HeaderBuffer = default, InBase64 = default, IV = default;
	string CipherText = default;
	byte[] HeaderB, FooterB, EncHdr;
	TElSymmetricCrypto Symmetric;
	TElSymmetricKeyMaterial DESKey;
	TElSymmetricCryptoFactory Factory;
	byte[] Key;
	int i, Len, OldLen;
	bool Result = false;
	Key = EmptyArray;
	try
	{
		// Only CBC with DES, 3DES or AES-128/192/256, and CFB8 with 3DES, have a DEK-Info name.
		// Any other pair returns false before any object is created.
		if (EncryptionAlgorithm != SB_SYMMETRIC_ALGORITHMS__ALGORITHM_IDENTITY)
		{
			if (EncryptionMode == TSBSymmetricCryptoMode.cmCBC)
				if (EncryptionAlgorithm == SB_SYMMETRIC_ALGORITHMS__ALGORITHM_DES_CBC)
					CipherText = "DEK-Info: DES-CBC,";
				else if (EncryptionAlgorithm == SB_SYMMETRIC_ALGORITHMS__ALGORITHM_3DES_EDE3_CBC)
					CipherText = "DEK-Info: DES-EDE3-CBC,";
				else if (EncryptionAlgorithm == SB_SYMMETRIC_ALGORITHMS__ALGORITHM_AES_128_CBC)
					CipherText = "DEK-Info: AES-128-CBC,";
				else if (EncryptionAlgorithm == SB_SYMMETRIC_ALGORITHMS__ALGORITHM_AES_192_CBC)
					CipherText = "DEK-Info: AES-192-CBC,";
				else if (EncryptionAlgorithm == SB_SYMMETRIC_ALGORITHMS__ALGORITHM_AES_256_CBC)
					CipherText = "DEK-Info: AES-256-CBC,";
				else
				{
					OutSize = 0;
					return Result;
				}
			else if (EncryptionMode == TSBSymmetricCryptoMode.cmCFB8)
			{
				if (EncryptionAlgorithm == SB_SYMMETRIC_ALGORITHMS__ALGORITHM_3DES_EDE3_CBC)
					CipherText = "DEK-Info: DES-EDE3-CFB,";
				else
				{
					OutSize = 0;
					return Result;
				}
			}
			else
			{
				OutSize = 0;
				return Result;
			}

			// The factory is released in finally whether CreateInstance succeeds or throws; the
			// cipher it created outlives it and is freed separately below.
			Factory = new TElSymmetricCryptoFactory();
			try
			{
					try
					{
						Symmetric = Factory.CreateInstance(EncryptionAlgorithm, EncryptionMode);
					}
					catch
					{
						OutSize = 0;
						return Result;
					}
			}
			finally
			{
				object ObjectParam;
				ObjectParam = Factory;
				FreeAndNil(ref ObjectParam);
				Factory = ObjectParam as TElSymmetricCryptoFactory;
			}

			// The IV is random and one block long. It also serves as the salt for DeriveKey, so
			// Decode can rebuild the same key from the hex IV in the header.
			SetLength(ref IV, Symmetric.BlockSize);
			SBRndGenerate(IV, 0, (IV != null) ? IV.Length : 0);
			Key = DeriveKey(BytesOfString(PassPhrase), IV, Symmetric.KeySize);
			DESKey = new TElSymmetricKeyMaterial(null);
			DESKey.Key = Key;
			DESKey.IV = IV;
			Symmetric.KeyMaterial = DESKey;
			// CBC output gets PKCS#5 padding here, which Decode removes by hand after decrypting
			// without padding; CFB8 needs no padding.
			if (EncryptionMode == TSBSymmetricCryptoMode.cmCBC)
				Symmetric.Padding = TSBSymmetricCipherPadding.cpPKCS5;
			else
				Symmetric.Padding = TSBSymmetricCipherPadding.cpNone;
			try
			{
				// The first Encrypt call, with an empty target and OldLen 0, only yields the
				// output length. The array is sized to that length, and the second call does the
				// real encryption.
				OldLen = 0;
				Symmetric.Encrypt(InBuffer, 0, (InBuffer != null) ? InBuffer.Length : 0, ref InBase64, 0, ref OldLen);
				SetLength(ref InBase64, OldLen);
				Symmetric.Encrypt(InBuffer, 0, (InBuffer != null) ? InBuffer.Length : 0, ref InBase64, 0, ref OldLen);
				SetLength(ref InBase64, OldLen);
			}
			finally
			{
				object ObjectParam;
				ObjectParam = Symmetric;
				FreeAndNil(ref ObjectParam);
				Symmetric = ObjectParam as TElSymmetricCrypto;
				ObjectParam = DESKey;
				FreeAndNil(ref ObjectParam);
				DESKey = ObjectParam as TElSymmetricKeyMaterial;
			}

			// The header block is the Proc-Type line, then DEK-Info with the cipher name and the
			// IV as uppercase hex (16 characters for the 8-byte 3DES block). It ends with CR LF
			// twice, leaving a blank line before the body; 0xD0A as a big-endian word yields the
			// bytes CR, LF.
			EncHdr = BytesOfString("Proc-Type: 4,ENCRYPTED\r\n");
			EncHdr = SBConcatBuffers(EncHdr, BytesOfString(CipherText));
			for (i = 0; i <= ((IV != null) ? IV.Length : 0) - 1; i++)
			{
				EncHdr = SBConcatBuffers(EncHdr, BytesOfString(IV[i].ToString("X2")));
			}

			EncHdr = SBConcatBuffers(EncHdr, GetByteArrayFromWordBE(0xD0A));
			EncHdr = SBConcatBuffers(EncHdr, GetByteArrayFromWordBE(0xD0A));
		}
		else
		{
			// Without encryption the input is copied as is and no header block is added.
			SetLength(ref InBase64, (InBuffer != null) ? InBuffer.Length : 0);
			Move(InBuffer, 0, InBase64, 0, (InBase64 != null) ? InBase64.Length : 0);
			EncHdr = EmptyBuffer;
		}

		// Base64 uses the same two-pass pattern: the first call with Len 0 gets the length, and
		// the second fills the sized buffer.
		Len = 0;
		SBEncoding.__Global.Base64Encode(InBase64, ref HeaderBuffer, ref Len, true);
		SetLength(ref HeaderBuffer, Len);
		if (!SBEncoding.__Global.Base64Encode(InBase64, ref HeaderBuffer, ref Len, true))
		{
			return Result;
		}
		SetLength(ref HeaderBuffer, Len);
		// The layout is BeginLine, label, FiveHyphens, CRLF, header block, base64 text, then CRLF,
		// EndLine, label, FiveHyphens, CRLF.
		HeaderB = SBConcatBuffers(BeginLine, BytesOfString(Header));
		HeaderB = SBConcatBuffers(HeaderB, FiveHyphens);
		HeaderB = SBConcatBuffers(HeaderB, CRLFByteArray);
		HeaderB = SBConcatBuffers(HeaderB, EncHdr);
		FooterB = SBConcatBuffers(CRLFByteArray, EndLine);
		FooterB = SBConcatBuffers(FooterB, BytesOfString(Header));
		FooterB = SBConcatBuffers(FooterB, FiveHyphens);
		FooterB = SBConcatBuffers(FooterB, CRLFByteArray);
		// Len becomes the total output size. For example, a 60-byte header part and a 30-byte
		// footer around 200 base64 bytes give 290.
		Len = ((HeaderB != null) ? HeaderB.Length : 0) + ((FooterB != null) ? FooterB.Length : 0) +
			Len;
		// A too-small OutSize reports the needed size and writes nothing; PEMEncode relies on this
		// by passing OutSize 0.
		if ((OutSize < Len) && (OutSize != -1))
		{
			OutSize = Len;
			return Result;
		}

		if (OutSize == -1)
			OutBuffer = new byte[Len];
		Move(HeaderB, 0, OutBuffer, 0, (HeaderB != null) ? HeaderB.Length : 0);
		Move(HeaderBuffer, 0, OutBuffer, ((HeaderB != null) ? HeaderB.Length : 0),
			(HeaderBuffer != null) ? HeaderBuffer.Length : 0);
		Move(FooterB, 0, OutBuffer, ((((HeaderB != null) ? HeaderB.Length : 0) + ((HeaderBuffer !=
			null) ? HeaderBuffer.Length : 0))), (FooterB != null) ? FooterB.Length : 0);
		OutSize = Len;
		Result = true;
	}
	finally
	{
		HeaderBuffer = null;
		InBase64 = null;
		Key = null;
		IV = null;
	}

	return Result;
}

/// <summary>
/// Parses a PEM block from InBuffer into OutBuffer and returns a PEM_DECODE_RESULT code, with
/// Header receiving the label from the BEGIN line. On entry OutSize is the caller's capacity; on
/// success it is the decoded length. A block counts as encrypted when the line after BEGIN starts
/// with Proc-Type.
/// </summary>
public static int Decode(byte[] InBuffer, ref byte[] OutBuffer, string PassPhrase, ref int OutSize,
	ref string Header) {
	byte[] Key = default, NewIV = default, Body = default;
	byte[] Data, Hdr, NewHdr, HdrIV, IV;
	int HeaderStart, HeaderEnd, BeginPos, EndPos, NLStrat;
	TElSymmetricCrypto Symmetric;
	TElSymmetricCryptoFactory Factory;
	TElSymmetricKeyMaterial DESKey;
	int Len;
	int OutLen, LineDelim;
	TSBSymmetricCryptoMode CryptoMode;
	int InLen, Res;
	try
	{
		Res = 0;
		InLen = (InBuffer != null) ? InBuffer.Length : 0;
		// Works on a copy, HdrIV, which is later cut down to the text after the first line.
		HdrIV = new byte[InLen];
		Move(InBuffer, 0, HdrIV, 0, InLen);
		// This check finds BeginLine anywhere in the buffer, but the label below is cut as if
		// BeginLine starts at offset 0.
		if (SBPos(BeginLine, HdrIV, 0) < 0)
		{
			Res = PEM_DECODE_RESULT_INVALID_FORMAT;
			return Res;
		}

		// Finds the end of the first line under three conventions: CR CR LF, CR LF and LF. Missing
		// ones become Int32.MaxValue so Min picks the earliest real one, and LineDelim records how
		// many bytes to skip. Example: a first CR LF at 30 with no CR CR LF gives HeaderStart 30
		// and LineDelim 2, since the lone LF at 31 comes later.
		BeginPos = SBPos(CRCRLFByteArray, HdrIV, 0);
		NLStrat = SBPos(CRLFByteArray, HdrIV, 0);
		EndPos = SBPos(LFByteArray, HdrIV, 0);
		if (BeginPos < 0)
			BeginPos = Int32.MaxValue;
		if (NLStrat < 0)
			NLStrat = Int32.MaxValue;
		if (EndPos < 0)
			EndPos = Int32.MaxValue;
		HeaderStart = (int)(Math.Min(Math.Min((long)BeginPos, (long)NLStrat), (long)EndPos));
		if (HeaderStart == BeginPos)
			LineDelim = 3;
		else if (HeaderStart == NLStrat)
			LineDelim = 2;
		else
			LineDelim = 1;
		// With no line break at all there is no body to decode.
		if (HeaderStart == Int32.MaxValue)
		{
			Res = PEM_DECODE_RESULT_INVALID_FORMAT;
			OutSize = 0;
			return Res;
		}

		// The label is the bytes between BeginLine and the hyphens ending the first line, read as
		// UTF-8.
		Hdr = Copy(HdrIV, (BeginLine != null) ? BeginLine.Length : 0, (HeaderStart - 
			((FiveHyphens != null) ? FiveHyphens.Length : 0)) - ((BeginLine != null) ? BeginLine.Length :
			0));
		Header = System.Text.Encoding.UTF8.GetString(Hdr, 0, (Hdr != null) ? Hdr.Length : 0);
		HdrIV = Copy(HdrIV, HeaderStart + LineDelim, (HdrIV != null) ? HdrIV.Length : 0);
		if (SBPos(BytesOfString("Proc-Type"), HdrIV, 0) == 0)
		{
			// The header block ends at the first blank line, tried as two CR CR LF, then LF LF,
			// then two CR LF.
			HeaderEnd = SBPos(CRCRLFCRCRLFByteArray, HdrIV, 0);
			if (HeaderEnd == -1)
			{
				HeaderEnd = SBPos(LFLFByteArray, HdrIV, 0);
				if (HeaderEnd == -1)
					HeaderEnd = SBPos(CRLFCRLFByteArray, HdrIV, 0);
			}

			Data = Copy(HdrIV, 0, HeaderEnd);
			// Drops leading lines until DEK-Info: starts the data. If it never appears the loop
			// stops and the check below fails.
			while (true)
			{
				if (SBPos(BytesOfString("DEK-Info:"), Data, 0) > 0)
				{
					BeginPos = SBPos(LFByteArray, Data, 0);
					Data = Copy(Data, BeginPos + 1, (Data != null) ? Data.Length : 0);
				}
				else
				{
					break;
				}
			}

			if (SBPos(BytesOfString("DEK-Info:"), Data, 0) != 0)
			{
				Res = PEM_DECODE_RESULT_INVALID_FORMAT;
				return Res;
			}

			// Keeps only the DEK-Info line, skips past its first space and reads the cipher name
			// up to the comma; what follows the comma is the hex IV.
			BeginPos = SBPos(LFByteArray, Data, 0);
			if (BeginPos >= 0)
				Data = Copy(Data, 0, BeginPos);
			BeginPos = SBPos(SpaceByteArray, Data, 0);
			Data = Copy(Data, BeginPos + 1, (Data != null) ? Data.Length : 0);
			EndPos = SBPos(ComaByteArray, Data, 0);
			NewHdr = Copy(Data, 0, EndPos);
			// Len holds the algorithm identifier here, not a length. DES-EDE3-CFB maps to the 3DES
			// identifier with CFB8 mode, matching what EncodeEx writes.
			CryptoMode = TSBSymmetricCryptoMode.cmCBC;
			if (CompareAnsiStr(BytesOfString("DES-CBC"), NewHdr))
				Len = SB_SYMMETRIC_ALGORITHMS__ALGORITHM_DES_CBC;
			else if (CompareAnsiStr(BytesOfString("DES-EDE3-CBC"), NewHdr))
				Len = SB_SYMMETRIC_ALGORITHMS__ALGORITHM_3DES_EDE3_CBC;
			else if (CompareAnsiStr(BytesOfString("DES-EDE3-CFB"), NewHdr))
			{
				Len = SB_SYMMETRIC_ALGORITHMS__ALGORITHM_3DES_EDE3_CBC;
				CryptoMode = TSBSymmetricCryptoMode.cmCFB8;
			}
			else if (CompareAnsiStr(BytesOfString("AES-128-CBC"), NewHdr))
				Len = SB_SYMMETRIC_ALGORITHMS__ALGORITHM_AES_128_CBC;
			else if (CompareAnsiStr(BytesOfString("AES-192-CBC"), NewHdr))
				Len = SB_SYMMETRIC_ALGORITHMS__ALGORITHM_AES_192_CBC;
			else if (CompareAnsiStr(BytesOfString("AES-256-CBC"), NewHdr))
				Len = SB_SYMMETRIC_ALGORITHMS__ALGORITHM_AES_256_CBC;
			else
			{
				Res = PEM_DECODE_RESULT_UNKNOWN_CIPHER;
				return Res;
			}
			Data = Copy(Data, EndPos + 1, (Data != null) ? Data.Length : 0);
			IV = HexStringToBuffer(StringOfBytes(Data));
			// NewIV is the base64 output buffer sized to the caller's OutSize, so too small a
			// capacity surfaces as NOT_ENOUGH_SPACE from Base64Decode.
			SetLength(ref NewIV, OutSize);
			EndPos = SBPos(EndLine, HdrIV, 0);
			if (EndPos >= 0)
			{
				// Body starts two bytes after the blank-line match and stops at EndLine; if
				// EndLine is absent, Body stays unset.
				Body = new byte[EndPos - HeaderEnd - 2];
				Move(HdrIV, HeaderEnd + 2, Body, 0, EndPos - HeaderEnd - 2);
			}

			BeginPos = SBEncoding.__Global.Base64Decode(Body, ref NewIV, ref OutSize);
			if (BeginPos == SB_BINARY_CONVERT_RESULT_OK)
			{
				SetLength(ref OutBuffer, OutSize);
				OutLen = OutSize;
				Factory = new TElSymmetricCryptoFactory();
				try
				{
						try
						{
							Symmetric = Factory.CreateInstance(Len, CryptoMode);
						}
						catch
						{
							Res = PEM_DECODE_RESULT_UNKNOWN_CIPHER;
							return Res;
						}
				}
				finally
				{
					object ObjectParam;
					ObjectParam = Factory;
					FreeAndNil(ref ObjectParam);
					Factory = ObjectParam as TElSymmetricCryptoFactory;
				}

				DESKey = new TElSymmetricKeyMaterial(null);
				try
				{
					// The key comes from the passphrase and the header IV, as in EncodeEx. An IV
					// whose length differs from the cipher's block size is a format error.
					Key = DeriveKey(BytesOfString(PassPhrase), IV, Symmetric.KeySize);
					BeginPos = Symmetric.BlockSize;
					if (((IV != null) ? IV.Length : 0) != BeginPos)
					{
						Res = PEM_DECODE_RESULT_INVALID_FORMAT;
						return Res;
					}

					DESKey.Key = Key;
					DESKey.IV = IV;
					Symmetric.KeyMaterial = DESKey;
					// Padding is off so that CBC padding can be checked and removed below.
					Symmetric.Padding = TSBSymmetricCipherPadding.cpNone;
					Symmetric.Decrypt(NewIV, 0, OutSize, ref OutBuffer, 0, ref OutLen);
				}
				finally
				{
					Object ObjectParam;
					 ObjectParam = Symmetric;
					 FreeAndNil(ref ObjectParam);
					 Symmetric = ObjectParam as TElSymmetricCrypto;
					 ObjectParam = DESKey;
					 FreeAndNil(ref ObjectParam);
					 DESKey = ObjectParam as TElSymmetricKeyMaterial;
				}

				// In CBC the last byte is the pad length and must not exceed the block size, which
				// BeginPos still holds. Example: 32 decrypted bytes ending in 3 with block size 8
				// leave 29 bytes, while a last byte of 200 is reported as a wrong passphrase. CFB8
				// keeps the full length.
				if (CryptoMode == TSBSymmetricCryptoMode.cmCBC)
				{
					if (OutBuffer[OutLen - 1] > BeginPos)
					{
						Res = PEM_DECODE_RESULT_INVALID_PASSPHRASE;
						return Res;
					}

					OutSize = OutLen - OutBuffer[OutLen - 1];
					SetLength(ref OutBuffer, OutSize);
				}
				else
					OutSize = OutLen;

				// A negative length after subtracting the pad is also reported as a wrong
				// passphrase.
				if (OutSize < 0)
				{
					Res = PEM_DECODE_RESULT_INVALID_PASSPHRASE;
					return Res;
				}

				Res = PEM_DECODE_RESULT_OK;
			}
			else
			{
				// Base64 failures map to the matching PEM codes.
				if (BeginPos == SB_BINARY_CONVERT_RESULT_NOT_ENOUGH_SPACE)
				{
					Res = PEM_DECODE_RESULT_NOT_ENOUGH_SPACE;
					return Res;
				}

				if (BeginPos == SB_BINARY_CONVERT_RESULT_INVALID_FORMAT)
				{
					Res = PEM_DECODE_RESULT_INVALID_FORMAT;
					return Res;
				}
			}
		}
		else
		{
			// For an unencrypted block, the body is everything after the BEGIN line up to EndLine.
			// It is decoded straight into OutBuffer, which is then cut to OutSize.
			BeginPos = SBPos(EndLine, HdrIV, 0);
			if (BeginPos >= 0)
			{
				Body = new byte[BeginPos];
				Move(HdrIV, 0, Body, 0, BeginPos);
			}

			Res = SBEncoding.__Global.Base64Decode(Body, ref OutBuffer, ref OutSize, true);
			SetLength(ref OutBuffer, OutSize);
			// Any base64 failure other than lack of space is reported as a format error.
			switch (Res)
			{
				case SB_BINARY_CONVERT_RESULT_OK:
					Res = PEM_DECODE_RESULT_OK;
					break;
				case SB_BINARY_CONVERT_RESULT_NOT_ENOUGH_SPACE:
					Res = PEM_DECODE_RESULT_NOT_ENOUGH_SPACE;
					break;
				default:
					Res = PEM_DECODE_RESULT_INVALID_FORMAT;
					break;
			}
		}
	}
	finally
	{
		IV = null;
		Key = null;
		HdrIV = null;
		Data = null;
		NewHdr = null;
		NewIV = null;
		Body = null;
	}

	return Res;
}

/// <summary>
/// Checks that Buffer is base64 text stored as two-byte characters with a zero second byte, so an
/// odd length fails. Letters, digits, '+' and '/' are allowed only before any '=', and at most two
/// '=' may appear. A NUL character is allowed only after an '=', while CR and LF may appear
/// anywhere. Null or empty input returns true.
/// </summary>
public static bool IsBase64UnicodeSequence(byte[] Buffer)
{
	int i, NeedEq;
	char C;
	bool Result = true;
	NeedEq = 0;
	for (i = 0; i < ((Buffer != null) ? Buffer.Length : 0); i += 2)
	{
		if ((i + 1 >= Buffer.Length) || (Buffer[i + 1] != '\0'))
		{
			Result = false;
			return Result;
		}

		C = (char)Buffer[i];
		if (((((false | ((C >= 'A') && (C <= 'Z'))) | ((C >= 'a') && (C <= 'z'))) | ((C >= '0') && (C <=
			'9'))) | (C == '+')) | (C == '/'))
		{
			if (NeedEq == 0)
			{
			}
			else
			{
				Result = false;
				return Result;
			}
		}
		else if (C == '\u0000')
		{
			if (NeedEq > 0)
			{
			}
			else
			{
				Result = false;
				return Result;
			}
		}
		else if ((C == '\r') || (C == '\n'))
		{
		}
		else if (C == '=')
		{
			if (NeedEq >= 2)
			{
				Result = false;
				return Result;
			}

			NeedEq++;
		}
		else
		{
			Result = false;
			return Result;
		}
	}

	return Result;
}

/// <summary>
/// Applies the same rules as IsBase64UnicodeSequence to single bytes. For example, "QUI=\r\n"
/// passes, while "QU=I" fails because a letter follows '='.
/// </summary>
public static bool IsBase64Sequence(byte[] Buffer)
{
	int i, NeedEq;
	char C;
	bool Result = true;
	NeedEq = 0;
	for (i = 0; i <= ((Buffer != null) ? Buffer.Length : 0) - 1; i++)
	{
		C = (char)Buffer[i];
		if (((((false | ((C >= 'A') && (C <= 'Z'))) | ((C >= 'a') && (C <= 'z'))) | ((C >= '0') && (C <=
			'9'))) | (C == '+')) | (C == '/'))
		{
			if (NeedEq == 0) ;
			else
			{
				Result = false;
				break;
			}
		}
		else if (C == '\u0000')
		{
			if (NeedEq > 0) ;
			else
			{
				Result = false;
				break;
			}
		}
		else if ((C == '\r') || (C == '\n')) ;
		else if (C == '=')
		{
			if (NeedEq < 2)
			{
				NeedEq++;
			}
			else
			{
				Result = false;
				return Result;
			}
		}
		else
		{
			Result = false;
			return Result;
		}
	}

	return Result;
}

/// <summary>
/// Returns true only when the buffer has at least 11 bytes and starts with the 11 characters
/// "-----BEGIN "; nothing after them is examined.
/// </summary>
public static bool IsPEMSequence(byte[] Buffer)
{
	byte[] b;
	bool Result;
 try {
		Result = false;
		if (((Buffer != null) ? Buffer.Length : 0) < 11)
			return Result;
		b = BytesOfString("-----BEGIN ");
		Result = CompareMem(b, 0, Buffer, 0, 11);
	}
	finally
	{
		b = null;
	}

	return Result;
}

/// <summary>
/// Throws EElPEMError with a message for each of the four error codes; any other value,
/// PEM_DECODE_RESULT_OK included, returns without throwing.
/// </summary>
public static void RaisePEMError(int ErrorCode)
{
	switch (ErrorCode)
	{
		case PEM_DECODE_RESULT_INVALID_FORMAT:
			throw new EElPEMError("Invalid file format (possibly not a PEM?)", ErrorCode, 0);
		case PEM_DECODE_RESULT_INVALID_PASSPHRASE:
			throw new EElPEMError("Incorrect password", ErrorCode, 0);
		case PEM_DECODE_RESULT_NOT_ENOUGH_SPACE:
			throw new EElPEMError("Not enough buffer space", ErrorCode, 0);
		case PEM_DECODE_RESULT_UNKNOWN_CIPHER:
			throw new EElPEMError("Unsupported data encryption method", ErrorCode, 0);
		default: break;
	}
}


public __Global()
{
}
/// <summary>
/// Builds Needed key bytes by chaining MD5 digests, concatenated until enough bytes exist. The
/// first digest hashes the passphrase then the salt, and each later one hashes the previous digest,
/// the passphrase and the salt. Only the first 8 salt bytes are hashed, so a 16-byte AES IV
/// contributes just 8. Example: Needed 24 takes all 16 bytes of the first digest and 8 of the
/// second.
/// </summary>
internal static byte[] DeriveKey(byte[] Passphrase, byte[] Salt, int Needed)
{
	TElHashFunction Hash;
	byte[] Key = default, Digest = default;
	int i, j;
	Hash = new TElHashFunction(SB_DIGEST_ALGORITHM_MD5, (TElCustomCryptoProvider)null);
	SetLength(ref Key, Needed);
	SetLength(ref Digest, 0);
	i = 0;
	try
	{
		while (i < Needed)
		{
			if (((Digest != null) ? Digest.Length : 0) > 0)
				Hash.Update(Digest, 0, ((Digest != null) ? Digest.Length : 0));
			Hash.Update(Passphrase, 0, (Passphrase != null) ? Passphrase.Length : 0);
			if (((Salt != null) ? Salt.Length : 0) > 0)
				Hash.Update(Salt, 0, 8);
			Digest = Hash.Finish();
			// Reset lets the same hash object compute the next digest in the chain.
			Hash.Reset();
			j = 0;
			while ((i < Needed) && (j < ((Digest != null) ? Digest.Length : 0)))
			{
				Key[i] = Digest[j];
				i++;
				j++;
			}
		}

		object ObjectParam = Hash;
		FreeAndNil(ref ObjectParam);
		Hash = ObjectParam as TElHashFunction;
		return Key;
	}
	finally
	{
		Digest = null;
	}
}

/// <summary>
/// Turns pairs of hex characters into bytes, e.g. "0A1F" into 0x0A, 0x1F. An odd-length string
/// gives EmptyBuffer, and a null string gives an empty array.
/// </summary>
internal static byte[] HexStringToBuffer(string HexStr)
{
	int i;
	byte[] Result;
	if (((HexStr != null) ? HexStr.Length : 0) % 2 != 0) Result = EmptyBuffer; else {
		i = 0;
		Result = new byte[((HexStr != null) ? HexStr.Length : 0) / 2];
		while (i < ((Result != null) ? Result.Length : 0))
		{
			Result[i] = HexPairToByte(HexStr[i * 2], HexStr[(i * 2) + 1]);
			i++;
		}
	}
	return Result;
}

/// <summary>
/// B1 supplies the high nibble and B2 the low one. Only '0'-'9' and 'A'-'F' are recognised; any
/// other character counts as 0.
/// </summary>
private static byte HexPairToByte(char B1, char B2) {
	byte lo;
	byte hi;
	if ((B1 >= 'A') && (B1 <= 'F')) lo = (byte)(B1 - 'A' + 10); else
		if ((B1 >= '0') && (B1 <= '9')) lo = (byte)(B1 - '0'); else lo = 0;
	if ((B2 >= 'A') && (B2 <= 'F')) hi = (byte)(B2 - 'A' + 10); else if ((B2 >= '0') && (B2 <= '9')) hi = (byte)(B2 - '0'); else hi = 0;
	return (byte)((lo << 4) | hi);
}
}

/// <summary>
/// Adds no members of its own to __Global.
/// </summary>
public class Unit : __Global {
}

/// <summary>
/// Stores the label, passphrase, algorithm and mode as properties and passes them to EncodeEx and
/// Decode; Decode writes the label it finds back into FHeader.
/// </summary>
public class TElPEMProcessor : TSBComponentBase
{
	protected string FHeader;
	protected string FPassphrase;
	protected int FEncryptionAlgorithm;
	protected TSBSymmetricCryptoMode FEncryptionMode;
	/// <summary>
	/// Defaults to 3DES in CBC mode.
	/// </summary>
	public TElPEMProcessor(TSBComponentBase AOwner)
		: base()
	{
		FEncryptionAlgorithm = __Global.SB_SYMMETRIC_ALGORITHMS__ALGORITHM_3DES_EDE3_CBC;
		FEncryptionMode = TSBSymmetricCryptoMode.cmCBC;
	}
	
	/// <summary>
	/// Calls EncodeEx twice. With OutSize 0 the first call only reports the needed size; OutBuffer
	/// is resized to it and the second call writes the PEM text. On failure OutBuffer is emptied.
	/// When Encrypt is false, no encryption is used whatever algorithm is stored.
	/// </summary>
	public bool PEMEncode(byte[] InBuffer, ref byte[] OutBuffer, bool Encrypt)
	{
		int OutSize;
		int Algorithm;
		int CurLen;
		bool result;
		if (Encrypt) Algorithm = FEncryptionAlgorithm; else Algorithm = __Global.SB_SYMMETRIC_ALGORITHMS__ALGORITHM_IDENTITY;
		OutSize = 0;
		__Global.EncodeEx(InBuffer, ref OutBuffer, ref OutSize, FHeader, Algorithm, FEncryptionMode, FPassphrase);
		SetLength(ref OutBuffer, OutSize);
		result = __Global.EncodeEx(InBuffer, ref OutBuffer, ref OutSize, FHeader, Algorithm, FEncryptionMode, FPassphrase);
		if (result) {
			CurLen = (OutBuffer != null) ? OutBuffer.Length : 0;
			if (CurLen != OutSize) SetLength(ref OutBuffer, OutSize);
		} else SetLength(ref OutBuffer, 0);
		return result;
	}
	
	/// <summary>
	/// Only a NOT_ENOUGH_SPACE result from the first Decode, called with OutSize 0, leads to
	/// resizing OutBuffer to the OutSize it left and decoding again. Any other first result, or a
	/// failing second call, empties OutBuffer and returns that code.
	/// </summary>
	public int PEMDecode(byte[] InBuffer, ref byte[] OutBuffer)
	{
		int OutSize;
		int R;
		int CurLen;
		OutSize = 0;
		R = __Global.Decode(InBuffer, ref OutBuffer, FPassphrase, ref OutSize, ref FHeader);
		if (R == __Global.PEM_DECODE_RESULT_NOT_ENOUGH_SPACE) {
			SetLength(ref OutBuffer, OutSize);
			R = __Global.Decode(InBuffer, ref OutBuffer, FPassphrase, ref OutSize, ref FHeader);
			if (R == __Global.PEM_DECODE_RESULT_OK) {
				CurLen = (OutBuffer != null) ? OutBuffer.Length : 0;
				if (CurLen != OutSize) SetLength(ref OutBuffer, OutSize);
			} else SetLength(ref OutBuffer, 0);
		} else SetLength(ref OutBuffer, 0);
		return R;
	}
	
	public string Header { get { return FHeader; } set { FHeader = value; } }
	public string Passphrase { get { return FPassphrase; } set { FPassphrase = value; } }
	public int EncryptionAlgorithm { get { return FEncryptionAlgorithm; } set { FEncryptionAlgorithm = value; } }
	public TSBSymmetricCryptoMode EncryptionMode { get { return FEncryptionMode; } set { FEncryptionMode = value; } }
}
