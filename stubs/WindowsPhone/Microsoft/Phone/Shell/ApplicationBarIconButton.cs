// Stands in for the phone's Microsoft.Phone.Shell.ApplicationBarIconButton.
using System;

namespace Microsoft.Phone.Shell
{
    public class ApplicationBarIconButton : ApplicationBarMenuItem, IApplicationBarIconButton
    {
        public ApplicationBarIconButton()
        {
        }

        public ApplicationBarIconButton(Uri iconUri)
        {
            IconUri = iconUri;
        }

        public Uri IconUri { get; set; }
    }
}
