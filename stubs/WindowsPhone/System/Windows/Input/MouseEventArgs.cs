// Stands in for Silverlight's System.Windows.Input.MouseEventArgs.
namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
    }
}
