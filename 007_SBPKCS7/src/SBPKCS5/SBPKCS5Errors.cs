/*
 * Declares a small exception hierarchy for the PKCS5 code: EElPKCS5Error derives from
 * EZalreNoError, and four subclasses derive from EElPKCS5Error. Every class offers the same three
 * constructors, and each one forwards its arguments unchanged to the parent. As a result, a
 * handler catching EElPKCS5Error also catches all four subclasses, while narrower handlers can
 * select by type.
 */
using System.Runtime.InteropServices;
using SBUtils;

namespace SBPKCS5
{
    /// <summary>
    /// LayoutKind.Auto lets the runtime order fields freely, so these classes cannot be marshaled
    /// to unmanaged code with a fixed layout.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class EElPKCS5Error : EZalreNoError
    {
        public EElPKCS5Error(string Message) : base(Message) { }

        /// <summary>
        /// Fake is optional and defaults to 0. This class does nothing with it beyond passing it to
        /// the base constructor, as every overload in the file does.
        /// </summary>
        public EElPKCS5Error(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake)
            : base(Message, Code, Fake) { }

        /// <summary>
        /// InsertCodeToErrorMessage is likewise handed to the base unchanged, so any effect on the
        /// message text comes from EZalreNoError.
        /// </summary>
        public EElPKCS5Error(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake)
            : base(Message, Code, InsertCodeToErrorMessage, Fake) { }

    }

    // Represents the error that may occur if an unsupported feature was requested in the toolkit.
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class EElPKCS5UnsupportedError : EElPKCS5Error
    {
        public EElPKCS5UnsupportedError(string Message) : base(Message) { }
            
        public EElPKCS5UnsupportedError(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake)
            : base(Message, Code, Fake) { }

        public EElPKCS5UnsupportedError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake)
            : base(Message, Code, InsertCodeToErrorMessage, Fake) { }
    }

    /// <summary>
    /// Like its siblings, this class adds no members, so only its type distinguishes it from
    /// EElPKCS5Error.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class EElPKCS5InternalError : EElPKCS5Error
    {
        public EElPKCS5InternalError(string Message) : base(Message) { }

        public EElPKCS5InternalError(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake)
            : base(Message, Code, Fake) { }

        public EElPKCS5InternalError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake)
            : base(Message, Code, InsertCodeToErrorMessage, Fake) { }
    }

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class EElPKCS5InvalidParameterError : EElPKCS5Error
    {
        public EElPKCS5InvalidParameterError(string Message) : base(Message) { }

        public EElPKCS5InvalidParameterError(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake)
            : base(Message, Code, Fake) { }

        public EElPKCS5InvalidParameterError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake)
            : base(Message, Code, InsertCodeToErrorMessage, Fake) { }
    }

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class EElPKCS5InvalidPasswordError : EElPKCS5Error
    {
        public EElPKCS5InvalidPasswordError(string Message) : base(Message) { }

        public EElPKCS5InvalidPasswordError(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake)
            : base(Message, Code, Fake) { }

        public EElPKCS5InvalidPasswordError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake)
            : base(Message, Code, InsertCodeToErrorMessage, Fake) { }
    }
}
