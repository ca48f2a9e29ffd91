/*
 * Defines the hash error types and a built-in MAC key that holds raw key bytes plus an optional
 * nonce. The key reports itself as public, exportable, valid and non-persistent, so its bytes move
 * only through the public import and export paths, while the secret ones do nothing or report
 * zero. Bytes enter through Generate (random), ImportPublic or the value and IV setters, and leave
 * through ExportPublic or the getters. A nested metaclass singleton lets a provider create
 * instances without naming the class.
 */
namespace SBCryptoProvBuiltInHash
{
using System;
using System.Runtime.InteropServices;

using SBUtils;
using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBSHA2;
using static SBUtils.__Global;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class EElHashFunctionError : SBCryptoProv.EElCryptoProviderError
{
  public EElHashFunctionError(String Message) : base(Message) { }
  
  public EElHashFunctionError(String Message, int Code, [DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake) { }

  public EElHashFunctionError(String Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake) { }
}

/// <summary>
/// Subclass of the hash error, so a handler for the general hash error also catches it.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class EElHashFunctionUnsupportedError : EElHashFunctionError
{
  public EElHashFunctionUnsupportedError(String Message) : base(Message) { }
  
  public EElHashFunctionUnsupportedError(String Message, int Code, [DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake) { }

  public EElHashFunctionUnsupportedError(String Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake) : base(Message, Code, InsertCodeToErrorMessage, Fake) { }
}

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElBuiltInMACKey : TElBuiltInCryptoKey
{
  protected byte[] FValue;
  protected byte[] FNonce;
  
  protected override bool GetIsPublic()
  {
    return true;
  }

  protected override bool GetIsSecret()
  {
    return false;
  }

  protected override bool GetIsExportable()
  {
    return true;
  }

  protected override bool GetIsPersistent()
  {
    return false;
  }

  protected override bool GetIsValid()
  {
    return true;
  }

  protected override int GetBits()
  {
    // Length in bytes times eight, so an empty or null value gives 0.
    return ((FValue != null) ? FValue.Length : 0) << 3;
  }

  protected override int GetAlgorithm()
  {
    return 0;
  }

  protected override SBCryptoProv.TElCustomCryptoKeyStorage GetKeyStorage()
  {
    return null;
  }

  protected override int GetMode()
  {
    return 0;
  }

  protected override void SetMode(int Value)
  {
  }

  protected override byte[] GetIV()
  {
    // The cast does not copy, so callers get the internal nonce array itself, unlike SetIV, which
    // stores a clone.
    return (byte[])FNonce;
  }

  protected override void SetIV(byte[] Value)
  {
    FNonce = (byte[])CloneArray(Value);
  }

  protected override byte[] GetValue()
  {
    return (byte[])FValue;
  }

  protected override void SetValue(byte[] Value)
  {
    FValue = (byte[])CloneArray(Value);
  }

  protected override void Dispose(bool Disposing)
  {
    // Nothing below runs when this flag is set, not even the base disposal.
    if (em)
      return;
    
    try
    {
      if (Disposing)
      {
        FValue = null;
        FNonce = null;
      }
    }
    finally
    {
      // Runs even if clearing the fields throws, so base cleanup always happens once the flag
      // check passes.
      base.Dispose(Disposing);
    }
  }

  public override void Reset()
  {
    // Only the value is emptied. The nonce stays as it was.
    SetLength(ref FValue, 0);
  }

  public override void Generate(int Bits, [DefaultParameterValue(null)] TElCPParameters Params, [DefaultParameterValue(null)] TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)] object ProgressData)
  {
    // Rounds bits up to whole bytes: 128 bits gives (127>>3)+1 = 16 bytes, and 129 bits gives 17
    // bytes, which GetBits then reports as 136.
    SetLength(ref FValue, ((Bits - 1) >> 3) + 1);
    SBRndGenerate((byte[])FValue, 0, (FValue != null) ? FValue.Length : 0);
  }

  public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, [DefaultParameterValue(null)] TElCPParameters Params)
  {
    // Size sets the key length outright. Any earlier value is replaced.
    SetLength(ref FValue, Size);
    Move((byte[])Buffer, StartIndex, (byte[])FValue, 0, Size);
  }

  public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, [DefaultParameterValue(null)] TElCPParameters Params)
  {
  }

  public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, [DefaultParameterValue(null)] TElCPParameters Params)
  {
    // Size query: with Size 0 or a null buffer, only the needed length is returned and nothing is
    // copied.
    if ((Size == 0) || (Buffer == null))
      Size = (FValue != null) ? FValue.Length : 0;
    else
      if (Size >= ((FValue != null) ? FValue.Length : 0))
      {
        // A larger buffer is accepted. Size is cut to the real length, so a 16-byte key exported
        // with Size 32 copies 16 bytes and returns Size 16.
        Size = (FValue != null) ? FValue.Length : 0;
        Move((byte[])FValue, 0, (byte[])Buffer, StartIndex, Size);
      }
      else
        throw new EElBuiltInCryptoProviderError("Buffer too small");
  }

  public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, [DefaultParameterValue(null)] TElCPParameters Params)
  {
    // The key has no secret part, so a secret export always reports zero bytes.
    Size = 0;
  }

  public override TElCustomCryptoKey Clone([DefaultParameterValue(null)] TElCPParameters Params)
  {
    if (!(FCryptoProvider is TElBuiltInCryptoProvider))
      throw new EElBuiltInCryptoProviderError("Unsupported crypto provider");
    
    TElCustomCryptoKey retval = new TElBuiltInMACKey(FCryptoProvider);
    (retval as TElBuiltInMACKey).Value = FValue; 
    (retval as TElBuiltInMACKey).FNonce = FNonce;
    return retval;
  }

  public override TElCustomCryptoKey ClonePublic([DefaultParameterValue(null)] TElCPParameters Params)
  {
    return Clone(Params);
  }

  public override void ClearPublic()
  {
    Reset();
  }

  public override void ClearSecret()
  {
  }

  public override byte[] GetKeyProp(byte[] PropID, [DefaultParameterValue(null)] byte[] Default)
  {
    return Default;
  }

  public override void SetKeyProp(byte[] PropID, byte[] Value)
  {
  }

  public override void ChangeAlgorithm(int Algorithm)
  {
  }

  public override bool Equals(TElCustomCryptoKey Source, bool PublicOnly, [DefaultParameterValue(null)] TElCPParameters Params)
  {
    byte[] TmpValue = {};
    TElBuiltInMACKey This = this;
    
    try
    {
      bool retval = false;
      
      // GetAlgorithm here always returns 0, so another key matches only if its algorithm is also
      // 0.
      if (This.Algorithm != Source.Algorithm)
        return retval;
      
      SetLength(ref TmpValue, 0);
      retval = true;
      
      TmpValue = (Source as TElBuiltInMACKey).Value;
      // Lengths are compared first, so CompareMem only runs over equal-length arrays. Two empty
      // values count as equal.
      retval = retval && (((FValue != null) ? FValue.Length : 0) == ((TmpValue != null) ? TmpValue.Length : 0)) && (CompareMem((byte[])FValue, 0, (byte[])TmpValue, 0, (FValue != null) ? FValue.Length : 0));
      TmpValue = (Source as TElBuiltInMACKey).FNonce;
      retval = retval && (((FNonce != null) ? FNonce.Length : 0) == ((TmpValue != null) ? TmpValue.Length : 0)) && (CompareMem((byte[])FNonce, 0, (byte[])TmpValue, 0, (FNonce != null) ? FNonce.Length : 0));
      return retval;
    }
    finally
    {
      TmpValue = null;
    }
  }

  public override TElCustomCryptoKey.MetaClass GetMetaClass()
  {
    return MetaClass.Instance;
  }

  public TElBuiltInMACKey(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
  {
  }

  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class MetaClass: TElBuiltInCryptoKey.MetaClass
  {
    /// <summary>
    /// A single shared instance, created once when the class loads.
    /// </summary>
    public static MetaClass Instance 
    {
      get { return instance; }
    }
      
    internal static readonly MetaClass instance = new MetaClass();
    
  protected internal MetaClass() : base()
  {
    
  }

    public override Type ActualType
    {
      get { return typeof(TElBuiltInMACKey); }
    }

  public override object @new(TElCustomCryptoProvider CryptoProvider)
  {
    // Factory used through the metaclass. The new key has an empty value and nonce until Generate
    // or an import fills them.
    return new TElBuiltInMACKey(CryptoProvider);
  }  }
}
}
