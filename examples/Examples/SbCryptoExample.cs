using System;
using System.Text;
using SBCryptoProv;
using SBSymmetricCrypto;
using C = SBConstants.__Global;
using P = SBCryptoProv.__Global;

// The crypto library's ciphers and public-key crypto: dotnet run --project examples/Examples -- sbcrypto
public static class SbCryptoExample
{
	static TElCustomCryptoProvider Prov { get { return SBCryptoProvBuiltIn.__Global.BuiltInCryptoProvider(); } }

	static byte[] Bytes(int n) { byte[] b = new byte[n]; for (int i = 0; i < n; i++) b[i] = (byte)(i * 7 + 1); return b; }

	static string Hex(byte[] b) { return Convert.ToHexString(b, 0, Math.Min(b.Length, 16)); }

	static byte[] Sym(int alg, TSBSymmetricCryptoMode mode, int keyLen, int ivLen, byte[] data, bool encrypt)
	{
		TElSymmetricKeyMaterial km = new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);
		km.Key = Bytes(keyLen);
		if (ivLen > 0) km.IV = Bytes(ivLen);
		TElSymmetricCrypto c = new TElSymmetricCrypto(alg, mode, (TElCustomCryptoProvider)null);
		c.KeyMaterial = km;
		byte[] o = null; int n = 0;
		if (encrypt) { c.Encrypt(data, 0, data.Length, ref o, 0, ref n); o = new byte[n]; c.Encrypt(data, 0, data.Length, ref o, 0, ref n); }
		else { c.Decrypt(data, 0, data.Length, ref o, 0, ref n); o = new byte[n]; c.Decrypt(data, 0, data.Length, ref o, 0, ref n); }
		Array.Resize(ref o, n);
		return o;
	}

	static TElCPParameters Par(byte[] id, byte[] value) { TElCPParameters p = new TElCPParameters(); p.Add(id, value, 0); return p; }

	static TElCustomCryptoKey Key(int alg, int bits, TElCPParameters par = null) { TElCustomCryptoKey k = Prov.CreateKey(alg, 0, null); k.Generate(bits, par, null, null); return k; }

	static byte[] Sign(int alg, TElCustomCryptoKey k, byte[] data, TElCPParameters par)
	{
		byte[] s = null; int n = 0;
		Prov.Sign(alg, k, true, data, 0, data.Length, ref s, 0, ref n, par, null, null); s = new byte[n];
		Prov.Sign(alg, k, true, data, 0, data.Length, ref s, 0, ref n, par, null, null); Array.Resize(ref s, n);
		return s;
	}

	static string Verify(int alg, TElCustomCryptoKey k, byte[] data, byte[] sig, TElCPParameters par)
	{
		try { return Prov.VerifyDetached(alg, k, data, 0, data.Length, sig, 0, sig.Length, par, null, null) == 0 ? "valid" : "invalid"; }
		catch (EElCryptoProviderInvalidSignatureError) { return "invalid"; }
	}

	static byte[] Crypt(bool encrypt, int alg, TElCustomCryptoKey k, byte[] data)
	{
		byte[] o = null; int n = 0;
		if (encrypt) { Prov.Encrypt(alg, 0, k, data, 0, data.Length, ref o, 0, ref n, null, null, null); o = new byte[n]; Prov.Encrypt(alg, 0, k, data, 0, data.Length, ref o, 0, ref n, null, null, null); }
		else { Prov.Decrypt(alg, 0, k, data, 0, data.Length, ref o, 0, ref n, null, null, null); o = new byte[n]; Prov.Decrypt(alg, 0, k, data, 0, data.Length, ref o, 0, ref n, null, null, null); }
		Array.Resize(ref o, n);
		return o;
	}

	public static int Run(string[] args)
	{
		byte[] text = Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy dog");
		// Each symmetric algorithm the built-in factory offers, in its default mode (CBC, PKCS#5 padding) with key and IV sizes it takes.
		var ciphers = new (string, int, int, int)[] {
			("AES-128", C.SB_ALGORITHM_CNT_AES128, 16, 16), ("AES-192", C.SB_ALGORITHM_CNT_AES192, 24, 16), ("AES-256", C.SB_ALGORITHM_CNT_AES256, 32, 16),
			("DES", C.SB_ALGORITHM_CNT_DES, 8, 8), ("3DES", C.SB_ALGORITHM_CNT_3DES, 24, 8), ("RC2", C.SB_ALGORITHM_CNT_RC2, 16, 8),
			("RC4", C.SB_ALGORITHM_CNT_RC4, 16, 0), ("Blowfish", C.SB_ALGORITHM_CNT_BLOWFISH, 16, 8), ("Twofish", C.SB_ALGORITHM_CNT_TWOFISH, 32, 16),
			("CAST-128", C.SB_ALGORITHM_CNT_CAST128, 16, 8), ("Camellia", C.SB_ALGORITHM_CNT_CAMELLIA, 16, 16), ("Serpent", C.SB_ALGORITHM_CNT_SERPENT, 16, 16),
			("SEED", C.SB_ALGORITHM_CNT_SEED, 16, 16), ("Rabbit", C.SB_ALGORITHM_CNT_RABBIT, 16, 16) };
		foreach (var (name, alg, keyLen, ivLen) in ciphers)
		{
			byte[] enc = Sym(alg, TSBSymmetricCryptoMode.cmDefault, keyLen, ivLen, text, true);
			byte[] dec = Sym(alg, TSBSymmetricCryptoMode.cmDefault, keyLen, ivLen, enc, false);
			Console.WriteLine("{0,-9} {1,2} bytes -> {2}...  decrypts back: {3}", name, enc.Length, Hex(enc), Encoding.ASCII.GetString(dec) == Encoding.ASCII.GetString(text));
		}
		foreach (TSBSymmetricCryptoMode mode in new[] { TSBSymmetricCryptoMode.cmECB, TSBSymmetricCryptoMode.cmCTR, TSBSymmetricCryptoMode.cmCFB8 })
		{
			byte[] enc = Sym(C.SB_ALGORITHM_CNT_AES128, mode, 16, mode == TSBSymmetricCryptoMode.cmECB ? 0 : 16, text, true);
			byte[] dec = Sym(C.SB_ALGORITHM_CNT_AES128, mode, 16, mode == TSBSymmetricCryptoMode.cmECB ? 0 : 16, enc, false);
			Console.WriteLine("AES-128 {0,-6} {1}...  decrypts back: {2}", mode, Hex(enc), Encoding.ASCII.GetString(dec).StartsWith(Encoding.ASCII.GetString(text)));
		}

		// Public-key jobs through the built-in provider: key generation, sign/verify, encrypt/decrypt, agreement.
		TElCPParameters sha256 = Par(P.SB_CTXPROP_HASH_ALGORITHM, C.SB_OID_SHA256);
		TElCPParameters p256 = Par(P.SB_KEYPROP_EC_CURVE, C.SB_OID_EC_SECP256R1);
		TElCustomCryptoKey rsa = Key(C.SB_ALGORITHM_PK_RSA, 1024), dsa = Key(C.SB_ALGORITHM_PK_DSA, 1024), ec = Key(29701, 0, p256);
		foreach (var (name, alg, key) in new[] { ("RSA", C.SB_ALGORITHM_PK_RSA, rsa), ("DSA", C.SB_ALGORITHM_PK_DSA, dsa), ("ECDSA", 29702, ec) })
		{
			byte[] sig = Sign(alg, key, text, sha256);
			byte[] bad = (byte[])text.Clone(); bad[0] ^= 1;
			Console.WriteLine("{0,-5} {1}-bit key, signature {2} bytes: {3}; on altered data: {4}", name, key.Bits, sig.Length, Verify(alg, key, text, sig, sha256), Verify(alg, key, bad, sig, sha256));
		}
		TElCustomCryptoKey elg = Key(C.SB_ALGORITHM_PK_ELGAMAL, 512);
		foreach (var (name, alg, key) in new[] { ("RSA", C.SB_ALGORITHM_PK_RSA, rsa), ("ElGamal", C.SB_ALGORITHM_PK_ELGAMAL, elg) })
		{
			byte[] enc = Crypt(true, alg, key, Encoding.ASCII.GetBytes("secret"));
			Console.WriteLine("{0,-7} encrypted {1} bytes, decrypted: {2}", name, enc.Length, Encoding.ASCII.GetString(Crypt(false, alg, key, enc)).TrimStart('\0'));
		}

		// Public-key save and load: the RSA public key as SubjectPublicKeyInfo, loaded into a new key that verifies the signature.
		byte[] pub = null; int size = 0;
		rsa.ExportPublic(ref pub, 0, ref size, null); pub = new byte[size]; rsa.ExportPublic(ref pub, 0, ref size, null);
		TElCustomCryptoKey loaded = Prov.CreateKey(C.SB_ALGORITHM_PK_RSA, 0, null);
		loaded.ImportPublic(pub, 0, size, null);
		Console.WriteLine("RSA public key saved ({0} bytes DER), loaded key verifies: {1}", size, Verify(C.SB_ALGORITHM_PK_RSA, loaded, text, Sign(C.SB_ALGORITHM_PK_RSA, rsa, text, sha256), sha256));

		// The same through the RSA key material and public-key crypto classes; the secret key in PKCS#8 is behind the licence check.
		SBPublicKeyCrypto.TElRSAKeyMaterial km = new SBPublicKeyCrypto.TElRSAKeyMaterial((TElCustomCryptoProvider)null);
		km.Generate(1024);
		SBPublicKeyCrypto.TElRSAPublicKeyCrypto crypto = new SBPublicKeyCrypto.TElRSAPublicKeyCrypto((byte[])C.SB_OID_SHA256_RSAENCRYPTION);
		crypto.KeyMaterial = km;
		byte[] signature = null; int signatureSize = 0;
		crypto.SignDetached(text, 0, text.Length, ref signature, 0, ref signatureSize); signature = new byte[signatureSize];
		crypto.SignDetached(text, 0, text.Length, ref signature, 0, ref signatureSize);
		Console.WriteLine("TElRSAPublicKeyCrypto sha256WithRSA signature {0} bytes: {1}", signatureSize, crypto.VerifyDetached(text, 0, text.Length, signature, 0, signatureSize));
		km.StoreFormat = SBPublicKeyCrypto.TSBKeyStoreFormat.ksfPKCS8;
		byte[] secret = null; int secretSize = 0;
		try { km.SaveSecret(ref secret, 0, ref secretSize); Console.WriteLine("PKCS#8 secret key saved"); }
		catch (SBUtils.EElLicenseError e) { Console.WriteLine("PKCS#8 secret key save refused: {0}", e.Message); }

		// DH: each side's public value g^x, then the shared value from the other's public value.
		TElCustomCryptoKey a = Key(C.SB_ALGORITHM_PK_DH, 512), b = Key(C.SB_ALGORITHM_PK_DH, 512);
		b.SetKeyProp(P.SB_KEYPROP_DH_P, a.GetKeyProp(P.SB_KEYPROP_DH_P, null));
		b.SetKeyProp(P.SB_KEYPROP_DH_G, a.GetKeyProp(P.SB_KEYPROP_DH_G, null));
		a.SetKeyProp(P.SB_KEYPROP_DH_PEER_Y, Crypt(true, C.SB_ALGORITHM_PK_DH, b, new byte[0]));
		b.SetKeyProp(P.SB_KEYPROP_DH_PEER_Y, Crypt(true, C.SB_ALGORITHM_PK_DH, a, new byte[0]));
		byte[] sa = Crypt(false, C.SB_ALGORITHM_PK_DH, a, new byte[0]), sb = Crypt(false, C.SB_ALGORITHM_PK_DH, b, new byte[0]);
		Console.WriteLine("DH   shared secret {0} bytes, both sides agree: {1}", sa.Length, Hex(sa) == Hex(sb) && sa.Length == sb.Length);
		// ECDH (algorithm 29705 on EC keys): the peer's public point in, the shared x coordinate out.
		TElCustomCryptoKey ea = Key(29701, 0, p256), eb = Key(29701, 0, p256);
		byte[] ta = Crypt(false, 29705, ea, Crypt(true, 29705, eb, new byte[0])), tb = Crypt(false, 29705, eb, Crypt(true, 29705, ea, new byte[0]));
		Console.WriteLine("ECDH shared secret {0} bytes, both sides agree: {1}", ta.Length, Convert.ToHexString(ta) == Convert.ToHexString(tb));
		return 0;
	}
}
