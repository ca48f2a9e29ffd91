/*
 * Declares the exception types for the hash-function code: a general error built on
 * SBUtils.EZalreNoError and an unsupported-case subtype of it. Each forwards message, code,
 * insert-code flag and Fake unchanged to the base constructors.
 */
#pragma warning disable 1573, 1591

namespace SBHashFunction
{



/// <summary>
/// Base type for hash errors, so catching it also catches EElHashFunctionUnsupportedError.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class EElHashFunctionError : SBUtils.EZalreNoError
{



    public EElHashFunctionError(string Message)
        : base(Message)
    {
    }

    /// <summary>
    /// Fake defaults to 0 and is only forwarded to the base constructor.
    /// </summary>
    public EElHashFunctionError(string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
        : base(Message, Code, Fake)
    {
    }

    public EElHashFunctionError(string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
        : base(Message, Code, InsertCodeToErrorMessage, Fake)
    {
    }

}

/// <summary>
/// Derives from EElHashFunctionError, so handlers written for the general hash error also receive
/// this one.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class EElHashFunctionUnsupportedError : EElHashFunctionError
{



    public EElHashFunctionUnsupportedError(string Message)
        : base(Message)
    {
    }

    public EElHashFunctionUnsupportedError(string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
        : base(Message, Code, Fake)
    {
    }

    public EElHashFunctionUnsupportedError(string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
        : base(Message, Code, InsertCodeToErrorMessage, Fake)
    {
    }

}

}	// namespace SBHashFunction

#pragma warning restore 1573, 1591
