/*
 * Internal SASL exception type whose three constructors pass the message, optional error code and
 * flags straight to EZalreNoError.
 */
using SBUtils;
namespace SBSASL {
//Internal-use errors

internal class EElSASLError : EZalreNoError {
  public EElSASLError (string Message) : base(Message) {
  }
  public EElSASLError (string Message, int Code, int Fake = 0) : base(Message, Code, Fake) {
  }
  public EElSASLError (string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake) {
  }
}

} /* namespace SBSASL */
