/*
 * Declares an empty Unit class over __Global and the EElECMathError exception, whose three
 * constructors pass their arguments unchanged to the matching EZalreNoError constructors.
 */
#pragma warning disable CS0660, CS0661, CS0626, CS1591, BC42022
namespace SBECMath
{
    public class Unit : __Global
    {
    }
}
namespace SBECMath
{
    public partial class EElECMathError : SBUtils.EZalreNoError
    {
        public EElECMathError(string Message) : base(Message)
        {
        }

        public EElECMathError(string Message, int Code, int Fake = default) : base(Message, Code, Fake)
        {
        }

        public EElECMathError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = default) : base(Message, Code, InsertCodeToErrorMessage, Fake)
        {
        }
    }
}
