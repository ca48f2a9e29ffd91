// Stands in for the phone's Microsoft.Phone.Shell.IApplicationBar.
using System;
using System.Collections;

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        bool IsVisible { get; set; }

        bool IsMenuEnabled { get; set; }

        IList Buttons { get; }

        IList MenuItems { get; }
    }
}
