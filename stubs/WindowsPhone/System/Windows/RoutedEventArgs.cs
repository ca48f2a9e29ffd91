// Stands in for Silverlight's System.Windows.RoutedEventArgs (routed events are plain events here).
namespace System.Windows
{
    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }
}
