// Stands in for the phone's Microsoft.Phone.Shell.SystemTray: per-page tray settings; the static properties act on the page shown.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Shell
{
    public static class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));
        public static readonly DependencyProperty ProgressIndicatorProperty = DependencyProperty.RegisterAttached("ProgressIndicator", typeof(ProgressIndicator), typeof(SystemTray), null);

        static readonly Page NoPage = new Page();

        /// <summary>The page on screen (the root frame's content), else a stand-in page.</summary>
        static DependencyObject Shown
        {
            get
            {
                var frame = Application.Current != null ? Application.Current.RootVisual as Frame : null;
                return frame != null && frame.Content is DependencyObject ? (DependencyObject)frame.Content : NoPage;
            }
        }

        public static bool IsVisible
        {
            get { return GetIsVisible(Shown); }
            set { SetIsVisible(Shown, value); }
        }

        /// <summary>The shown page's indicator; a page without one gets one, as the phone's tray always has one to show.</summary>
        public static ProgressIndicator ProgressIndicator
        {
            get
            {
                var page = Shown;
                var indicator = GetProgressIndicator(page);
                if (indicator == null)
                    SetProgressIndicator(page, indicator = new ProgressIndicator());
                return indicator;
            }
            set { SetProgressIndicator(Shown, value); }
        }

        public static bool GetIsVisible(DependencyObject element)
        {
            return (bool)element.GetValue(IsVisibleProperty);
        }

        public static void SetIsVisible(DependencyObject element, bool isVisible)
        {
            element.SetValue(IsVisibleProperty, isVisible);
        }

        public static ProgressIndicator GetProgressIndicator(DependencyObject element)
        {
            return (ProgressIndicator)element.GetValue(ProgressIndicatorProperty);
        }

        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator progressIndicator)
        {
            element.SetValue(ProgressIndicatorProperty, progressIndicator);
        }
    }
}
