/*
 * Abstract base for SASL client mechanisms. Named values such as credentials are kept in FValues
 * as "name=value" entries and are read and written through the Value indexer. Subclasses implement
 * ProcessChallenge, GetComplete and GetMechanismName, and they read stored values with
 * RequestValue. Handlers attached to OnChallenge and OnGetValue are reached through DoChallenge
 * and RequestValue(Name, out). Wrap and unwrap default to a plain copy, and the nested MetaClass
 * provides a singleton type descriptor for each class.
 */
using SBStringList;
using SBUtils;
namespace SBSASL {
//General SASL client class

public abstract class TElSASLClient {
  #region Constructors.

  public TElSASLClient() {
    FValues = new SBStringList.TElStringList();
  }

  #endregion

  internal SBStringList.TElStringList FValues;

  protected internal abstract bool GetComplete();

  protected internal abstract string GetMechanismName();

  // Gets a value.
  // Name - name of the value to get.

  internal string GetValue(string Name) {
    // A null name throws ArgumentNullException and an empty one throws ArgumentException; the
    // lookup then uses the lowercased name.
    if (Name == null) throw new System.ArgumentNullException();
    if (Name.Length == 0) throw new System.ArgumentException("Value name cannot be empty");
    return FValues.Value(Name.ToLower());
  }

  // SASL data processing method.
  // Challenge - code sent by a server
  // Response - the response code prepared by the client

  public abstract void ProcessChallenge(byte[] Challenge, out byte[] Response);

  internal TSBSASLChallengeEvent FOnChallenge;

  // Occurs on a challenge.
  // Options- contains the response code.

  protected internal virtual void DoChallenge(TElStringList Options) {
    if (FOnChallenge != null) FOnChallenge(Options);
  }

  // Gets security level.

  protected internal virtual TSBSASLSecurityLevel GetSecurityLevel() {
    return TSBSASLSecurityLevel.saslAuthOnly;
  }

  internal TSBSASLGetValueEvent FOnGetValue;

  // Asks for value.

  protected internal virtual bool RequestValue(string Name, out string OutValue) {
    // Returns false with an empty string when no handler is attached; otherwise the handler's out
    // value is passed back.
    OutValue = "";
    bool result = FOnGetValue != null;
    if (result) FOnGetValue(Name, out OutValue);
    return result;
  }

  // Returns the stored value, or an empty string if it is not set.

  protected internal virtual string RequestValue(string Name) {
    string result = "";
    // ValueExists is checked first, so a missing name returns an empty string; null or empty names
    // throw from inside ValueExists.
    if (ValueExists(Name)) result = FValues.Value(SBUtils.__Global.LowerCase(Name));
    return result;
  }

  public virtual bool ValueExists(string Name) {
    if (Name == null) throw new System.ArgumentNullException();
    if (Name.Length == 0) throw new System.ArgumentException("Value name cannot be empty");
    return FValues.IndexOfName(Name.ToLower()) != -1;
  }

  // Sets a value.
  // Name - name of the value to set.
  // NewValue - value to set to.

  internal void SetValue(string Name, string NewValue) {
    if (Name == null) throw new System.ArgumentNullException();
    if (Name.Length == 0) throw new System.ArgumentException("Value name cannot be empty");
    // Any existing entry is removed first so that each name has one entry. The new entry keeps the
    // name in its original case, while lookups use the lowercased form.
    int idx = FValues.IndexOfName(Name.ToLower());
    if (idx != -1) FValues.RemoveAt(idx);
    FValues.Add(Name + "=" + NewValue);
  }

  // Wraps data for integrity and/or encryption support.

  public virtual bool WrapData(byte[] InData, int InStartIndex, int InSize, ref byte[] OutData,
      int OutStartIndex, ref int OutSize) {
    // Copies the input straight through when OutSize holds InSize and the output range fits in
    // OutData. OutSize is set to InSize even on failure, so with InSize 10 and OutSize 8 the call
    // returns false and reports that 10 are needed.
    bool result = OutSize >= InSize && OutStartIndex + OutSize <= (OutData != null ? OutData.Length : 0);
    if (result) System.Buffer.BlockCopy(InData as System.Array, InStartIndex, OutData as System.Array, OutStartIndex, InSize);
    OutSize = InSize;
    return result;
  }

  // Unwraps data.

  public virtual bool UnwrapData(byte[] InData, int InStartIndex, int InSize, ref byte[] OutData,
      int OutStartIndex, ref int OutSize) {
    // Same pass-through copy and size reporting as WrapData.
    bool result = OutSize >= InSize && OutStartIndex + OutSize <= (OutData != null ? OutData.Length : 0);
    if (result) System.Buffer.BlockCopy(InData as System.Array, InStartIndex, OutData as System.Array, OutStartIndex, InSize);
    OutSize = InSize;
    return result;
  }

  public virtual TElSASLClient.MetaClass GetMetaClass() {
    return TElSASLClient.MetaClass.instance;
  }

  public event TSBSASLChallengeEvent OnChallenge {
    add {
      FOnChallenge = System.Delegate.Combine(FOnChallenge as System.Delegate, value) as TSBSASLChallengeEvent;
    }
    remove {
      FOnChallenge = System.Delegate.Remove(FOnChallenge as System.Delegate, value) as TSBSASLChallengeEvent;
    }
  }

  public event TSBSASLGetValueEvent OnGetValue {
    add {
      FOnGetValue = System.Delegate.Combine(FOnGetValue as System.Delegate, value) as TSBSASLGetValueEvent;
    }
    remove {
      FOnGetValue = System.Delegate.Remove(FOnGetValue as System.Delegate, value) as TSBSASLGetValueEvent;
    }
  }

  public bool Complete {
    get {
      return GetComplete();
    }
  }
  public string MechanismName {
    get {
      return GetMechanismName();
    }
  }
  public TSBSASLSecurityLevel SecurityLevel {
    get {
      return GetSecurityLevel();
    }
  }
  /// <summary>
  /// The attribute names the indexer property Value instead of the default Item, for languages that
  /// see the indexer as a property.
  /// </summary>
  [System.Runtime.CompilerServices.IndexerName("Value")]
  public string this[string Name] {
    get {
      return GetValue(Name);
    }
    set {
      SetValue(Name, value);
    }
  }

  public class MetaClass {
    protected internal MetaClass() {
    }

    internal static readonly TElSASLClient.MetaClass instance = new TElSASLClient.MetaClass();

    public static TElSASLClient.MetaClass Instance {
      get {
        return instance;
      }
    }

    public virtual System.Type ActualType {
      get {
        return typeof(TElSASLClient);
      }
    }

    /// <summary>
    /// The base descriptor cannot create instances; descendant MetaClass types override this to
    /// construct their own client.
    /// </summary>
    public virtual object @new() {
      throw new System.Exception("Abstract Class");
    }
  }

}

} /* namespace SBSASL */
