/*
 * Wraps a crypto provider's hashing behind a stream-style object. A constructor picks the provider
 * and has it HashInit a context, Update and UpdateStream feed HashUpdate on that context, and
 * Finish returns HashFinal. TElHMACKeyMaterial owns a provider key whose Value and IV carry the
 * key and nonce; a keyed TElHashFunction passes that key's FKey to HashInit and keeps a reference
 * to the same key material object. Reset and setting Key release the context and open a new one.
 * Both classes guard Dispose with a flag, so a repeated call does nothing.
 */
#pragma warning disable 1573, 1591

namespace SBHashFunction
{



/// <summary>
/// Owns one provider key object: Key and Nonce read and write that key's Value and IV, and
/// CryptoProvider reports the provider recorded at construction.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class TElHMACKeyMaterial : SBCustomCrypto.TElKeyMaterial
{


    /// <summary>
    /// The provider key. TElHashFunction reads it directly to pass to HashInit and
    /// GetSuitableProvider, and Dispose releases it through the key's own CryptoProvider.
    /// </summary>
    internal SBCryptoProv.TElCustomCryptoKey FKey;
    /// <summary>
    /// For the key-taking constructors this defaults to the key's own provider, but an explicitly
    /// passed provider is stored instead.
    /// </summary>
    internal SBCryptoProv.TElCustomCryptoProvider FCryptoProvider;
    /// <summary>
    /// Set only by the two constructors that take a manager; it stays null after the others.
    /// </summary>
    internal SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;
    internal bool FDisposed;



    internal byte[] GetKey()
    {
        return FKey.Value;
    }

    internal void SetKey(byte[] Value)
    {
        // Stores what CloneArray returns, not Value itself.
        FKey.Value = SBUtils.__Global.CloneArray(Value);
    }

    internal byte[] GetNonce()
    {
        return FKey.IV;
    }

    internal void SetNonce(byte[] Value)
    {
        FKey.IV = SBUtils.__Global.CloneArray(Value);
    }

    internal SBCryptoProv.TElCustomCryptoProvider GetCryptoProvider()
    {
        return FCryptoProvider;
    }

    /// <summary>
    /// Releases the key only on the explicit-dispose path, so the finalizer path just sets the
    /// flag. base.Dispose runs in finally, so it still runs when ReleaseKey throws, but then
    /// FDisposed stays false.
    /// </summary>
    protected override void Dispose(bool Disposing)
    {
        if (!FDisposed)
        {
            try
            {
                if (Disposing)
                {
                    if (FKey != null)
                        FKey.CryptoProvider.ReleaseKey(ref FKey);
                    System.GC.SuppressFinalize(this);
                }
                FDisposed = true;
            }
            finally
            {
                base.Dispose(Disposing);
            }
        }
    }

    /// <summary>
    /// With no provider, asks the default manager for one using 11 and 29448. The chosen provider
    /// then creates a new key with the same 29448, and no manager is stored.
    /// </summary>
    public TElHMACKeyMaterial([System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider Prov)
    {
        if (Prov == null)
            Prov = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().GetSuitableProvider(11, 29448, 0, null, null);
        FKey = Prov.CreateKey(29448, 0, null);
        FCryptoProvider = Prov;
        FDisposed = false;
    }

    /// <summary>
    /// Adopts an existing key instead of creating one, and this object's Dispose later releases it.
    /// A null Prov falls back to Key.CryptoProvider, so Key must not be null.
    /// </summary>
    public TElHMACKeyMaterial(SBCryptoProv.TElCustomCryptoKey Key, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider Prov)
    {
        if (Prov == null)
            Prov = Key.CryptoProvider;
        FKey = Key;
        FCryptoProvider = Prov;
        FDisposed = false;
    }

    /// <summary>
    /// Lookup goes through Manager, or through the default manager when Manager is null, and
    /// whichever manager was used is stored. When Prov is given, Manager is stored exactly as
    /// passed, possibly null.
    /// </summary>
    public TElHMACKeyMaterial(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
    {
        if (Prov == null)
        {
            if (Manager == null)
                Manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
            Prov = Manager.GetSuitableProvider(11, 29448, 0, null, null);
        }
        FKey = Prov.CreateKey(29448, 0, null);
        FCryptoProvider = Prov;
        FCryptoProviderManager = Manager;
        FDisposed = false;
    }

    /// <summary>
    /// Adopts Key like the two-argument form and stores Manager as passed; no default manager is
    /// looked up.
    /// </summary>
    public TElHMACKeyMaterial(SBCryptoProv.TElCustomCryptoKey Key, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
    {
        if (Prov == null)
            Prov = Key.CryptoProvider;
        FKey = Key;
        FCryptoProvider = Prov;
        FCryptoProviderManager = Manager;
        FDisposed = false;
    }

    public byte[] Key
    {
        get { return GetKey(); }
        set { SetKey(value); }
    }

    /// <summary>
    /// Nonce maps to the provider key's IV.
    /// </summary>
    public byte[] Nonce
    {
        get { return GetNonce(); }
        set { SetNonce(value); }
    }

    public SBCryptoProv.TElCustomCryptoProvider CryptoProvider
    {
        get { return GetCryptoProvider(); }
    }
}

/// <summary>
/// Holds one provider hash context at a time in FContext. The constructors that take only a
/// provider or a manager leave FContext null: Reset then does nothing, Update and Finish hand a
/// null context to the provider, and Algorithm throws NullReferenceException.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class TElHashFunction : SBUtils.TSBDisposableBase
{


    /// <summary>
    /// Update, UpdateStream, Finish and Reset's re-init all go to this provider, whichever provider
    /// created the current FContext.
    /// </summary>
    private SBCryptoProv.TElCustomCryptoProvider FCryptoProvider;
    /// <summary>
    /// Set only by the manager-taking constructors that create a context; it is read only by Clone.
    /// </summary>
    private SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;
    private SBCryptoProv.TElCustomCryptoContext FContext;
    /// <summary>
    /// Caller's key material, shared rather than owned. Reset re-inits with its FKey, and Dispose
    /// here leaves it alone.
    /// </summary>
    private TElHMACKeyMaterial FKey;
    private bool FDisposed;



    /// <summary>
    /// Single route into HashUpdate for ranged data, used by Update(buffer, start, count) and
    /// UpdateStream.
    /// </summary>
    private void UpdateDigest(byte[] Buffer, int StartIndex, int Count)
    {
        FCryptoProvider.HashUpdate(FContext, Buffer, StartIndex, Count, null, null, null);
    }

    private int GetAlgorithm()
    {
        return FContext.Algorithm;
    }

    /// <summary>
    /// Replacing the key calls Reset, which discards data already hashed and re-inits with the new
    /// key's FKey; a null value gives an unkeyed context. When FContext is null, no context is
    /// created.
    /// </summary>
    private void SetKey(TElHMACKeyMaterial Value)
    {
        FKey = Value;
        Reset();
    }

    private TElHMACKeyMaterial GetKey()
    {
        return FKey;
    }

    /// <summary>
    /// Only swaps the provider and leaves FContext as it is, so later calls send the existing
    /// context to the new provider.
    /// </summary>
    private void SetCryptoProvider(SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        FCryptoProvider = CryptoProvider;
    }

    private SBCryptoProv.TElCustomCryptoProvider GetCryptoProvider()
    {
        return FCryptoProvider;
    }

    /// <summary>
    /// Releases the context through the provider that owns it, skipping when the context or its
    /// provider is null. Key material in FKey is left to its own Dispose, and base.Dispose runs in
    /// finally.
    /// </summary>
    protected override void Dispose(bool Disposing)
    {
        if (!FDisposed)
        {
            try
            {
                if (Disposing)
                {
                    if ((FContext != null) && (FContext.CryptoProvider != null))
                        FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
                    System.GC.SuppressFinalize(this);
                }
                FDisposed = true;
            }
            finally
            {
                base.Dispose(Disposing);
            }
        }
    }

    /// <summary>
    /// With no provider given, asks the default manager using 7 and Algorithm, then opens an
    /// unkeyed context with no parameters.
    /// </summary>
    public TElHashFunction(int Algorithm, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        if (CryptoProvider == null)
            FCryptoProvider = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().GetSuitableProvider(7, Algorithm, 0, null, null); else
            FCryptoProvider = CryptoProvider;
        FKey = null;
        FContext = FCryptoProvider.HashInit(Algorithm, null, null, null, null);
        FDisposed = false;
    }

    /// <summary>
    /// Same as the algorithm form, but both the lookup and HashInit identify the hash by OID, with
    /// EmptyBuffer passed beside it.
    /// </summary>
    public TElHashFunction(byte[] OID, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        if (CryptoProvider == null)
            FCryptoProvider = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().GetSuitableProvider(7, OID, SBUtils.__Global.EmptyBuffer, 0, null, null); else
            FCryptoProvider = CryptoProvider;
        FKey = null;
        FContext = FCryptoProvider.HashInit(OID, SBUtils.__Global.EmptyBuffer, null, null, null, null);
        FDisposed = false;
    }

    /// <summary>
    /// Parameters go to HashInit only; the provider lookup does not receive them.
    /// </summary>
    public TElHashFunction(int Algorithm, SBCryptoProv.TElCPParameters Parameters, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        if (CryptoProvider == null)
            FCryptoProvider = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().GetSuitableProvider(7, Algorithm, 0, null, null); else
            FCryptoProvider = CryptoProvider;
        FKey = null;
        FContext = FCryptoProvider.HashInit(Algorithm, null, Parameters, null, null);
        FDisposed = false;
    }

    public TElHashFunction(byte[] OID, SBCryptoProv.TElCPParameters Parameters, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        if (CryptoProvider == null)
            FCryptoProvider = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().GetSuitableProvider(7, OID, SBUtils.__Global.EmptyBuffer, 0, null, null); else
            FCryptoProvider = CryptoProvider;
        FKey = null;
        FContext = FCryptoProvider.HashInit(OID, SBUtils.__Global.EmptyBuffer, null, Parameters, null, null);
        FDisposed = false;
    }

    /// <summary>
    /// Takes the default manager's DefaultCryptoProvider and creates no context. A context appears
    /// only when Clone assigns one to the new object.
    /// </summary>
    public TElHashFunction([System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        if (CryptoProvider == null)
            FCryptoProvider = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().DefaultCryptoProvider; else
            FCryptoProvider = CryptoProvider;
        FContext = null;
        FDisposed = false;
    }

    /// <summary>
    /// Keyed form: the provider comes from the key material and FKey.FKey goes to HashInit, so Key
    /// must not be null.
    /// </summary>
    public TElHashFunction(int Algorithm, TElHMACKeyMaterial Key)
    {
        FCryptoProvider = Key.CryptoProvider;
        FKey = Key;
        FContext = FCryptoProvider.HashInit(Algorithm, FKey.FKey, null, null, null);
        FDisposed = false;
    }

    public TElHashFunction(byte[] OID, TElHMACKeyMaterial Key)
    {
        FCryptoProvider = Key.CryptoProvider;
        FKey = Key;
        FContext = FCryptoProvider.HashInit(OID, SBUtils.__Global.EmptyBuffer, FKey.FKey, null, null, null);
        FDisposed = false;
    }

    /// <summary>
    /// Uses the given provider for the context even when it differs from Key.CryptoProvider; no
    /// fallback lookup is made for a null provider.
    /// </summary>
    public TElHashFunction(int Algorithm, TElHMACKeyMaterial Key, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        FCryptoProvider = CryptoProvider;
        FKey = Key;
        FContext = FCryptoProvider.HashInit(Algorithm, FKey.FKey, null, null, null);
        FDisposed = false;
    }

    public TElHashFunction(byte[] OID, TElHMACKeyMaterial Key, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        FCryptoProvider = CryptoProvider;
        FKey = Key;
        FContext = FCryptoProvider.HashInit(OID, SBUtils.__Global.EmptyBuffer, FKey.FKey, null, null, null);
        FDisposed = false;
    }

    /// <summary>
    /// When CryptoProvider is null, uses the DefaultCryptoProvider of Manager, or of the default
    /// manager. Manager is not stored and no context is created; Clone builds its copy through this
    /// constructor.
    /// </summary>
    public TElHashFunction(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        if (CryptoProvider == null)
        {
            if (Manager == null)
                Manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
            FCryptoProvider = Manager.DefaultCryptoProvider;
        }
        else
            FCryptoProvider = CryptoProvider;
        FContext = null;
        FDisposed = false;
    }

    /// <summary>
    /// Looks up a provider through Manager with 7 and Algorithm and stores the manager that was
    /// used. When CryptoProvider is given, Manager is stored as passed.
    /// </summary>
    public TElHashFunction(int Algorithm, SBCryptoProv.TElCPParameters Parameters, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        if (CryptoProvider == null)
        {
            if (Manager == null)
                Manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
            FCryptoProvider = Manager.GetSuitableProvider(7, Algorithm, 0, null, null);
        }
        else
            FCryptoProvider = CryptoProvider;
        FCryptoProviderManager = Manager;
        FKey = null;
        FContext = FCryptoProvider.HashInit(Algorithm, null, Parameters, null, null);
        FDisposed = false;
    }

    /// <summary>
    /// OID counterpart of the parameterised manager constructor.
    /// </summary>
    public TElHashFunction(byte[] OID, SBCryptoProv.TElCPParameters Parameters, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        if (CryptoProvider == null)
        {
            if (Manager == null)
                Manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
            FCryptoProvider = Manager.GetSuitableProvider(7, OID, SBUtils.__Global.EmptyBuffer, 0, null, null);
        }
        else
            FCryptoProvider = CryptoProvider;
        FCryptoProviderManager = Manager;
        FKey = null;
        FContext = FCryptoProvider.HashInit(OID, SBUtils.__Global.EmptyBuffer, null, Parameters, null, null);
        FDisposed = false;
    }

    /// <summary>
    /// With no provider, passes Key.FKey into GetSuitableProvider rather than taking
    /// Key.CryptoProvider as the non-manager keyed forms do.
    /// </summary>
    public TElHashFunction(int Algorithm, TElHMACKeyMaterial Key, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        if (CryptoProvider == null)
        {
            if (Manager == null)
                Manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
            FCryptoProvider = Manager.GetSuitableProvider(7, Algorithm, 0, Key.FKey, null);
        }
        else
            FCryptoProvider = CryptoProvider;
        FCryptoProviderManager = Manager;
        FKey = Key;
        FContext = FCryptoProvider.HashInit(Algorithm, FKey.FKey, null, null, null);
        FDisposed = false;
    }

    /// <summary>
    /// OID counterpart of the keyed manager constructor, with the same Key.FKey lookup.
    /// </summary>
    public TElHashFunction(byte[] OID, TElHMACKeyMaterial Key, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        if (CryptoProvider == null)
        {
            if (Manager == null)
                Manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
            FCryptoProvider = Manager.GetSuitableProvider(7, OID, SBUtils.__Global.EmptyBuffer, 0, Key.FKey, null);
        }
        else
            FCryptoProvider = CryptoProvider;
        FCryptoProviderManager = Manager;
        FKey = Key;
        FContext = FCryptoProvider.HashInit(OID, SBUtils.__Global.EmptyBuffer, FKey.FKey, null, null, null);
        FDisposed = false;
    }

    /// <summary>
    /// Reads the algorithm number first, because the context is released before the new HashInit.
    /// The new context is opened on FCryptoProvider, keyed with FKey.FKey when a key is set. Only
    /// the integer algorithm is passed again, not any Parameters or OID given at construction.
    /// </summary>
    public void Reset()
    {
        if (FContext != null)
        {
            int Algorithm = FContext.Algorithm;
            FContext.CryptoProvider.ReleaseCryptoContext(ref FContext);
            if (FKey != null)
                FContext = FCryptoProvider.HashInit(Algorithm, FKey.FKey, null, null, null); else
                FContext = FCryptoProvider.HashInit(Algorithm, null, null, null, null);
        }
    }

    public void Update(byte[] Buffer, int StartIndex, int Count)
    {
        UpdateDigest(Buffer, StartIndex, Count);
    }

    public void Update(byte[] Buffer)
    {
        // A null buffer is sent with a count of zero instead of reading Length.
        FCryptoProvider.HashUpdate(FContext, Buffer, 0, ((Buffer != null) ? Buffer.Length : 0), null, null, null);
    }

    /// <summary>
    /// Count 0 means everything from the current position to the end, and any other value is capped
    /// at what remains; a negative Count ends at once. Data passes through a 32768-byte buffer:
    /// 100000 bytes remaining with Count 0 gives reads of 32768, 32768, 32768 and then 1696. The
    /// stream must support Length and Position.
    /// </summary>
    public void UpdateStream(System.IO.Stream Stream, [System.Runtime.InteropServices.DefaultParameterValue(0)] long Count)
    {
        byte[] Buf = new byte[32768];
        if (Count == 0)
            Count = Stream.Length - Stream.Position; else
            Count = SBUtils.__Global.Min(Count, Stream.Length - Stream.Position);
        while (true)
        {
            if (Count <= 0)
            {
                break;
            }
            // Min keeps each read within the buffer length, so the cast to int cannot overflow for
            // a large long Count.
            int i = Stream.Read(Buf, 0, (int)SBUtils.__Global.Min(Count, ((Buf != null) ? Buf.Length : 0)));
            this.UpdateDigest(Buf, 0, i);
            Count -= i;
        }
    }

    public byte[] Finish()
    {
        // Returns the provider's HashFinal output for FContext. The context itself is released
        // only by Reset or Dispose.
        return FCryptoProvider.HashFinal(FContext, null, null, null);
    }

    /// <summary>
    /// Builds through the manager/provider constructor, which creates no context. It then shares
    /// the same key material object and assigns a context from FContext.Clone(null), so FContext
    /// must be non-null here.
    /// </summary>
    public TElHashFunction Clone()
    {
        TElHashFunction Result = new TElHashFunction(FCryptoProviderManager, FCryptoProvider);
        Result.FKey = FKey;
        Result.FContext = FContext.Clone(null);
        return Result;
    }

    public static bool IsAlgorithmSupported(int Algorithm, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        return SBCryptoProvManager.__Global.DefaultCryptoProviderManager().IsAlgorithmSupported(Algorithm, 0);
    }

    public static bool IsAlgorithmSupported(byte[] OID, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        return SBCryptoProvManager.__Global.DefaultCryptoProviderManager().IsAlgorithmSupported(OID, SBUtils.__Global.EmptyBuffer, 0);
    }

    public static int GetDigestSizeBits(int Algorithm, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        if (CryptoProvider == null)
            CryptoProvider = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().GetSuitableProvider(7, Algorithm, 0, null, null);
        return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(Algorithm, 0, (byte[])SBCryptoProv.__Global.SB_ALGPROP_DIGEST_SIZE), 0);
    }

    public static int GetDigestSizeBits(byte[] OID, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        if (CryptoProvider == null)
            CryptoProvider = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().GetSuitableProvider(7, OID, SBUtils.__Global.EmptyBuffer, 0, null, null);
        return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(OID, SBUtils.__Global.EmptyBuffer, 0, (byte[])SBCryptoProv.__Global.SB_ALGPROP_DIGEST_SIZE), 0);
    }

    /// <summary>
    /// Uses Manager, or the default manager when it is null, to answer with Algorithm and 0.
    /// </summary>
    public static bool IsAlgorithmSupported(int Algorithm, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        if (Manager == null)
            Manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
        return Manager.IsAlgorithmSupported(Algorithm, 0);
    }

    public static bool IsAlgorithmSupported(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        if (Manager == null)
            Manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
        return Manager.IsAlgorithmSupported(OID, SBUtils.__Global.EmptyBuffer, 0);
    }

    /// <summary>
    /// Looks up a provider like the constructors when none is given. It then reads the
    /// SB_ALGPROP_DIGEST_SIZE property and decodes it with GetIntegerPropFromBuffer from offset 0,
    /// returning the number as decoded.
    /// </summary>
    public static int GetDigestSizeBits(int Algorithm, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        if (CryptoProvider == null)
        {
            if (Manager == null)
                Manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
            CryptoProvider = Manager.GetSuitableProvider(7, Algorithm, 0, null, null);
        }
        return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(Algorithm, 0, (byte[])SBCryptoProv.__Global.SB_ALGPROP_DIGEST_SIZE), 0);
    }

    public static int GetDigestSizeBits(byte[] OID, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
    {
        if (CryptoProvider == null)
        {
            if (Manager == null)
                Manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
            CryptoProvider = Manager.GetSuitableProvider(7, OID, SBUtils.__Global.EmptyBuffer, 0, null, null);
        }
        return SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(CryptoProvider.GetAlgorithmProperty(OID, SBUtils.__Global.EmptyBuffer, 0, (byte[])SBCryptoProv.__Global.SB_ALGPROP_DIGEST_SIZE), 0);
    }

    public int Algorithm
    {
        get { return GetAlgorithm(); }
    }

    public SBCryptoProv.TElCustomCryptoProvider CryptoProvider
    {
        get { return GetCryptoProvider(); }
        set { SetCryptoProvider(value); }
    }

    public TElHMACKeyMaterial Key
    {
        get { return GetKey(); }
        set { SetKey(value); }
    }
}

}	// namespace SBHashFunction

#pragma warning restore 1573, 1591
