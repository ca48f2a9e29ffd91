/*
 * Performs Diffie-Hellman modular exponentiation through the built-in public-key interface, with
 * encryption and decryption as one-shot operations over bytes gathered in a spool. Callers run
 * EncryptInit or DecryptInit to check the key and empty the spool, then any number of Update calls
 * to append bytes, then the matching Final. The Final call raises g (encrypt) or the peer's Y
 * (decrypt) to the spooled value modulo p and writes the result through WriteToOutput. If no input
 * was fed, the key's X is used as the exponent instead. The nested MetaClass is a singleton
 * factory that reports the name and description and accepts one algorithm number.
 */
using System;
using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBMath;
using static SBUtils.__Global;
using static SBMath.__Global;
using static SBCryptoProv.__Global;

namespace SBCryptoProvBuiltInPKI
{

public class TElBuiltInDHPublicKeyCrypto : TElBuiltInPublicKeyCrypto {

	private const int SB_ALGORITHM_DH = 29703;

	/// <summary>
	/// Holds every byte appended by EncryptUpdate or DecryptUpdate since the last Init or Reset;
	/// the Final methods read it as the exponent.
	/// </summary>
	private byte[] FSpool = null;

	protected override bool GetSupportsEncryption() {
		
		return true;
    }
    
	protected override bool GetSupportsSigning() {
		
		return false;
    }
    
	/// <summary>
	/// Material with any other Algorithm is rejected, so the later G, P, X and peer Y lookups read
	/// a DH key.
	/// </summary>
	protected override void SetKeyMaterial(TElCustomCryptoKey Material) {
		if (Material.Algorithm != SB_ALGORITHM_DH) 
  			throw new EElBuiltInCryptoProviderError("Bad key material");
    	FKeyMaterial = Material;
    }
    
	protected override void WriteToOutput(byte[] Buffer, int Index, int Size) {
		base.WriteToOutput(Buffer, Index, Size);
    }
    
	protected override void Reset() {
		base.Reset();
		// Emptying the spool keeps bytes from an earlier operation out of the next exponent.
		SetLength(ref FSpool, 0);
    }
    
	/// <summary>
	/// The spool is dropped only on an explicit dispose; the finally runs base cleanup even if that
	/// step throws.
	/// </summary>
	protected override void Dispose(bool Disposing) {
		if (!IsDisposed)
		{
		try
		{
			if (Disposing)
			FSpool  = null;
		}
		finally
		{
			base.Dispose(Disposing);
		}
		}
	}

	/// <summary>
	/// The OID and Alg arguments are not used; the key material set later fixes the algorithm.
	/// </summary>
	public TElBuiltInDHPublicKeyCrypto(byte[] OID) : base() {
    }

	public TElBuiltInDHPublicKeyCrypto(int Alg) : base() {
    }

	public TElBuiltInDHPublicKeyCrypto() : base() {
    }
    
	public override void EncryptInit() {
		if (FKeyMaterial == null) 
			throw new EElBuiltInCryptoProviderError("Bad key material");
		// Encryption needs public material, while DecryptInit demands secret material.
		if (!FKeyMaterial.IsPublic) 
			throw new EElBuiltInCryptoProviderError("Bad key material");

		SetLength(ref FSpool, 0);
    }
    
	public override void EncryptUpdate(byte[] Buffer, int Index, int Size) {
        // A null spool counts as length zero, so the first append starts at index 0.
        int start = (FSpool != null) ? FSpool.Length : 0;
		SetLength(ref FSpool, start + Size);
		Move(Buffer, Index, FSpool, start, Size);
    }
    
	public override void EncryptFinal() {

        byte[] output = null;
        SetLength(ref output, 0);
        int outputLen;

		byte[] g = KeyMaterial.GetKeyProp(SB_KEYPROP_DH_G, EmptyBuffer);
		byte[] x = KeyMaterial.GetKeyProp(SB_KEYPROP_DH_X, EmptyBuffer);
		byte[] p = KeyMaterial.GetKeyProp(SB_KEYPROP_DH_P, EmptyBuffer);

		TLInt _a, _b, _p, r;
		LCreate(out _a);
		LCreate(out _b);
		LCreate(out _p);
		LCreate(out r);
		try
		{
			PointerToLInt(ref _a, g, ((g != null) ? g.Length : 0));
			// With no input fed, the exponent is the key's own X, so the result is g^x mod p.
			if (FSpool != null && FSpool.Length > 0)
				PointerToLInt(ref _b, FSpool, ((FSpool != null) ? FSpool.Length : 0));
			else
				PointerToLInt(ref _b, x, ((x != null) ? x.Length : 0));
			PointerToLInt(ref _p, p, ((p != null) ? p.Length : 0));

			// r = _a ^ _b mod _p; for example, base 2, exponent 5 and p 23 give 32 mod 23 = 9.
			LMModPower(_a, _b, _p, ref r, null, null, false);

			// The buffer is sized at four bytes per element of r; outputLen is passed by
			// reference, and the value it holds afterwards is the length written.
			outputLen = r.Length * 4;
			SetLength(ref output, outputLen);
			LIntToPointer(r, ref output, ref outputLen);
		
			WriteToOutput(output, 0, outputLen);
		}
		finally
		{
		// The finally frees these values even when the exponentiation or the output write throws.
		LDestroy(ref _a);
		LDestroy(ref _b);
		LDestroy(ref _p);
		LDestroy(ref r);
		}
		
		output = null;
    }
    
	public override void DecryptInit() {
		if (FKeyMaterial == null) 
			throw new EElBuiltInCryptoProviderError("Bad key material");
		if (!FKeyMaterial.IsSecret) 
			throw new EElBuiltInCryptoProviderError("Bad key material");

		SetLength(ref FSpool, 0);
    }
    
	public override void DecryptUpdate(byte[] Buffer, int Index, int Size) {
        int start = (FSpool != null) ? FSpool.Length : 0;
		SetLength(ref FSpool, start + Size);
		Move(Buffer, Index, FSpool, start, Size);
    }
    
	public override void DecryptFinal() {

        byte[] output = null;
        SetLength(ref output, 0);
        int outputLen;

		byte[] p = KeyMaterial.GetKeyProp(SB_KEYPROP_DH_P, EmptyBuffer);
		byte[] PeerY = KeyMaterial.GetKeyProp(SB_KEYPROP_DH_PEER_Y, EmptyBuffer);
		byte[] x = null;

		TLInt _a, _b, _p, r;
		LCreate(out _a);
		LCreate(out _b);
		LCreate(out _p);
		LCreate(out r);
		try
		{
			// The peer's Y is the base, so with no input the result is the shared value Y^x mod p.
			PointerToLInt(ref _a, PeerY, ((PeerY != null) ? PeerY.Length : 0));
			if (FSpool != null && FSpool.Length > 0)
				PointerToLInt(ref _b, FSpool, ((FSpool != null) ? FSpool.Length : 0));
			else
			{
				// X is fetched only here, when the spool is empty.
				x = KeyMaterial.GetKeyProp(SB_KEYPROP_DH_X, EmptyBuffer);
				PointerToLInt(ref _b, x, ((x != null) ? x.Length : 0));
			}
			PointerToLInt(ref _p, p, ((p != null) ? p.Length : 0));

			LMModPower(_a, _b, _p, ref r, null, null, false);

			outputLen = r.Length * 4;
			SetLength(ref output, outputLen);
			LIntToPointer(r, ref output, ref outputLen);
		
			WriteToOutput(output, 0, outputLen);
		}
		finally
		{
		LDestroy(ref _a);
		LDestroy(ref _b);
		LDestroy(ref _p);
		LDestroy(ref r);
		}
		
		output = null;
    }
    
	public override long EstimateOutputSize(byte[] InBuffer, long InIndex, 
		long InSize, TSBBuiltInPublicKeyOperation Operation) {

		// Key size in whole bytes: a 1024-bit key gives 128, and so does a 1025-bit key.
		int bytes = (int)(KeyMaterial.Bits / 8);
		switch(Operation)
		{
		// Signing is refused before the key is checked, so these operations always fail with this
		// message.
		case TSBBuiltInPublicKeyOperation.pkoSign :
		case TSBBuiltInPublicKeyOperation.pkoVerify :
			throw new EElBuiltInCryptoProviderError("Not a signing algorithm");
		}

		if (this.KeyMaterial.Algorithm != SB_ALGORITHM_DH)
    		throw new EElBuiltInCryptoProviderError("Bad key material");

		switch(Operation)
		{
		case TSBBuiltInPublicKeyOperation.pkoEncrypt :
		case TSBBuiltInPublicKeyOperation.pkoDecrypt :
			// With a 128-byte key, an input of 128 bytes passes and 129 bytes throws.
			if (InSize > bytes) 
				throw new EElBuiltInCryptoProviderError("Input too long");
			break;
		}
		// Every operation that gets this far returns the key size in bytes, whatever the input
		// length.
		return bytes;
	}
	public override TElBuiltInPublicKeyCrypto.MetaClass GetMetaClass(){  return MetaClass.instance; }

	protected static string GetDescription(){  return MetaClass.instance.GetDescription(); }

	protected static string GetName(){  return MetaClass.instance.GetName(); }

	protected static bool IsAlgorithmSupported(byte[] OID){  return MetaClass.instance.IsAlgorithmSupported(OID); }

	protected static bool IsAlgorithmSupported(int Alg){  return MetaClass.instance.IsAlgorithmSupported(Alg); }

	public class MetaClass : TElBuiltInPublicKeyCrypto.MetaClass {
		protected internal MetaClass(): base() {}
		internal static readonly MetaClass instance = new MetaClass();
		public static MetaClass Instance{
			get { return instance; }
		}

		public override System.Type ActualType {
			get { return typeof(TElBuiltInDHPublicKeyCrypto); }
		}

		public override object @new() { return new TElBuiltInDHPublicKeyCrypto();}

		public override object @new(int Alg) { return new TElBuiltInDHPublicKeyCrypto(Alg);}

		public override object @new(byte[] OID) { return new TElBuiltInDHPublicKeyCrypto(OID);}

		protected internal override string GetDescription(){ return "Implements Diffie-Hellman key exchange algorithm"; }

		protected internal override string GetName(){ return "DH"; }

		/// <summary>
		/// OID lookup never matches, so the class is found only by its integer algorithm number.
		/// </summary>
		protected internal override bool IsAlgorithmSupported(byte[] OID){ return false; }

		protected internal override bool IsAlgorithmSupported(int Alg){ return Alg == SB_ALGORITHM_DH; }
	}
}
}
