// Stands in for the phone's Microsoft.Phone.Controls.PhoneApplicationFrame: the app's root frame, with the hardware back key.
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : Frame
    {
        public event EventHandler<CancelEventArgs> BackKeyPress;

        /// <summary>
        /// The phone's back key (the phone host calls it): the page may cancel it; else the frame goes back.
        /// Returns false when there is nothing to go back to, that is when the phone would close the app.
        /// </summary>
        public bool RaiseBackKeyPress()
        {
            var args = new CancelEventArgs();
            var page = Content as PhoneApplicationPage;
            if (page != null)
                page.RaiseBackKeyPress(args);
            if (!args.Cancel && BackKeyPress != null)
                BackKeyPress(this, args);
            if (args.Cancel)
                return true;
            if (!CanGoBack)
                return false;
            GoBack();
            return true;
        }

        /// <summary>The app leaving for another (the phone host calls it before Deactivated): the page on screen is navigated from, to app://external/.</summary>
        public void RaiseNavigatedAway()
        {
            var page = Content as Page;
            if (page != null)
                page.RaiseNavigatedFrom(new NavigationEventArgs(null, new Uri("app://external/"), NavigationMode.New, false));
        }
    }
}
