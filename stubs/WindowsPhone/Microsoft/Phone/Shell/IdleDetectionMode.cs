// Stands in for the phone's Microsoft.Phone.Shell.IdleDetectionMode.
using System;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled = 0,
        Disabled = 1
    }
}
