// Stands in for Silverlight's System.Windows.Controls.Page: a frame's content with its navigation callbacks.
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        public string Title { get; set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void RaiseNavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void RaiseNavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }
    }
}
