// Stands in for Silverlight's System.Windows.SizeChangedEventArgs.
namespace System.Windows
{
    public sealed class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; internal set; }

        public Size PreviousSize { get; internal set; }
    }
}
