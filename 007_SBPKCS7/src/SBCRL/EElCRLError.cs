/*
 * Defines the exception type for CRL errors; its three constructors only forward the message, code
 * and flags to the SBUtils base error.
 */
namespace SBCRL
{
    public class EElCRLError : SBUtils.EZalreNoError
    {
        public EElCRLError(string Message) : base(Message)
        {
        }

        public EElCRLError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
        {
        }

        public EElCRLError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
        {
        }
    }
}
