// Stands in for Silverlight's System.Windows.Navigation.NavigationFailedEventArgs.
namespace System.Windows.Navigation
{
    public sealed class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }

        public Exception Exception { get; private set; }

        public bool Handled { get; set; }
    }
}
