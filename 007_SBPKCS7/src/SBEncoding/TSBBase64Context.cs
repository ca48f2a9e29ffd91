/*
 * Mutable value-type state made of buffers, counters and flags. Changes persist only when it is
 * passed by ref.
 */
#pragma warning disable 1573, 1591

namespace SBEncoding
{


public struct TSBBase64Context
{
    public byte[] Tail;
    public int TailBytes;
    public int LineWritten;
    public int LineSize;
    public bool TrailingEol;
    public bool PutFirstEol;
    public bool LiberalMode;
    public byte[] EOL;
    public int EOLSize;
    public byte[] OutBuf;
    public int EQUCount;
    /// <summary>
    /// Allocates 4-byte EOL, OutBuf and Tail arrays only where they are still null, so calling it
    /// again keeps existing contents.
    /// </summary>
    public void Initialize()
    {
        if (EOL == null) EOL = new byte[4];
        if (OutBuf == null) OutBuf = new byte[4];
        if (Tail == null) Tail = new byte[4];
    }
}


}	// namespace SBEncoding

#pragma warning restore 1573, 1591
