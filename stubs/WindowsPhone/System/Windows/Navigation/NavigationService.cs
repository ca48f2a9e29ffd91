// Stands in for Silverlight's System.Windows.Navigation.NavigationService: a page's view of its frame.
using System.Windows.Controls;

namespace System.Windows.Navigation
{
    public sealed class NavigationService
    {
        readonly Frame _frame;

        internal NavigationService(Frame frame)
        {
            _frame = frame;
        }

        public bool CanGoBack
        {
            get { return _frame.CanGoBack; }
        }

        public void GoBack()
        {
            _frame.GoBack();
        }
    }
}
