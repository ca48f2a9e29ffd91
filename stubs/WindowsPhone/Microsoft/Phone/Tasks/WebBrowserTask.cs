// Stands in for the phone's Microsoft.Phone.Tasks.WebBrowserTask: Show records the address (the phone host prints it).
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Tasks
{
    public sealed class WebBrowserTask
    {
        /// <summary>Every address shown, in order.</summary>
        public static readonly List<Uri> Shown = new List<Uri>();

        public Uri Uri { get; set; }

        public void Show()
        {
            lock (Shown)
                Shown.Add(Uri);
        }
    }
}
