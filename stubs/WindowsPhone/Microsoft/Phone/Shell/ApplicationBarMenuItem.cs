// Stands in for the phone's Microsoft.Phone.Shell.ApplicationBarMenuItem.
using System;

namespace Microsoft.Phone.Shell
{
    public class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem()
        {
            IsEnabled = true;
        }

        public ApplicationBarMenuItem(string text) : this()
        {
            Text = text;
        }

        public bool IsEnabled { get; set; }

        public string Text { get; set; }

        public event EventHandler Click;

        /// <summary>The phone's tap on the item (the phone host calls it); nothing happens while it is disabled.</summary>
        public void RaiseClick()
        {
            if (IsEnabled && Click != null)
                Click(this, EventArgs.Empty);
        }
    }
}
