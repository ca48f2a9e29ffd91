/*
 * Adds IDEA to the built-in crypto provider. One extended provider instance is created lazily,
 * kept in BuiltInCryptoProvEx and registered as a global object. Its symmetric factory registers
 * the base algorithms, plus the IDEA class while SBIDEA.__Global.IdeaEnabled is true. The IDEA
 * class checks key material, expands the 16-byte key through SBIDEA when initialised, and runs
 * each 8-byte block through SBIDEA.__Global.Encrypt in both directions, switching to an inverted
 * schedule for ECB and CBC decryption. Metaclass singletons create instances and answer key-length
 * and support queries.
 */
using System;
using SBASN1;
using SBRSA;
using SBConstants;
using SBRandom;
using SBAES;
using SBIDEA;
using SBRandomProvider;
using SBMath;
using SBDES;
using SBMD5Core;
using SBRandomKAT;
using SBSHA1Core;
using SBSUDES;
using SBTwofish;
using SBUtils;
using SBX509;
namespace SBCryptoProvBuiltInEx {
public sealed class __Global
{
	/// <summary>
	/// Shared by BuiltInCryptoProviderEx and GetDefaultInstance; whichever runs first creates and
	/// registers the provider, and later calls return that same object.
	/// </summary>
	internal static SBCryptoProv.TElCustomCryptoProvider BuiltInCryptoProvEx;
    private __Global(){}

    public static SBCryptoProv.TElCustomCryptoProvider BuiltInCryptoProviderEx()
    {
        if(BuiltInCryptoProvEx == null)
        {
           BuiltInCryptoProvEx = new SBCryptoProvBuiltInEx.TElBuiltInExtendedCryptoProvider(); 
           // Registration happens only at creation, since later calls find the field already set.
           SBUtils.__Global.RegisterGlobalObject(BuiltInCryptoProvEx);
        }
        return BuiltInCryptoProvEx;
    }
}

//******************************************************************************
// TElBuiltInIDEASymmetricCrypto
//******************************************************************************
//
// This class provides IDEA 128-bit encryption.
//

public partial class TElBuiltInIDEASymmetricCrypto : SBCryptoProvBuiltInSym.TElBuiltInSymmetricCrypto
{

/// <summary>
/// Expanded 52-word IDEA subkey schedule filled by InitializeEncryption or InitializeDecryption; it
/// is null until one of them runs, so the block methods depend on that call first.
/// </summary>
protected ushort[] FKey;


protected override void SetKeyMaterial(SBCryptoProv.TElCustomCryptoKey Material)
{

    // The IV must be exactly 8 bytes (one block) or absent; a null IV counts as length 0 and is
    // accepted.
    if (!((Material.IV == null ? 0 : Material.IV.Length) == 8) && !((Material.IV == null ? 0 : Material.IV.Length) == 0))
        throw new SBCryptoProvBuiltInSym.EElSymmetricCryptoError("Invalid key material");
    
    // The key must be exactly 16 bytes; a null value counts as 0 and is rejected.
    if ((Material.Value == null ? 0 : Material.Value.Length) != 16)
        throw new SBCryptoProvBuiltInSym.EElSymmetricCryptoError("Invalid key material");
    
    // The material reaches the base implementation only after both checks pass.
    base.SetKeyMaterial(Material);
}

protected override void EncryptBlock8(ref uint B0, ref uint B1)
{
   SBIDEA.__Global.Encrypt(ref B0, ref B1, FKey);
}

/// <summary>
/// Decryption also calls Encrypt: IDEA decrypts by running the same rounds with the inverted
/// schedule that InitializeDecryption places in FKey.
/// </summary>
protected override void DecryptBlock8(ref uint B0, ref uint B1)
{
   SBIDEA.__Global.Encrypt(ref B0, ref B1, FKey);
}

/// <summary>
/// Used by MetaClass.@new(Mode); fixes an 8-byte block and a 16-byte key without checking any
/// algorithm id.
/// </summary>
public TElBuiltInIDEASymmetricCrypto(SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
{
	FBlockSize = 8;
	FKeySize = 16;
}

/// <summary>
/// Accepts only algorithm id 0x7014; any other id throws EElSymmetricCryptoError with the id in the
/// message.
/// </summary>
public TElBuiltInIDEASymmetricCrypto(int AlgID, [System.Runtime.InteropServices.DefaultParameterValue(SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmDefault)]SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
{
    if (AlgID ==  0x7014)
    {
        FBlockSize = 8;
        FKeySize = 16;
    }
    else    throw new SBCryptoProvBuiltInSym.EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", AlgID));
       
}

/// <summary>
/// Every OID is rejected: the base is built with cmDefault, then this always throws, naming the OID
/// through OIDToStr, in line with IsAlgorithmSupported(byte[]) returning false.
/// </summary>
public TElBuiltInIDEASymmetricCrypto(byte[] AlgOID, [System.Runtime.InteropServices.DefaultParameterValue(SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmDefault)]SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode Mode) : base(SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmDefault)
{
    throw new SBCryptoProvBuiltInSym.EElSymmetricCryptoError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
}



/// <summary>
/// Base initialisation runs first, then the key is expanded into FKey, reusing the array if it
/// already holds 52 words.
/// </summary>
public override void InitializeEncryption()
{
    base.InitializeEncryption();

    SBIDEA.__Global.ExpandKeyForEncryption((byte[])FKeyMaterial.Value, ref FKey);
}

public override void InitializeDecryption()
{
    ushort[] DKey = null;
    base.InitializeDecryption();


    // The encryption schedule is always built first because the decryption schedule is derived
    // from it.
    SBIDEA.__Global.ExpandKeyForEncryption((byte[])FKeyMaterial.Value, ref FKey);

    // Only ECB and CBC get the inverted schedule; any other mode leaves FKey as the encryption
    // schedule for DecryptBlock8.
    switch(FMode)
    {
        case SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmECB:
        case SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmCBC:
        SBIDEA.__Global.ExpandKeyForDecryption(FKey, ref DKey);
        // DKey starts null, so ExpandKeyForDecryption allocates a new array and FKey now refers to
        // a separate decryption schedule.
        FKey = DKey;
        break;
    }
   
}

public override SBCryptoProvBuiltInSym.TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
{
    return TElBuiltInIDEASymmetricCrypto.MetaClass.Instance;
}


/// <summary>
/// These static helpers forward to the shared MetaClass instance, so their answers come from its
/// overrides below.
/// </summary>
protected static void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
{
    TElBuiltInIDEASymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
}

protected static void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
{
    TElBuiltInIDEASymmetricCrypto.MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
}

protected static bool IsAlgorithmSupported(byte[] AlgOID)
{
    return TElBuiltInIDEASymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgOID);
}

protected static bool IsAlgorithmSupported(int AlgID)
{
    return TElBuiltInIDEASymmetricCrypto.MetaClass.instance.IsAlgorithmSupported(AlgID);
}



	/// <summary>This class implements metaclass-specific members of
	/// <see cref="TElBuiltInIDEASymmetricCrypto">TElBuiltInIDEASymmetricCrypto</see>.
	/// </summary>
public class MetaClass : SBCryptoProvBuiltInSym.TElBuiltInSymmetricCrypto.MetaClass
{
	protected internal MetaClass() {}

	public static MetaClass Instance { get { return instance; } }
	internal static readonly MetaClass instance = new MetaClass();

    public override System.Type ActualType { get { return typeof(SBCryptoProvBuiltInEx.TElBuiltInIDEASymmetricCrypto); } }

	public override object @new(
		[System.Runtime.InteropServices.DefaultParameterValue(SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmDefault)]SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode Mode) { return new TElBuiltInIDEASymmetricCrypto(Mode); }
	
	public override object @new(byte[] AlgOID,
		[System.Runtime.InteropServices.DefaultParameterValue(SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmDefault)]SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode Mode) { return new TElBuiltInIDEASymmetricCrypto(AlgOID, Mode); }
	
    public override object @new(int AlgID,
		[System.Runtime.InteropServices.DefaultParameterValue(SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode.cmDefault)]SBCryptoProvBuiltInSym.TSBBuiltInSymmetricCryptoMode Mode) { return new TElBuiltInIDEASymmetricCrypto(AlgID, Mode); }

	/// <summary>
	/// Both overloads return a 16-byte key and an 8-byte block for any input, even an OID or id
	/// that IsAlgorithmSupported rejects.
	/// </summary>
	protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen )
	{
		KeyLen = 16;
		BlockLen = 8;
	}
	
	protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen )
	{

            KeyLen = 16;
            BlockLen = 8;
	}

	
	/// <summary>
	/// No OID is recognised, so an OID lookup never selects this class.
	/// </summary>
	protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
	{
		return false; 
	}
	
    /// <summary>
    /// Only id 0x7014 is recognised, the same id the int constructor accepts.
    /// </summary>
    protected internal override bool IsAlgorithmSupported(int AlgID)
	{
        if (AlgID ==  0x7014)
            return true;
        else
            return false; 
    }
}
}

//******************************************************************************
// TElBuiltInExtendedSymmetricCryptoFactory
//******************************************************************************

internal class TElBuiltInExtendedSymmetricCryptoFactory : SBCryptoProvBuiltInSym.TElBuiltInSymmetricCryptoFactory
{
    /// <summary>
    /// Base algorithms are registered first; IDEA is added only if IdeaEnabled is true at the
    /// moment this runs.
    /// </summary>
    protected internal override void RegisterDefaultClasses(){
        
         base.RegisterDefaultClasses();
         
        if (SBIDEA.__Global.IdeaEnabled)
            RegisterClass(TElBuiltInIDEASymmetricCrypto.MetaClass.Instance);

    }

}

public class TElBuiltInExtendedCryptoProvider : SBCryptoProvBuiltIn.TElBuiltInCryptoProvider
{
	/// <summary>This class implements metaclass-specific members of
	/// <see cref="TElBuiltInExtendedCryptoProvider">TElBuiltInExtendedCryptoProvider</see>.
	/// </summary>
	public class MetaClass : SBCryptoProvBuiltIn.TElBuiltInCryptoProvider.MetaClass
	{
		protected internal MetaClass() {}

		public static MetaClass Instance { get { return instance; } }
		internal static readonly MetaClass instance = new MetaClass();
		
		public override System.Type ActualType { get { return typeof(SBCryptoProvBuiltInEx.TElBuiltInExtendedCryptoProvider); } }
		
		/// <summary>
		/// Passes the shared metaclass instance to DoSetAsDefault, making the extended provider
		/// type the default.
		/// </summary>
		public override void SetAsDefault()
		{
			DoSetAsDefault(TElBuiltInExtendedCryptoProvider.MetaClass.instance);
		}
		
		public override object @new() { return new TElBuiltInExtendedCryptoProvider(); }
	}

    /// <summary>
    /// Supplying the extended factory is what makes IDEA available through this provider.
    /// </summary>
    protected internal override object CreateSymmetricCryptoFactory()
    {
        return new SBCryptoProvBuiltInEx.TElBuiltInExtendedSymmetricCryptoFactory();
    }
    
    /// <summary>
    /// Returns the same lazily created instance as BuiltInCryptoProviderEx, whichever provider
    /// object it is called on.
    /// </summary>
    public override SBCryptoProv.TElCustomCryptoProvider GetDefaultInstance()
    {
        if (__Global.BuiltInCryptoProvEx == null)
        {
            __Global.BuiltInCryptoProvEx = new SBCryptoProvBuiltInEx.TElBuiltInExtendedCryptoProvider();
            SBUtils.__Global.RegisterGlobalObject(__Global.BuiltInCryptoProvEx);
        }
        return __Global.BuiltInCryptoProvEx;
    }
    
    public override SBCryptoProv.TElCustomCryptoProvider.MetaClass GetMetaClass()
    {
        return TElBuiltInExtendedCryptoProvider.MetaClass.instance;
    }

    /// <summary>
    /// Sets this provider as the default crypto provider.
    /// </summary>
	public static void SetAsDefault()   
    {
        TElBuiltInExtendedCryptoProvider.MetaClass.instance.SetAsDefault();
    }

}
}
