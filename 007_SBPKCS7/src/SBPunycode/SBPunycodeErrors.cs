using SBUtils;
namespace SBPunycode {
// EElPunycodeError

public class EElPunycodeError : EZalreNoError {
  /// <summary>
  /// Punycode failures use codes 1-3 from SB_PUNYCODE_* as the Code argument.
  /// </summary>
  public EElPunycodeError (string Message) : base(Message) {
  }
  
  // Constructor with error code and options
  public EElPunycodeError (string Message, int Code, int Fake = 0) : base(Message, Code, Fake) {
  }

  public EElPunycodeError (string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake) {
  }
}
// EElPunycodeError




public class Unit : __Global {
}
} //unit SBPunycodeErrors /* namespace SBPunycode */
