using System;
using System.Text;
using SBASN1Tree;
using SBUtils;

// The crypto library's core jobs: ASN.1, Base64/Base32, hashes and HMAC, UMAC, random, punycode, SASL PLAIN,
// distinguished names, algorithm identifiers, and the licence check. Run: dotnet run --project examples/Examples -- sbcore
public static class SbCoreExample
{
	static string Hex(byte[] b) { return SBUtils.__Global.BinaryToString(b).ToLowerInvariant(); }

	static byte[] KeyOf(byte[] Der)
	{
		System.Security.Cryptography.RSA r = System.Security.Cryptography.RSA.Create();
		r.ImportRSAPrivateKey(Der, out _);
		return r.ExportParameters(true).D;
	}

	public static int Run(string[] args)
	{
		byte[] abc = Encoding.ASCII.GetBytes("abc");

		// ASN.1: SEQUENCE { INTEGER 5, OCTET STRING "abc" } written, then parsed back
		TElASN1ConstrainedTag seq = new TElASN1ConstrainedTag();
		seq.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
		TElASN1SimpleTag num = (TElASN1SimpleTag)seq.GetField(seq.AddField(false));
		SBASN1Tree.__Global.ASN1WriteInteger(num, 5);
		TElASN1SimpleTag str = (TElASN1SimpleTag)seq.GetField(seq.AddField(false));
		str.TagId = SBASN1Tree.__Global.SB_ASN1_OCTETSTRING;
		str.Content = abc;
		byte[] der = null; int size = 0;
		seq.SaveToBuffer(ref der, ref size);
		der = new byte[size];
		seq.SaveToBuffer(ref der, ref size);
		Console.WriteLine("asn1 der: " + Hex(der));
		TElASN1ConstrainedTag back = new TElASN1ConstrainedTag();
		back.LoadFromBuffer(der);
		TElASN1ConstrainedTag top = (TElASN1ConstrainedTag)back.GetField(0);
		Console.WriteLine("asn1 parsed: " + top.Count + " fields, integer " + SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)top.GetField(0))
			+ ", octets " + Encoding.ASCII.GetString(((TElASN1SimpleTag)top.GetField(1)).Content));

		// Base64 and Base32
		Console.WriteLine("base64: " + SBEncoding.__Global.Base64EncodeArray(Encoding.ASCII.GetBytes("hello world"), false)
			+ " -> " + Encoding.ASCII.GetString(SBEncoding.__Global.Base64DecodeArray("aGVsbG8gd29ybGQ=")));
		Console.WriteLine("base32: " + SBEncoding.__Global.Base32EncodeString("foobar", false));

		// hashes and HMAC
		Console.WriteLine("md5(abc): " + Hex(SBUtils.__Global.DigestToByteArray128(SBMD.__Global.HashMD5(abc))));
		Console.WriteLine("sha1(abc): " + Hex(SBUtils.__Global.DigestToByteArray160(SBSHA.__Global.HashSHA1(abc))));
		Console.WriteLine("sha256(abc): " + Hex(SBUtils.__Global.DigestToByteArray256(SBSHA2.__Global.HashSHA256(abc, 0, 3))));
		Console.WriteLine("sha512(abc): " + Hex(SBUtils.__Global.DigestToByteArray512(SBSHA2.__Global.HashSHA512(abc, 0, 3))));
		byte[] key = Encoding.ASCII.GetBytes("key"), msg = Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy dog");
		Console.WriteLine("hmac-md5: " + Hex(SBUtils.__Global.DigestToByteArray128(SBHMAC.__Global.HashMACMD5(msg, (uint)msg.Length, key))));
		Console.WriteLine("hmac-sha1: " + Hex(SBUtils.__Global.DigestToByteArray160(SBHMAC.__Global.HashMACSHA1(msg, key))));

		SBHashFunction.TElHashFunction sha256 = new SBHashFunction.TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, (SBCryptoProv.TElCustomCryptoProvider)null);
		sha256.Update(abc);
		Console.WriteLine("TElHashFunction sha256(abc): " + Hex(sha256.Finish()));
		SBHashFunction.TElHashFunction rmd = new SBHashFunction.TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_RIPEMD160, (SBCryptoProv.TElCustomCryptoProvider)null);
		rmd.Update(abc);
		Console.WriteLine("TElHashFunction ripemd160(abc): " + Hex(rmd.Finish()));
		SBHashFunction.TElHMACKeyMaterial hmacKey = new SBHashFunction.TElHMACKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
		hmacKey.Key = key;
		SBHashFunction.TElHashFunction hmac = new SBHashFunction.TElHashFunction(SBConstants.__Global.SB_ALGORITHM_MAC_HMACSHA256, hmacKey);
		hmac.Update(msg);
		Console.WriteLine("TElHashFunction hmac-sha256: " + Hex(hmac.Finish()));

		// PEM
		byte[] pem = null; int pemSize = 0;
		SBPEM.__Global.Encode(abc, ref pem, ref pemSize, "TEST DATA", false, "");
		pem = new byte[pemSize];
		SBPEM.__Global.Encode(abc, ref pem, ref pemSize, "TEST DATA", false, "");
		byte[] unpem = new byte[16]; int unpemSize = 16; string header = "";
		int pemResult = SBPEM.__Global.Decode(pem, ref unpem, "", ref unpemSize, ref header);
		Console.WriteLine("pem: " + Encoding.ASCII.GetString(pem).Replace("\r", " | ").Replace("\n", "") + "-> " + pemResult + " " + header + " " + Encoding.ASCII.GetString(unpem, 0, unpemSize));

		// MS key blob of an RSA key, and back
		System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create(1024);
		byte[] rsaKey = rsa.ExportRSAPrivateKey();
		byte[] blob = null; int blobSize = 0;
		SBMSKeyBlob.__Global.WriteMSKeyBlob(rsaKey, ref blob, ref blobSize, SBMSKeyBlob.__Global.SB_KEY_BLOB_RSA);
		blob = new byte[blobSize];
		SBMSKeyBlob.__Global.WriteMSKeyBlob(rsaKey, ref blob, ref blobSize, SBMSKeyBlob.__Global.SB_KEY_BLOB_RSA);
		blob = SBUtils.__Global.Copy(blob, 0, blobSize);
		byte[] keyBack = null; int keyBackSize = 0; int blobType;
		SBMSKeyBlob.__Global.ParseMSKeyBlob(blob, ref keyBack, ref keyBackSize, out blobType);
		keyBack = new byte[keyBackSize];
		int blobResult = SBMSKeyBlob.__Global.ParseMSKeyBlob(blob, ref keyBack, ref keyBackSize, out blobType);
		Console.WriteLine("ms key blob: " + blobSize + " bytes, header " + Hex(SBUtils.__Global.Copy(blob, 0, 16)) + ", parsed " + blobResult
			+ ", same key " + (Hex(KeyOf(SBUtils.__Global.Copy(keyBack, 0, keyBackSize))) == Hex(rsa.ExportParameters(true).D)));

		// UMAC
		byte[] tag;
		new SBUMAC.TElUMAC(Encoding.ASCII.GetBytes("abcdefghijklmnop"), 8).Calculate(abc, 0, 3, Encoding.ASCII.GetBytes("bcdefghi"), out tag);
		Console.WriteLine("umac-64: " + Hex(tag));

		// random
		Console.WriteLine("random: " + Hex(new SBRandom.TElRandom().Generate(8)));

		// punycode
		Console.WriteLine("punycode: " + SBPunycode.__Global.ToASCII("bücher.example") + " <- " + SBPunycode.__Global.ToUnicode("xn--bcher-kva.example"));

		// SASL PLAIN
		SBSASL.TElSASLPlainClient sasl = new SBSASL.TElSASLPlainClient();
		sasl["UserName"] = "user";
		sasl["Password"] = "pass";
		byte[] response;
		sasl.ProcessChallenge(new byte[0], out response);
		Console.WriteLine("sasl " + sasl.MechanismName + ": " + Hex(response) + ", complete " + sasl.Complete);

		// distinguished name
		SBRDN.TElRelativeDistinguishedName rdn = new SBRDN.TElRelativeDistinguishedName();
		rdn.LoadFromDNString("/C=RU/O=Example/CN=Test", false);
		TElASN1ConstrainedTag rdnTag = new TElASN1ConstrainedTag();
		rdn.SaveToTag(rdnTag);
		Console.WriteLine("rdn: " + rdn.Count + " attributes, " + rdn.SaveToDNString());

		// algorithm identifier
		SBAlgorithmIdentifier.TElAlgorithmIdentifier alg = SBAlgorithmIdentifier.TElAlgorithmIdentifier.CreateByAlgorithmOID(SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION);
		byte[] algDer = null; int algSize = 0;
		alg.SaveToBuffer(ref algDer, ref algSize);
		algDer = new byte[algSize];
		alg.SaveToBuffer(ref algDer, ref algSize);
		Console.WriteLine("algorithm identifier: " + SBUtils.__Global.OIDToStr(alg.AlgorithmOID) + " " + Hex(SBUtils.__Global.Copy(algDer, 0, algSize)));

		// licence check: no key is valid
		new SBLicenseManager.TElSBLicenseManager().LicenseKey = "0123456789";
		try
		{
			SBUtils.__Global.CheckLicenseKey();
			Console.WriteLine("licence: accepted");
		}
		catch (EElLicenseError e)
		{
			Console.WriteLine("licence: " + e.Message);
		}
		return 0;
	}
}
