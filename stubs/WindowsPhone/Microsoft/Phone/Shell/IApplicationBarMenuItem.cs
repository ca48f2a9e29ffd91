// Stands in for the phone's Microsoft.Phone.Shell.IApplicationBarMenuItem.
using System;

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBarMenuItem
    {
        bool IsEnabled { get; set; }

        string Text { get; set; }

        event EventHandler Click;
    }
}
