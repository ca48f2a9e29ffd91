// Stands in for the phone's Microsoft.Phone.Shell.ApplicationBarMode.
using System;

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode
    {
        Default = 0,
        Minimized = 1
    }
}
