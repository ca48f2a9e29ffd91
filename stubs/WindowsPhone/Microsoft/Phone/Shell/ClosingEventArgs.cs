// Stands in for the phone's Microsoft.Phone.Shell.ClosingEventArgs.
using System;

namespace Microsoft.Phone.Shell
{
    public sealed class ClosingEventArgs : EventArgs
    {
    }
}
