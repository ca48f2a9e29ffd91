// Stands in for Silverlight's System.Windows.Navigation.NavigationService: a page's view of its frame.
using System.Collections.Generic;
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

        public bool CanGoForward
        {
            get { return false; }
        }

        public Uri Source
        {
            get { return _frame.Source; }
            set { _frame.Navigate(value); }
        }

        public Uri CurrentSource
        {
            get { return _frame.CurrentSource; }
        }

        public IEnumerable<JournalEntry> BackStack
        {
            get { return _frame.BackStack; }
        }

        public event NavigatedEventHandler Navigated
        {
            add { _frame.Navigated += value; }
            remove { _frame.Navigated -= value; }
        }

        public event NavigatingCancelEventHandler Navigating
        {
            add { _frame.Navigating += value; }
            remove { _frame.Navigating -= value; }
        }

        public event NavigationFailedEventHandler NavigationFailed
        {
            add { _frame.NavigationFailed += value; }
            remove { _frame.NavigationFailed -= value; }
        }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }

        public void GoBack()
        {
            _frame.GoBack();
        }

        public JournalEntry RemoveBackEntry()
        {
            return _frame.RemoveBackEntry();
        }
    }
}
