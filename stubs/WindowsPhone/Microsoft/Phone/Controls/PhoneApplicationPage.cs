// Stands in for the phone's Microsoft.Phone.Controls.PhoneApplicationPage: application bar, orientation and back key.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        public static readonly DependencyProperty ApplicationBarProperty = DependencyProperty.Register("ApplicationBar", typeof(IApplicationBar), typeof(PhoneApplicationPage), null);
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(PageOrientation), typeof(PhoneApplicationPage), new PropertyMetadata(PageOrientation.PortraitUp));
        public static readonly DependencyProperty SupportedOrientationsProperty = DependencyProperty.Register("SupportedOrientations", typeof(SupportedPageOrientation), typeof(PhoneApplicationPage), new PropertyMetadata(SupportedPageOrientation.Portrait));

        public IApplicationBar ApplicationBar
        {
            get { return (IApplicationBar)GetValue(ApplicationBarProperty); }
            set { SetValue(ApplicationBarProperty, value); }
        }

        public PageOrientation Orientation
        {
            get { return (PageOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public SupportedPageOrientation SupportedOrientations
        {
            get { return (SupportedPageOrientation)GetValue(SupportedOrientationsProperty); }
            set { SetValue(SupportedOrientationsProperty, value); }
        }

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }

        internal void RaiseBackKeyPress(CancelEventArgs e)
        {
            OnBackKeyPress(e);
        }
    }
}
