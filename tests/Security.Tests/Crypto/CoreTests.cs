using System;
using System.Collections.Generic;
using System.Text;
using SBASN1Tree;
using SBUtils;
using Xunit;

namespace Security.Tests.Crypto
{
	public class CoreTests
	{
		static byte[] A(string s) { return Encoding.ASCII.GetBytes(s); }

		static string Hex(byte[] b) { return SBUtils.__Global.BinaryToString(b).ToLowerInvariant(); }

		static byte[] Save(TElASN1CustomTag tag)
		{
			byte[] buf = null; int size = 0;
			tag.SaveToBuffer(ref buf, ref size);
			buf = new byte[size];
			Assert.True(tag.SaveToBuffer(ref buf, ref size));
			return buf;
		}

		[Fact]
		public void Asn1TreeWritesAndReadsDer()
		{
			TElASN1ConstrainedTag seq = new TElASN1ConstrainedTag();
			seq.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
			SBASN1Tree.__Global.ASN1WriteInteger((TElASN1SimpleTag)seq.GetField(seq.AddField(false)), 300);
			TElASN1SimpleTag str = (TElASN1SimpleTag)seq.GetField(seq.AddField(false));
			str.TagId = SBASN1Tree.__Global.SB_ASN1_OCTETSTRING;
			str.Content = A("abc");
			byte[] der = Save(seq);
			Assert.Equal("30090202012c0403616263", Hex(der));

			TElASN1ConstrainedTag back = new TElASN1ConstrainedTag();
			Assert.True(back.LoadFromBuffer(der));
			TElASN1ConstrainedTag top = (TElASN1ConstrainedTag)back.GetField(0);
			Assert.Equal(300, SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)top.GetField(0)));
			Assert.Equal("abc", Encoding.ASCII.GetString(((TElASN1SimpleTag)top.GetField(1)).Content));
			Assert.Equal(der, Save(top));
		}

		[Fact]
		public void Asn1TreeRejectsTruncatedDer()
		{
			Assert.False(new TElASN1ConstrainedTag().LoadFromBuffer(new byte[] { 0x30, 0x09, 0x02, 0x02, 0x01 }));
		}

		[Fact]
		public void Asn1ParserReportsEachTag()
		{
			byte[] der = { 0x30, 0x06, 0x02, 0x01, 0x05, 0x04, 0x01, 0x41 };
			int pos = 0;
			List<string> seen = new List<string>();
			SBASN1.TElASN1Parser parser = new SBASN1.TElASN1Parser();
			parser.MaxDataLength = der.Length;
			parser.MaxSimpleTagLength = der.Length;
			parser.OnRead += (object s, byte[] buf, ref int size) =>
			{
				size = Math.Min(size, der.Length - pos);
				Array.Copy(der, pos, buf, 0, size);
				pos += size;
			};
			parser.OnTag += (object s, short type, bool constrained, byte[] tag, int tagSize, long size, byte[] data, int bitRest, ref TSBBoolean valid) =>
			{
				if (tag != null) seen.Add(tag[0] + (constrained ? "" : ":" + Hex(data)));
			};
			parser.Parse();
			Assert.Equal(new[] { "16", "2:05", "4:41" }, seen);
		}

		[Fact]
		public void Asn1ParserNestsIndefiniteLengthContent()
		{
			// BER: SEQUENCE of indefinite length holding INTEGER 5, closed by end-of-contents,
			// then an OCTET STRING. The parser's limits are left at their defaults.
			byte[] ber = { 0x30, 0x80, 0x02, 0x01, 0x05, 0x00, 0x00, 0x04, 0x01, 0x41 };
			int pos = 0;
			List<string> seen = new List<string>();
			SBASN1.TElASN1Parser parser = new SBASN1.TElASN1Parser();
			parser.OnRead += (object s, byte[] buf, ref int size) =>
			{
				size = Math.Min(size, ber.Length - pos);
				Array.Copy(ber, pos, buf, 0, size);
				pos += size;
			};
			parser.OnTag += (object s, short type, bool constrained, byte[] tag, int tagSize, long size, byte[] data, int bitRest, ref TSBBoolean valid) =>
			{
				seen.Add(tag == null ? "end" : type == 4 ? "eoc" : tag[0] + (constrained ? "" : ":" + Hex(data)));
			};
			parser.Parse();
			Assert.Equal(new[] { "16", "2:05", "eoc", "end", "4:41" }, seen);
		}

		[Fact]
		public void Asn1WritersUseLongLengthsPast64KiB()
		{
			byte[] seq = SBASN1.__Global.WriteSequence(new byte[][] { SBASN1.__Global.WriteOctetString(new byte[70000]) });
			Assert.Equal(70010, seq.Length);
			Assert.Equal("30830111750483011170", Hex(SBUtils.__Global.Copy(seq, 0, 10)));
		}

		[Fact]
		public void Base64AndBase32FollowRfc4648()
		{
			Assert.Equal("Zm9vYmFy", SBEncoding.__Global.Base64EncodeArray(A("foobar"), false));
			Assert.Equal("foob", Encoding.ASCII.GetString(SBEncoding.__Global.Base64DecodeArray("Zm9v\r\nYg==")));
			Assert.Equal("MZXW6YQ=", SBEncoding.__Global.Base32EncodeString("foob", false));
		}

		[Fact]
		public void Base64DecodeRefusesForeignSymbols()
		{
			byte[] outBuf = new byte[16]; int size = 16;
			Assert.NotEqual(0, SBEncoding.__Global.Base64Decode(A("Zm9v!mFy"), ref outBuf, ref size));
		}

		[Fact]
		public void HashesMatchKnownVectors()
		{
			byte[] abc = A("abc");
			Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Hex(SBUtils.__Global.DigestToByteArray160(SBSHA.__Global.HashSHA1(abc))));
			Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad",
				Hex(SBUtils.__Global.DigestToByteArray256(SBSHA2.__Global.HashSHA256(abc, 0, 3))));
			Assert.Equal("cb00753f45a35e8bb5a03d699ac65007272c32ab0eded1631a8b605a43ff5bed8086072ba1e7cc2358baeca134c825a7",
				Hex(SBUtils.__Global.DigestToByteArray384(SBSHA2.__Global.HashSHA384(abc, 0, 3))));
		}

		[Fact]
		public void HmacMatchesRfc2202()
		{
			byte[] key = A("Jefe"), data = A("what do ya want for nothing?");
			Assert.Equal("750c783e6ab0b503eaa86e310a5db738", Hex(SBUtils.__Global.DigestToByteArray128(SBHMAC.__Global.HashMACMD5(data, (uint)data.Length, key))));
			Assert.Equal("effcdf6ae5eb2fa2d27416d5f184df9c259a7c79", Hex(SBUtils.__Global.DigestToByteArray160(SBHMAC.__Global.HashMACSHA1(data, key))));
		}

		[Fact]
		public void HmacHashesLongKeysFirst()
		{
			byte[] key = new byte[80], data = A("Test Using Larger Than Block-Size Key - Hash Key First");
			for (int i = 0; i < key.Length; i++) key[i] = 0xaa;
			Assert.Equal("aa4ae5e15272d00e95705637ce8a3b55ed402112", Hex(SBUtils.__Global.DigestToByteArray160(SBHMAC.__Global.HashMACSHA1(data, key))));
		}

		static byte[] Digest(int Algorithm, SBHashFunction.TElHMACKeyMaterial Key, byte[] Data)
		{
			SBHashFunction.TElHashFunction h = Key == null
				? new SBHashFunction.TElHashFunction(Algorithm, (SBCryptoProv.TElCustomCryptoProvider)null)
				: new SBHashFunction.TElHashFunction(Algorithm, Key);
			h.Update(Data, 0, 1);
			h.Update(Data, 1, Data.Length - 1);
			return h.Finish();
		}

		[Fact]
		public void HashFunctionUsesTheBuiltInProvider()
		{
			Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Hex(Digest(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, null, A("abc"))));
			Assert.Equal("8eb208f7e05d987a9b044a8e98c6b087f15a0bfc", Hex(Digest(SBConstants.__Global.SB_ALGORITHM_DGST_RIPEMD160, null, A("abc"))));
			SBHashFunction.TElHMACKeyMaterial key = new SBHashFunction.TElHMACKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
			key.Key = A("Jefe");
			Assert.Equal("5bdcc146bf60754e6a042426089575c75a003f089d2739839dec58b964ec3843",
				Hex(Digest(SBConstants.__Global.SB_ALGORITHM_MAC_HMACSHA256, key, A("what do ya want for nothing?"))));
		}

		[Fact]
		public void PemBlockEncodesAndDecodes()
		{
			byte[] pem = null; int size = 0;
			SBPEM.__Global.Encode(A("abc"), ref pem, ref size, "TEST DATA", false, "");
			pem = new byte[size];
			Assert.True(SBPEM.__Global.Encode(A("abc"), ref pem, ref size, "TEST DATA", false, ""));
			Assert.Equal("-----BEGIN TEST DATA-----\r\nYWJj\r\n-----END TEST DATA-----\r\n", Encoding.ASCII.GetString(pem, 0, size));
			byte[] data = new byte[16]; int dataSize = 16; string header = "";
			Assert.Equal(0, SBPEM.__Global.Decode(pem, ref data, "", ref dataSize, ref header));
			Assert.Equal("TEST DATA", header);
			Assert.Equal("abc", Encoding.ASCII.GetString(data, 0, dataSize));
		}

		[Fact]
		public void EncryptedPemNeedsItsPassphrase()
		{
			byte[] pem = null; int size = 0;
			SBPEM.__Global.Encode(A("key material"), ref pem, ref size, "RSA PRIVATE KEY", true, "pass");
			pem = new byte[size];
			Assert.True(SBPEM.__Global.Encode(A("key material"), ref pem, ref size, "RSA PRIVATE KEY", true, "pass"));
			Assert.Contains("DEK-Info: DES-EDE3-CBC,", Encoding.ASCII.GetString(pem, 0, size));
			byte[] data = new byte[32]; int dataSize = 32; string header = "";
			Assert.Equal(0, SBPEM.__Global.Decode(SBUtils.__Global.Copy(pem, 0, size), ref data, "pass", ref dataSize, ref header));
			Assert.Equal("key material", Encoding.ASCII.GetString(data, 0, dataSize));

			byte[] known = A("-----BEGIN RSA PRIVATE KEY-----\r\nProc-Type: 4,ENCRYPTED\r\nDEK-Info: DES-EDE3-CBC,5BDE5B2ADA54CF51\r\n\r\n"
				+ "DhUZkGrjcZziYKL9nEwjXA==\r\n-----END RSA PRIVATE KEY-----\r\n");
			dataSize = 32;
			Assert.Equal(SBPEM.__Global.PEM_DECODE_RESULT_INVALID_PASSPHRASE, SBPEM.__Global.Decode(known, ref data, "wrong", ref dataSize, ref header));
		}

		[Fact]
		public void PemCfbEncodingNamesItsCipherOrRefuses()
		{
			byte[] pem = null; int size = -1;
			Assert.True(SBPEM.__Global.EncodeEx(A("key material"), ref pem, ref size, "RSA PRIVATE KEY", SBConstants.__Global.SB_ALGORITHM_CNT_3DES, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCFB8, "pass"));
			byte[] data = new byte[32]; int dataSize = 32; string header = "";
			Assert.Equal(0, SBPEM.__Global.Decode(pem, ref data, "pass", ref dataSize, ref header));
			Assert.Equal("key material", Encoding.ASCII.GetString(data, 0, dataSize));

			size = -1;
			Assert.False(SBPEM.__Global.EncodeEx(A("key material"), ref pem, ref size, "RSA PRIVATE KEY", SBConstants.__Global.SB_ALGORITHM_CNT_AES128, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCFB8, "pass"));
			Assert.Equal(0, size);
		}

		[Fact]
		public void PemDecodeRefusesTextWithoutBoundary()
		{
			byte[] data = new byte[16]; int dataSize = 16; string header = "";
			Assert.Equal(SBPEM.__Global.PEM_DECODE_RESULT_INVALID_FORMAT, SBPEM.__Global.Decode(A("YWJj"), ref data, "", ref dataSize, ref header));
		}

		[Fact]
		public void MsKeyBlobCarriesAnRsaKey()
		{
			System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create(1024);
			byte[] blob = null; int size = 0;
			SBMSKeyBlob.__Global.WriteMSKeyBlob(rsa.ExportRSAPrivateKey(), ref blob, ref size, SBMSKeyBlob.__Global.SB_KEY_BLOB_RSA);
			blob = new byte[size];
			Assert.True(SBMSKeyBlob.__Global.WriteMSKeyBlob(rsa.ExportRSAPrivateKey(), ref blob, ref size, SBMSKeyBlob.__Global.SB_KEY_BLOB_RSA));
			blob = SBUtils.__Global.Copy(blob, 0, size);
			Assert.Equal("0702000000a4000052534132", Hex(SBUtils.__Global.Copy(blob, 0, 12)));

			byte[] der = null; int derSize = 0; int type;
			Assert.Equal(SBMSKeyBlob.__Global.SB_MSKEYBLOB_ERROR_BUFFER_TOO_SMALL, SBMSKeyBlob.__Global.ParseMSKeyBlob(blob, ref der, ref derSize, out type));
			der = new byte[derSize];
			Assert.Equal(0, SBMSKeyBlob.__Global.ParseMSKeyBlob(blob, ref der, ref derSize, out type));
			System.Security.Cryptography.RSA back = System.Security.Cryptography.RSA.Create();
			back.ImportRSAPrivateKey(SBUtils.__Global.Copy(der, 0, derSize), out _);
			Assert.Equal(rsa.ExportParameters(true).D, back.ExportParameters(true).D);
		}

		[Fact]
		public void UmacMatchesRfc4418()
		{
			byte[] tag;
			new SBUMAC.TElUMAC(A("abcdefghijklmnop"), 8).Calculate(A("abc"), 0, 3, A("bcdefghi"), out tag);
			Assert.Equal("d4d7b9f6bd4fbfcf", Hex(tag));
		}

		[Fact]
		public void StringListTextMayEndWithALoneCarriageReturn()
		{
			SBStringList.TElStringList list = new SBStringList.TElStringList();
			list.Text = "c\rb\ra\r";
			Assert.Equal(new[] { "c", "b", "a" }, new[] { list[0], list[1], list[2] });
			Assert.Equal(3, list.Count);
		}

		[Fact]
		public void StringListSortsOnlyTheGivenRange()
		{
			SBStringList.TElStringList list = new SBStringList.TElStringList();
			list.Text = "d\nc\nb\na";
			list.Sort(0, 2, null);
			Assert.Equal("c d b a", string.Join(" ", list[0], list[1], list[2], list[3]));
			list.Sort(2, 2, null);
			Assert.Equal("c d a b", string.Join(" ", list[0], list[1], list[2], list[3]));
		}

		[Fact]
		public void PunycodeFollowsRfc3492()
		{
			Assert.Equal("xn--bcher-kva.example", SBPunycode.__Global.ToASCII("bücher.example"));
			Assert.Equal("bücher.example", SBPunycode.__Global.ToUnicode("xn--bcher-kva.example"));
		}

		[Fact]
		public void SaslPlainSendsUserAndPasswordOnce()
		{
			SBSASL.TElSASLPlainClient sasl = new SBSASL.TElSASLPlainClient();
			sasl["UserName"] = "user";
			sasl["Password"] = "pass";
			byte[] response;
			sasl.ProcessChallenge(new byte[0], out response);
			Assert.Equal("\0user\0pass", Encoding.ASCII.GetString(response));
			Assert.True(sasl.Complete);
			sasl.ProcessChallenge(new byte[0], out response);
			Assert.Empty(response);
		}

		[Fact]
		public void DistinguishedNameSurvivesDer()
		{
			SBRDN.TElRelativeDistinguishedName rdn = new SBRDN.TElRelativeDistinguishedName();
			Assert.True(rdn.LoadFromDNString("/C=RU/O=Example/CN=Test", false));
			TElASN1ConstrainedTag tag = new TElASN1ConstrainedTag();
			Assert.True(rdn.SaveToTag(tag));
			TElASN1ConstrainedTag loaded = new TElASN1ConstrainedTag();
			Assert.True(loaded.LoadFromBuffer(Save(tag)));
			SBRDN.TElRelativeDistinguishedName back = new SBRDN.TElRelativeDistinguishedName();
			Assert.True(back.LoadFromTag((TElASN1ConstrainedTag)loaded.GetField(0), false));
			Assert.Equal("Test", Encoding.UTF8.GetString(back.GetFirstValueByOID(SBUtils.__Global.SB_CERT_OID_COMMON_NAME)));
			Assert.True(SBRDN.__Global.CompareRDN(rdn, back));
		}

		[Fact]
		public void AlgorithmIdentifierWritesOidAndNullParams()
		{
			SBAlgorithmIdentifier.TElAlgorithmIdentifier alg =
				SBAlgorithmIdentifier.TElAlgorithmIdentifier.CreateByAlgorithmOID(SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION);
			byte[] der = null; int size = 0;
			alg.SaveToBuffer(ref der, ref size);
			der = new byte[size];
			alg.SaveToBuffer(ref der, ref size);
			Assert.Equal("300d06092a864886f70d01010b0500", Hex(SBUtils.__Global.Copy(der, 0, size)));
			SBAlgorithmIdentifier.TElAlgorithmIdentifier back = SBAlgorithmIdentifier.TElAlgorithmIdentifier.CreateFromBuffer(der);
			Assert.Equal("1.2.840.113549.1.1.11", SBUtils.__Global.OIDToStr(back.AlgorithmOID));
		}

		[Fact]
		public void EcSpecifiedCurveParametersSurviveSaveAndLoad()
		{
			// P-256 with explicit parameters, as `openssl ecparam -name prime256v1 -param_enc explicit` writes them.
			string p256 = "3081f7020101302c06072a8648ce3d0101022100ffffffff00000001000000000000000000000000ffffffffffffffffffffffff" +
				"305b0420ffffffff00000001000000000000000000000000fffffffffffffffffffffffc04205ac635d8aa3a93e7b3ebbd55769886bc65" +
				"1d06b0cc53b0f63bce3c3e27d2604b031500c49d360886e704936a6678e1139d26b7819f7e900441046b17d1f2e12c4247f8bce6e563a4" +
				"40f277037d812deb33a0f4a13945d898c2964fe342e2fe1a7f9b8ee7eb4a7c0f9e162bce33576b315ececbb6406837bf51f5022100ffff" +
				"ffff00000000ffffffffffffffffbce6faada7179e84f3b9cac2fc632551020101";
			SBAlgorithmIdentifier.TElAlgorithmIdentifier alg = SBAlgorithmIdentifier.TElAlgorithmIdentifier.CreateFromBuffer(
				Convert.FromHexString("3082010306072a8648ce3d0201" + p256));
			byte[] der = null; int size = 0;
			alg.SaveToBuffer(ref der, ref size);
			der = new byte[size];
			alg.SaveToBuffer(ref der, ref size);
			der = SBUtils.__Global.Copy(der, 0, size);
			// Every field comes out as it went in: prime and order with their sign byte, the seed as a BIT STRING.
			Assert.Contains(p256.Substring(6), Hex(der));
			SBAlgorithmIdentifier.TElECAlgorithmIdentifier back =
				(SBAlgorithmIdentifier.TElECAlgorithmIdentifier)SBAlgorithmIdentifier.TElAlgorithmIdentifier.CreateFromBuffer(der);
			Assert.Equal(((SBAlgorithmIdentifier.TElECAlgorithmIdentifier)alg).P, back.P);
		}
	}
}
