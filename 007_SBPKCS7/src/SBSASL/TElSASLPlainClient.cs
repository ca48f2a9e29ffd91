/*
 * Implements the PLAIN SASL mechanism. UserName and Password are stored through the base value
 * list. The first ProcessChallenge call ignores the challenge bytes and sends both values in one
 * message, then sets FComplete, so every later call returns an empty response.
 */
using SBStringList;
using SBUtils;
namespace SBSASL {
//PLAIN SASL client

//PLAIN provides little more than

//UserName <NUL> Password
public class TElSASLPlainClient : TElSASLClient {
  #region Constructors

  public TElSASLPlainClient() : base() {
    FComplete = false;
  }

  #endregion

  internal bool FComplete;

  internal string GetPassword() {
    return this["Password"];
  }

  internal string GetUserName() {
    return this["UserName"];
  }

  internal void SetPassword(string AValue) {
    this["Password"] = AValue;
  }

  internal void SetUserName(string AValue) {
    this["UserName"] = AValue;
  }

  protected internal override bool GetComplete() {
    return FComplete;
  }

  protected internal override string GetMechanismName() {
    return "PLAIN";
  }

  public override void ProcessChallenge(byte[] Challenge, out byte[] Response) {
    int Counter;
    int Sz;
    Response = null;
    byte[] UserName = SBUtils.__Global.EmptyArray;
    byte[] Password = SBUtils.__Global.EmptyArray;
    // The response is a zero byte, the user name bytes, another zero byte and the password bytes,
    // with no trailing terminator. For example, a 2-byte user name and a 1-byte password give 5
    // bytes. Unset values come back as empty strings and leave their field empty.
    if (FComplete) SBUtils.__Global.SetLength(ref Response, 0); else {
      UserName = SBUtils.__Global.BytesOfString(RequestValue("UserName"));
      Password = SBUtils.__Global.BytesOfString(RequestValue("Password"));
      SBUtils.__Global.SetLength(ref Response, (UserName != null ? UserName.Length : 0) + (Password != null ? Password.Length : 0) + 2);
      Counter = 0;
      Response[Counter] = 0;
      Counter++;
      Sz = UserName != null ? UserName.Length : 0;
      if (Sz > 0) {
        System.Buffer.BlockCopy(UserName as System.Array, 0, Response as System.Array, Counter, Sz);
        Counter = Counter + Sz;
      }
      Response[Counter] = 0;
      Counter++;
      Sz = Password != null ? Password.Length : 0;
      if (Sz > 0) System.Buffer.BlockCopy(Password as System.Array, 0, Response as System.Array, Counter, Sz);
      // Nothing in this class clears FComplete again, so all further calls on this instance take
      // the empty-response branch.
      FComplete = true;
    }
  }

  public override TElSASLClient.MetaClass GetMetaClass() {
    return TElSASLPlainClient.MetaClass.instance;
  }

  public string Password {
    get {
      return GetPassword();
    }
    set {
      SetPassword(value);
    }
  }
  public string UserName {
    get {
      return GetUserName();
    }
    set {
      SetUserName(value);
    }
  }

  public class MetaClass : TElSASLClient.MetaClass {
    protected internal MetaClass() {
    }

    internal static readonly TElSASLPlainClient.MetaClass instance = new TElSASLPlainClient.MetaClass();

    public static TElSASLPlainClient.MetaClass Instance {
      get {
        return instance;
      }
    }

    public override System.Type ActualType {
      get {
        return typeof(TElSASLPlainClient);
      }
    }

    /// <summary>
    /// Lets code that holds only the metaclass create a fresh PLAIN client.
    /// </summary>
    public override object @new() {
      return new TElSASLPlainClient();
    }
  }

}

} /* namespace SBSASL */
