// Stands in for the phone's Microsoft.Phone.Shell.ApplicationBar: icon buttons and menu items (the phone host taps them by text).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Markup;

namespace Microsoft.Phone.Shell
{
    [ContentProperty("Buttons")]
    public sealed class ApplicationBar : IApplicationBar
    {
        public ApplicationBar()
        {
            IsVisible = true;
            IsMenuEnabled = true;
            Buttons = new List<object>();
            MenuItems = new List<object>();
        }

        public bool IsVisible { get; set; }

        public bool IsMenuEnabled { get; set; }

        public IList Buttons { get; private set; }

        public IList MenuItems { get; private set; }
    }
}
