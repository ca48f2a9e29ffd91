// Stands in for the phone's Microsoft.Phone.Shell.DeactivatedEventArgs.
using System;

namespace Microsoft.Phone.Shell
{
    public sealed class DeactivatedEventArgs : EventArgs
    {
    }
}
