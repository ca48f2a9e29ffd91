using System.Runtime.InteropServices;
using SBUtils;

namespace SBComprStream
{
    public class __Global
    {
    }
    public class Unit : __Global
    {
    }

    /// <summary>
    /// This exception is raised internally when there's a problem with compressing stream.
    /// </summary>
    internal class EElCompressingStreamError : SBUtils.EZalreNoError
    {
        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="Message">new exception message.</param>
        public EElCompressingStreamError(string Message) : base(Message) { }
        /// <summary>
        /// Code and Fake are passed unchanged to the base error.
        /// </summary>
        public EElCompressingStreamError(string Message, int Code, [DefaultParameterValue(0)] int Fake)
            : base(Message, Code, Fake)
        { }

        /// <summary>
        /// InsertCodeToErrorMessage is passed to the base error along with Code and Fake.
        /// </summary>
        public EElCompressingStreamError(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake)
            : base(Message, Code, InsertCodeToErrorMessage, Fake)
        { }
    }

    /// <summary>
    /// This exception is raised internally when there's a problem with decompressing stream.
    /// </summary>
    internal class EElDecompressingStreamError : SBUtils.EZalreNoError
    {
        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="Message">new exception message.</param>
        public EElDecompressingStreamError(string Message) : base(Message) { }
        /// <summary>
        /// Code and Fake are passed unchanged to the base error.
        /// </summary>
        public EElDecompressingStreamError(string Message, int Code, [DefaultParameterValue(0)] int Fake)
            : base(Message, Code, Fake)
        { }

        public EElDecompressingStreamError(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake)
            : base(Message, Code, InsertCodeToErrorMessage, Fake)
        { }
    }
}
