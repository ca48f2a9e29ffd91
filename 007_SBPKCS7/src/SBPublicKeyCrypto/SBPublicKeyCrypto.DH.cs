/*
 * Holds key material for the DH algorithm and runs DH operations through pluggable crypto
 * providers. TElDHKeyMaterial wraps a provider key handle, FKey, and exposes its P, G, X, Y and
 * PeerY properties as byte arrays. It can load and save that handle through algorithm identifiers,
 * raw buffers, an ASN.1 INTEGER and XML. TElDHPublicKeyCrypto takes such material and drives a
 * provider context through Init, Update and Final calls, collecting output in a spool until Final
 * writes it out. Each class has a singleton MetaClass that creates instances and reports the
 * class's name and the algorithm it supports.
 */
#nullable disable
#pragma warning disable CS0219

using System;
using System.Security.Cryptography;
using System.Resources;

namespace SBPublicKeyCrypto
{
public partial class TElDHKeyMaterial : TElPublicKeyMaterial
{

	/// <summary>
	/// Only Reset and Assign write this field, so it stays at dhRaw unless it is copied from
	/// another instance.
	/// </summary>
	protected internal TSBDHKeyFormat FKeyFormat;

	/// <summary>
	/// Puts both the key format and the store format back to raw. The constructors call it after
	/// creating the key, and InternalGenerate calls it before generating.
	/// </summary>
	protected internal void Reset()
	{
		FKeyFormat = TSBDHKeyFormat.dhRaw;
		FStoreFormat = (TSBKeyStoreFormat.ksfRaw);
	}

	/// <summary>
	/// The provider key generates itself at the requested size, and Reset runs first so both
	/// formats read raw afterwards. The two trailing and two further null arguments are passed
	/// straight to FKey.Generate.
	/// </summary>
	protected internal override void InternalGenerate(int Bits)
	{
		SBUtils.TSBProgressFunc FProgress;
		{
			FProgress = (FWorkingThread == null) ? null : new SBUtils.TSBProgressFunc((((object)FWorkingThread) as TElPublicKeyMaterialWorkingThread).ProgressHandler);
			Reset();
			FKey.Generate(Bits, null, null, null);
		}
	}

	protected override void Dispose(bool Disposing)
	{
		base.Dispose(Disposing);
	}

	/// <summary>
	/// Always reports the material as valid, whatever the key holds.
	/// </summary>
	protected override bool GetValid()
	{
		return true;
	}

	/// <summary>
	/// The size comes from the provider key, and EstimateOutputSize turns it into bytes.
	/// </summary>
	protected override int GetBits()
	{
		{
			return FKey.Bits;
		}
	}

	/// <summary>
	/// Each getter reads one named property from the provider key, so the value is whatever the
	/// provider returns for that property.
	/// </summary>
	protected internal byte[] GetP()
	{
		return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_P, null);
	}

	protected internal byte[] GetG()
	{
		return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_G, null);
	}

	protected internal byte[] GetX()
	{
		return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_X, null);
	}

	protected internal byte[] GetY()
	{
		return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_Y, null);
	}

	protected internal byte[] GetPeerY()
	{
		return FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_PEER_Y, null);
	}

	/// <summary>
	/// Each setter hands the array to the provider key as the named property. No length or format
	/// check is made here.
	/// </summary>
	protected internal void SetP(byte[] Value)
	{
		FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_P, Value);
	}

	protected internal void SetG(byte[] Value)
	{
		FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_G, Value);
	}

	protected internal void SetX(byte[] Value)
	{
		FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_X, Value);
	}

	protected internal void SetY(byte[] Value)
	{
		FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_Y, Value);
	}

	protected internal void SetPeerY(byte[] Value)
	{
		FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_PEER_Y, Value);
	}

	/// <summary>
	/// Asks the provider for a key handle for algorithm 29703, the same constant the crypto class
	/// checks in IsAlgorithmSupported.
	/// </summary>
	public TElDHKeyMaterial(SBCryptoProv.TElCustomCryptoProvider Prov) : base(Prov)
	{
		FKey = FProvider.CreateKey(29703, 0, null);
		Reset();
	}

	public TElDHKeyMaterial(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(Manager, Prov)
	{
		FKey = FProvider.CreateKey(29703, 0, null);
		Reset();
	}

	/// <summary>
	/// Copies P and G from a DH algorithm identifier into the key. Any other identifier type throws
	/// and changes nothing.
	/// </summary>
	public override void LoadParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
	{
		if (AlgorithmIdentifier is SBAlgorithmIdentifier.TElDHAlgorithmIdentifier)
		{
			P = (((object)AlgorithmIdentifier) as SBAlgorithmIdentifier.TElDHAlgorithmIdentifier).P;
			G = (((object)AlgorithmIdentifier) as SBAlgorithmIdentifier.TElDHAlgorithmIdentifier).G;
		}
		else
			throw new EElPublicKeyCryptoError("Invalid key parameters");
	}

	/// <summary>
	/// Writes the key's P and G into a DH identifier, and also sets its Q to a one-byte array.
	/// </summary>
	public override void SaveParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
	{
		byte[] temp = null;
		if (AlgorithmIdentifier is SBAlgorithmIdentifier.TElDHAlgorithmIdentifier)
		{
			(((object)AlgorithmIdentifier) as SBAlgorithmIdentifier.TElDHAlgorithmIdentifier).P = P;
			(((object)AlgorithmIdentifier) as SBAlgorithmIdentifier.TElDHAlgorithmIdentifier).G = G;
			// SetLength gives temp one element, so Q is always exactly the single byte 2, whatever
			// the key's P and G are.
			SBUtils.__Global.SetLength(ref temp, 1);
			temp[0] = 2;
			(((object)AlgorithmIdentifier) as SBAlgorithmIdentifier.TElDHAlgorithmIdentifier).Q = temp;
		}
		else
			throw new EElPublicKeyCryptoError("Invalid key parameters");
	}

	/// <summary>
	/// The Y slice is stored as the peer Y property, not as Y. Each slice is cloned by start index
	/// and size before it is set, so later changes to the caller's arrays do not reach the key.
	/// </summary>
	public void LoadPublic(byte[] P, int PStartIndex, int PSize, byte[] G, int GStartIndex, int GSize, byte[] Y, int YStartIndex, int YSize)
	{
		FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_P, SBUtils.__Global.CloneBuffer(P, PStartIndex, PSize));
		FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_G, SBUtils.__Global.CloneBuffer(G, GStartIndex, GSize));
		FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_PEER_Y, SBUtils.__Global.CloneBuffer(Y, YStartIndex, YSize));
	}

	/// <summary>
	/// Replaces only the peer Y property, leaving P and G as they are.
	/// </summary>
	public void LoadPeerY(byte[] Y, int YStartIndex, int YSize)
	{
		FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_PEER_Y, SBUtils.__Global.CloneBuffer(Y, YStartIndex, YSize));
	}

	/// <summary>
	/// Encodes the key's Y property as one ASN.1 INTEGER tag. The tag is first encoded into a
	/// scratch buffer only to learn TotalSize, and the finally block frees the tag even when an
	/// exception is thrown.
	/// </summary>
	public override void SavePublic(ref byte[] Buffer, int Index, ref int Size)
	{
		SBASN1Tree.TElASN1SimpleTag Tag = new SBASN1Tree.TElASN1SimpleTag();
		byte[] temp = null;
		try
		{
			Tag.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
			var Cont = FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_DH_Y, null);
			Tag.Content = Cont;
			int TotalSize = 0;
			Tag.SaveToBuffer(ref temp, ref TotalSize);
			// A zero Size or a null Buffer turns the call into a size query: only Size is set, to
			// the encoded length, and nothing is written.
			if ((Size == 0) || (Buffer == null))
				Size = TotalSize;
			else
			{
				// A buffer smaller than the encoding throws. For example, a TotalSize of 260 with
				// a Size of 256 throws and writes nothing.
				if (TotalSize <= Size)
				{
					// At index 0 the tag is written straight into Buffer. At any other index it is
					// encoded into temp, resized to TotalSize, and copied to Buffer[Index].
					if (Index == 0)
						Tag.SaveToBuffer(ref Buffer, ref Size);
					else
					{
						SBUtils.__Global.SetLength(ref temp, TotalSize);
						Tag.SaveToBuffer(ref temp, ref TotalSize);
						if (TotalSize <= Size)
							SBUtils.__Global.Move(temp, 0, Buffer, Index, TotalSize);
						// Size is set to the encoded length, so a caller that passed a larger
						// buffer learns how many bytes are used.
						Size = TotalSize;
					}
				}
				else
					throw new EElPublicKeyCryptoError("Output buffer is too small");
			}
		}
		finally
		{
			object TagObj = Tag;
			SBUtils.__Global.FreeAndNil(ref TagObj);
		}
	}

	/// <summary>
	/// Delegates to the provider key's secret export. The local copy is passed by ref and written
	/// back, so a handle swapped during export ends up in FKey.
	/// </summary>
	public override void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
	{
		var FKeyRef = FKey;
		FKeyRef.ExportSecret(ref Buffer, Index, ref Size, null);
		FKey = FKeyRef;
	}

	/// <summary>
	/// Imports the secret through the provider key, and any handle it changes through the ref is
	/// stored back into FKey.
	/// </summary>
	public override void LoadSecret(byte[] Buffer, int Index, int Size)
	{
		var FKeyRef = FKey;
		FKeyRef.ImportSecret(Buffer, Index, Size, null);
		FKey = FKeyRef;
	}

	/// <summary>
	/// Clears the material, then parses a DHKeyValue element using the name list called
	/// xmlDSAParamNames. The parser must return exactly six entries, or the string is rejected.
	/// </summary>
	public override void LoadFromXML(string Str)
	{
		Clear();
		var parts = __Global.ParseXmlString(Str, "DHKeyValue", __Global.xmlDSAParamNames);
		if ((parts == null) || (((Array) parts).Length != 6))
			throw new EElPublicKeyCryptoError("Invalid XML string");
		// An empty entry 1 takes the value of entry 4, and an empty entry 2 takes the value of
		// entry 5.
		var tmp = parts[1];
		if (((tmp == null) ? 0 : ((Array) tmp).Length) == 0)
			parts[1] = parts[4];
		tmp = parts[2];
		if (((tmp == null) ? 0 : ((Array) tmp).Length) == 0)
			parts[2] = parts[5];
		// After that fallback, entries 0, 1 and 2 must all be non-empty. They become P, G and the
		// peer Y in LoadPublic.
		if ((((tmp = parts[0]) == null) ? 0 : ((Array) tmp).Length) == 0 || (((tmp = parts[1]) == null) ? 0 : ((Array) tmp).Length) == 0 || (((tmp = parts[2]) == null) ? 0 : ((Array) tmp).Length) == 0)
			throw new EElPublicKeyCryptoError("Invalid XML string");
		// A non-empty entry 4 throws "Unsupported operation", so only parameters and a public
		// value are ever loaded here.
		tmp = parts[4];
		if (((tmp == null) ? 0 : ((Array) tmp).Length) > 0)
			throw new EElPublicKeyCryptoError("Unsupported operation");
		LoadPublic(parts[0], 0, ((parts[0] == null) ? 0 : ((Array) parts[0]).Length), parts[1], 0, ((parts[1] == null) ? 0 : ((Array) parts[1]).Length), parts[2], 0, ((parts[2] == null) ? 0 : ((Array) parts[2]).Length));
	}

	/// <summary>
	/// Writes Base64 P, G and Y, plus X when the private form is asked for and the secret is
	/// present. If neither the secret nor the public part is present, it returns an empty string.
	/// </summary>
	public override string SaveToXML(bool IncludePrivateKey = false)
	{
		string result = "";
		if (IncludePrivateKey && SecretKey)
			result = string.Format("<DHKeyValue><P>{0}</P><G>{1}</G><Y>{2}</Y><X>{3}</X></DHKeyValue>", __Global.ConvertToBase64String(P), __Global.ConvertToBase64String(G), __Global.ConvertToBase64String(Y), __Global.ConvertToBase64String(X));
		else
		    if (PublicKey)
			result = string.Format("<DHKeyValue><P>{0}</P><G>{1}</G><Y>{2}</Y></DHKeyValue>", __Global.ConvertToBase64String(P), __Global.ConvertToBase64String(G), __Global.ConvertToBase64String(Y));
		return result;
	}


	/// <summary>
	/// Only another DH material is accepted. The current key is released first, then replaced by a
	/// clone made by the source key's own provider, and the format, provider and manager are taken
	/// from the source.
	/// </summary>
	public override void Assign(SBCustomCrypto.TElKeyMaterial Source)
	{
		if (!(Source is TElDHKeyMaterial))
			throw new EElPublicKeyCryptoError("Invalid key material type");
		FProvider.ReleaseKey(ref FKey);
		FKey = ((TElDHKeyMaterial)(((object)Source) as SBPublicKeyCrypto.TElDHKeyMaterial)).FKey.CryptoProvider.CloneKey(((TElDHKeyMaterial)(((object)Source) as SBPublicKeyCrypto.TElDHKeyMaterial)).FKey);
		FKeyFormat = ((TElDHKeyMaterial)(((object)Source) as SBPublicKeyCrypto.TElDHKeyMaterial)).FKeyFormat;
		FProvider = ((TElDHKeyMaterial)(((object)Source) as SBPublicKeyCrypto.TElDHKeyMaterial)).FProvider;
		FProviderManager = ((TElDHKeyMaterial)(((object)Source) as SBPublicKeyCrypto.TElDHKeyMaterial)).FProviderManager;
	}

	/// <summary>
	/// Builds a fresh instance on this provider, then copies everything, key handle included,
	/// through Assign.
	/// </summary>
	public override SBCustomCrypto.TElKeyMaterial Clone()
	{
		SBCustomCrypto.TElKeyMaterial result = new TElDHKeyMaterial(FProvider);
		result.Assign(this);
		return result;
	}

	/// <summary>
	/// Returns false for a non-DH source or when only one side holds a public part. When both hold
	/// secrets and PublicOnly is false, the result comes from the keys' own comparison.
	/// </summary>
	public override bool Equals(SBCustomCrypto.TElKeyMaterial Source, bool PublicOnly)
	{
		byte[] Mod1 = null, Mod2 = null;
		bool result = false;
		SBUtils.__Global.SetLength(ref Mod1, 0);
		SBUtils.__Global.SetLength(ref Mod2, 0);
		if (!(Source is TElDHKeyMaterial))
			return result;
		if (Key.IsPublic != Source.Key.IsPublic)
			return result;
		if (Key.IsSecret && Source.Key.IsSecret && !PublicOnly)
		{
			result = Key.Equals(Source.Key, false, null);
			return result;
		}
		// G, then P, then Y are compared byte for byte, and lengths must match too. Once one
		// comparison fails, result stays false because every later check requires it to be true.
		result = true;
		Mod1 = ((TElDHKeyMaterial)(((object)Source) as SBPublicKeyCrypto.TElDHKeyMaterial)).GetG();
		Mod2 = GetG();
		if (result && ((Mod1 == null) ? 0 : ((Array) Mod1).Length) == ((Mod2 == null) ? 0 : ((Array) Mod2).Length) && SBUtils.__Global.CompareMem(Mod2, 0, Mod1, 0, ((Mod2 == null) ? 0 : ((Array) Mod2).Length)))
			result = true;
		else
			result = false;
		Mod1 = ((TElDHKeyMaterial)(((object)Source) as SBPublicKeyCrypto.TElDHKeyMaterial)).GetP();
		Mod2 = GetP();
		if (result && ((Mod1 == null) ? 0 : ((Array) Mod1).Length) == ((Mod2 == null) ? 0 : ((Array) Mod2).Length) && SBUtils.__Global.CompareMem(Mod2, 0, Mod1, 0, ((Mod2 == null) ? 0 : ((Array) Mod2).Length)))
			result = true;
		else
			result = false;
		Mod1 = ((TElDHKeyMaterial)(((object)Source) as SBPublicKeyCrypto.TElDHKeyMaterial)).GetY();
		Mod2 = GetY();
		if (result && ((Mod1 == null) ? 0 : ((Array) Mod1).Length) == ((Mod2 == null) ? 0 : ((Array) Mod2).Length) && SBUtils.__Global.CompareMem(Mod2, 0, Mod1, 0, ((Mod2 == null) ? 0 : ((Array) Mod2).Length)))
			result = true;
		else
			result = false;
		return result;
	}


	public override void ClearSecret()
	{
		var FKeyRef = FKey;
		FKeyRef.ClearSecret();
		FKey = FKeyRef;
	}

	public override void ClearPublic()
	{
		var FKeyRef = FKey;
		FKeyRef.ClearPublic();
		FKey = FKeyRef;
	}

	public override TElPublicKeyMaterial.MetaClass GetMetaClass()
	{
		return TElDHKeyMaterial.MetaClass.instance;
	}

	/// <summary>
	/// Read-only. Only Reset and Assign set the backing field.
	/// </summary>
	public TSBDHKeyFormat KeyFormat { get { return FKeyFormat; } }

	public byte[] P
	{
		get
		{
			return GetP();
		}

		set
		{
			SetP(value);
		}
	}

	public byte[] G
	{
		get
		{
			return GetG();
		}

		set
		{
			SetG(value);
		}
	}

	public byte[] X
	{
		get
		{
			return GetX();
		}

		set
		{
			SetX(value);
		}
	}

	public byte[] Y
	{
		get
		{
			return GetY();
		}

		set
		{
			SetY(value);
		}
	}

	/// <summary>
	/// Holds the other party's public value, which both LoadPublic and LoadPeerY write.
	/// </summary>
	public byte[] PeerY
	{
		get
		{
			return GetPeerY();
		}

		set
		{
			SetPeerY(value);
		}
	}

	/// <summary>
	/// A singleton factory that lets code holding only the metaclass create DH key material with
	/// any of the three constructors.
	/// </summary>
	public class MetaClass : TElPublicKeyMaterial.MetaClass
	{
		protected internal MetaClass() : base()
		{
		}

		public new static MetaClass Instance { get { return instance; } }
		internal new static readonly MetaClass instance = new MetaClass();

		public override Type ActualType { get { return typeof(TElDHKeyMaterial); } }
		public override object @new() { return new TElDHKeyMaterial(); }
		public override object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) { return new TElDHKeyMaterial(Manager, Prov); }
		public override object @new(SBCryptoProv.TElCustomCryptoProvider Prov) { return new TElDHKeyMaterial(Prov); }
	}
}

public partial class TElDHPublicKeyCrypto : TElPublicKeyCrypto
{

	/// <summary>
	/// Accumulates every byte produced by the Update and Final calls. The Init calls empty it, and
	/// only the Final calls write it out.
	/// </summary>
	protected internal byte[] FSpool;
	/// <summary>
	/// Starts as dhpktRaw in both constructors shown and can only change through SetCryptoType.
	/// </summary>
	protected internal TSBDHPublicKeyCryptoType FCryptoType;

	/// <summary>
	/// Needs key material that holds a public part. It clears the spool, then opens a provider
	/// context for algorithm 29703 on the material's key, with parameters filled by
	/// AdjustContextProps. The parameters object is freed whether or not the init succeeds.
	/// </summary>
	protected internal override void
		EncryptInit()
	{
		if (FKeyMaterial == null)
			throw new EElPublicKeyCryptoError("Bad key material");

		if (!FKeyMaterial.PublicKey)
			throw new EElPublicKeyCryptoError("Bad key material");

		SBUtils.__Global.SetLength(ref FSpool, 0);

		SBCryptoProv.TElCPParameters Params = new SBCryptoProv.TElCPParameters();
		try
		{
			AdjustContextProps(Params);
			FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoEncrypt, 29703, Params).EncryptInit(29703, 0, FKeyMaterial.FKey, Params, null, null);
		}
		finally
		{
			object ParamsObj = Params;
			SBUtils.__Global.FreeAndNil(ref ParamsObj);
		}
	}


	/// <summary>
	/// Uses a two-pass pattern: the first call passes a null buffer to learn the output size, the
	/// spool grows by that much, the second call writes at the old end, and the spool is trimmed to
	/// what was really written.
	/// </summary>
	protected internal override void
		EncryptUpdate(byte[] Buffer, int Index, int Size)
	{
		SBCryptoProv.TElCustomCryptoProvider FProvider = FContext.CryptoProvider;
		byte[] Dummy = null;
		int OurOutSz = 0;
		FProvider.EncryptUpdate(FContext, Buffer, Index, Size, ref Dummy, 0, ref OurOutSz, null, null, null);
		int tmpSize = (FSpool == null) ? 0 : ((Array) FSpool).Length;
		SBUtils.__Global.SetLength(ref FSpool, tmpSize + OurOutSz);
		FProvider.EncryptUpdate(FContext, Buffer, Index, Size, ref FSpool, tmpSize, ref OurOutSz, null, null, null);
		// For example, with a 10-byte spool and a reported size of 16, the spool grows to 26. If
		// the second call writes 12 bytes, the spool is trimmed to 22.
		SBUtils.__Global.SetLength(ref FSpool, tmpSize + OurOutSz);
	}

	/// <summary>
	/// Uses the same two-pass growth as EncryptUpdate for the final output, then passes the whole
	/// spool to WriteToOutput and releases the context. Update cannot be called again without a new
	/// Init.
	/// </summary>
	protected internal override void
		EncryptFinal()
	{
		SBCryptoProv.TElCustomCryptoProvider FProvider = FContext.CryptoProvider;
		byte[] Dummy = null;
		int OurOutSz = 0;
		FProvider.EncryptFinal(FContext, ref Dummy, 0, ref OurOutSz, null, null, null);
		int tmpSize = (FSpool == null) ? 0 : ((Array) FSpool).Length;
		SBUtils.__Global.SetLength(ref FSpool, tmpSize + OurOutSz);
		FProvider.EncryptFinal(FContext, ref FSpool, tmpSize, ref OurOutSz, null, null, null);
		SBUtils.__Global.SetLength(ref FSpool, tmpSize + OurOutSz);
		WriteToOutput(FSpool, 0, (FSpool == null) ? 0 : ((Array) FSpool).Length);
		FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
	}

	/// <summary>
	/// Unlike EncryptInit, it only requires that key material is set, not that the material holds a
	/// public part.
	/// </summary>
	protected internal override void
		DecryptInit()
	{
		if (FKeyMaterial == null)
			throw new EElPublicKeyCryptoError("Bad key material");

		SBUtils.__Global.SetLength(ref FSpool, 0);

		SBCryptoProv.TElCPParameters Params = new SBCryptoProv.TElCPParameters();
		try
		{
			AdjustContextProps(Params);
			FContext = GetSuitableCryptoProvider(TSBPublicKeyOperation.pkoDecrypt, 29703, Params).DecryptInit(29703, 0, FKeyMaterial.FKey, Params, null, null);
		}
		finally
		{
			object ParamsObj = Params;
			SBUtils.__Global.FreeAndNil(ref ParamsObj);
		}
	}

	/// <summary>
	/// Uses the same size-query, grow, write and trim sequence as EncryptUpdate, but through the
	/// provider's decrypt calls.
	/// </summary>
	protected internal override void
		DecryptUpdate(byte[] Buffer, int Index, int Size)
	{
		SBCryptoProv.TElCustomCryptoProvider FProvider = FContext.CryptoProvider;
		byte[] Dummy = null;
		int OurOutSz = 0;
		FProvider.DecryptUpdate(FContext, Buffer, Index, Size, ref Dummy, 0, ref OurOutSz, null, null, null);
		int tmpSize = (FSpool == null) ? 0 : ((Array) FSpool).Length;
		SBUtils.__Global.SetLength(ref FSpool, tmpSize + OurOutSz);
		FProvider.DecryptUpdate(FContext, Buffer, Index, Size, ref FSpool, tmpSize, ref OurOutSz, null, null, null);
		SBUtils.__Global.SetLength(ref FSpool, tmpSize + OurOutSz);
	}

	/// <summary>
	/// Finishes the decryption into the spool, writes the entire spool out, and releases the
	/// context.
	/// </summary>
	protected internal override void
		DecryptFinal()
	{
		SBCryptoProv.TElCustomCryptoProvider FProvider = FContext.CryptoProvider;
		byte[] Dummy = null;
		int OurOutSz = 0;
		FProvider.DecryptFinal(FContext, ref Dummy, 0, ref OurOutSz, null, null, null);
		int tmpSize = (FSpool == null) ? 0 : ((Array) FSpool).Length;
		SBUtils.__Global.SetLength(ref FSpool, tmpSize + OurOutSz);
		FProvider.DecryptFinal(FContext, ref FSpool, tmpSize, ref OurOutSz, null, null, null);
		SBUtils.__Global.SetLength(ref FSpool, tmpSize + OurOutSz);
		WriteToOutput(FSpool, 0, (FSpool == null) ? 0 : ((Array) FSpool).Length);
		FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
	}

	/// <summary>
	/// Sign and verify throw before the key material is even checked. For encrypt and decrypt,
	/// input longer than Bits &gt;&gt; 3 bytes is rejected. The estimate for every other operation
	/// is also Bits &gt;&gt; 3, so a 2048-bit key gives 256, and an input of 300 bytes throws.
	/// </summary>
	protected internal override int EstimateOutputSize(byte[] InBuffer, int InIndex, int InSize, TSBPublicKeyOperation Operation)
	{
		int result;
		switch (Operation)
		{
			case SBPublicKeyCrypto.TSBPublicKeyOperation.pkoSign:
			case SBPublicKeyCrypto.TSBPublicKeyOperation.pkoVerify:
				throw new EElPublicKeyCryptoError("Algorithm does not support signing");
		}
		if (!(KeyMaterial is TElDHKeyMaterial))
			throw new EElPublicKeyCryptoError("Bad key material");
		switch (Operation)
		{
			case SBPublicKeyCrypto.TSBPublicKeyOperation.pkoEncrypt:
			case SBPublicKeyCrypto.TSBPublicKeyOperation.pkoDecrypt:

				if (InSize > (FKeyMaterial.Bits >> 3))
					throw new EElPublicKeyCryptoError("Input is too long");
				break;
		}
		result = FKeyMaterial.Bits >> 3;
		return result;
	}

	/// <summary>
	/// Ignored without an error while an operation is busy, so the type cannot change partway
	/// through an operation.
	/// </summary>
	protected internal void
		SetCryptoType(TSBDHPublicKeyCryptoType Value)
	{
		if (FBusy)
			return;
		FCryptoType = Value;
	}

	protected internal override bool
		GetSupportsEncryption()
	{
		return true;
	}

	protected internal override bool
		GetSupportsSigning()
	{
		return false;
	}

	/// <summary>
	/// Like SetCryptoType, it does nothing while busy. Otherwise it accepts only DH key material.
	/// </summary>
	protected internal override void
		SetKeyMaterial(TElPublicKeyMaterial Material)
	{
		if (FBusy)
			return;
		if (!(Material is TElDHKeyMaterial))
			throw new EElPublicKeyCryptoError("Bad key material");

		FKeyMaterial = Material;
	}



	public TElDHPublicKeyCrypto(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
	{
		FCryptoType = (TSBDHPublicKeyCryptoType.dhpktRaw);

	}

	public TElDHPublicKeyCrypto(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(Manager, CryptoProvider)
	{
		FCryptoType = (TSBDHPublicKeyCryptoType.dhpktRaw);

	}

	/// <summary>
	/// Only checks the identifier's type. No value is read from a DH identifier, and any other type
	/// throws.
	/// </summary>
	public override void LoadParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
	{
		if (AlgorithmIdentifier is SBAlgorithmIdentifier.TElDHAlgorithmIdentifier)
			return;
		throw new EElPublicKeyCryptoError("Invalid algorithm identifier");
	}

	public override void SaveParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
	{
		if (AlgorithmIdentifier is SBAlgorithmIdentifier.TElDHAlgorithmIdentifier)
			return;
		throw new EElPublicKeyCryptoError("Invalid algorithm identifier");
	}

	public override TElPublicKeyCrypto.MetaClass GetMetaClass()
	{
		return TElDHPublicKeyCrypto.MetaClass.instance;
	}

	/// <summary>
	/// These static helpers forward to the singleton metaclass, so they give the same answers as
	/// its overrides.
	/// </summary>
	protected internal static string GetDescription()
	{
		return TElDHPublicKeyCrypto.MetaClass.instance.GetDescription();
	}

	protected internal static string GetName()
	{
		return TElDHPublicKeyCrypto.MetaClass.instance.GetName();
	}

	protected internal static bool IsAlgorithmSupported(byte[] OID)
	{
		return TElDHPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(OID);
	}

	protected internal static bool IsAlgorithmSupported(int Alg)
	{
		return TElDHPublicKeyCrypto.MetaClass.instance.IsAlgorithmSupported(Alg);
	}

	public TSBDHPublicKeyCryptoType CryptoType
	{
		get
		{
			return FCryptoType;
		}

		set
		{
			SetCryptoType(value);
		}
	}

	/// <summary>
	/// A singleton factory for TElDHPublicKeyCrypto that also supplies the name "DH" and the
	/// algorithm check.
	/// </summary>
	public class MetaClass : TElPublicKeyCrypto.MetaClass
	{
		protected internal MetaClass() : base()
		{
		}

		public new static MetaClass Instance { get { return instance; } }
		internal new static readonly MetaClass instance = new MetaClass();

		public override Type ActualType { get { return typeof(TElDHPublicKeyCrypto); } }
		public override object @new() { return new TElDHPublicKeyCrypto(); }
		public override object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) { return new TElDHPublicKeyCrypto(Manager, CryptoProvider); }
		public override object @new(int Alg, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) { return new TElDHPublicKeyCrypto(Alg, Manager, CryptoProvider); }
		public override object @new(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider) { return new TElDHPublicKeyCrypto(OID, Manager, CryptoProvider); }
		public override object @new(int Alg, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) { return new TElDHPublicKeyCrypto(Alg, CryptoProvider); }
		public override object @new(byte[] OID, SBCryptoProv.TElCustomCryptoProvider CryptoProvider = null) { return new TElDHPublicKeyCrypto(OID, CryptoProvider); }
		public override object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) { return new TElDHPublicKeyCrypto(CryptoProvider); }
		protected internal override string GetDescription() { return "Implements base DH key exchange functionality"; }
		protected internal override string GetName() { return "DH"; }
		/// <summary>
		/// No OID is accepted. Only the integer algorithm 29703 is, which is the same constant used
		/// to create keys and contexts above.
		/// </summary>
		protected internal override bool IsAlgorithmSupported(byte[] OID) { return false; }
		protected internal override bool IsAlgorithmSupported(int Alg) { return Alg == 29703; }
	}
}
}

#pragma warning restore CS0219
#nullable restore
