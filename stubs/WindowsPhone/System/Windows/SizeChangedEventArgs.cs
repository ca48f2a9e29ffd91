// Stands in for Silverlight's System.Windows.SizeChangedEventArgs.
namespace System.Windows
{
    public sealed class SizeChangedEventArgs : RoutedEventArgs
    {
    }
}
