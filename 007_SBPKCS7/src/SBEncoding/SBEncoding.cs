/*
 * Declares two exception types for the encoding code. Each is a direct subclass of
 * SBUtils.EZalreNoError and adds no members of its own. Their three constructors each pass
 * message, code, insert-code flag and Fake unchanged to the matching base constructor.
 */
#pragma warning disable 1573, 1591

namespace SBEncoding
{






/// <summary>
/// Both exception classes differ only by type, so a handler can catch this one without catching
/// EElURLDecodeError.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class EElBase32Error : SBUtils.EZalreNoError
{



    public EElBase32Error(string Message)
        : base(Message)
    {
    }

    public EElBase32Error(string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
        : base(Message, Code, Fake)
    {
    }

    /// <summary>
    /// InsertCodeToErrorMessage goes to the base constructor unchanged, and the base decides how
    /// Code appears in the message.
    /// </summary>
    public EElBase32Error(string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
        : base(Message, Code, InsertCodeToErrorMessage, Fake)
    {
    }

}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
public class EElURLDecodeError : SBUtils.EZalreNoError
{



    public EElURLDecodeError(string Message)
        : base(Message)
    {
    }

    public EElURLDecodeError(string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
        : base(Message, Code, Fake)
    {
    }

    public EElURLDecodeError(string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
        : base(Message, Code, InsertCodeToErrorMessage, Fake)
    {
    }

}

}	// namespace SBEncoding

#pragma warning restore 1573, 1591
