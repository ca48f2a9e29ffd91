// Stands in for the phone's Microsoft.Phone.Shell.ApplicationBar: icon buttons and menu items (the phone host taps them by text).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows.Media;

namespace Microsoft.Phone.Shell
{
    [ContentProperty("Buttons")]
    public sealed class ApplicationBar : IApplicationBar
    {
        public ApplicationBar()
        {
            IsVisible = true;
            IsMenuEnabled = true;
            Opacity = 1.0;
            Buttons = new List<object>();
            MenuItems = new List<object>();
        }

        public bool IsVisible { get; set; }

        public bool IsMenuEnabled { get; set; }

        public double Opacity { get; set; }

        public ApplicationBarMode Mode { get; set; }

        public Color BackgroundColor { get; set; }

        public Color ForegroundColor { get; set; }

        public IList Buttons { get; private set; }

        public IList MenuItems { get; private set; }
    }
}
