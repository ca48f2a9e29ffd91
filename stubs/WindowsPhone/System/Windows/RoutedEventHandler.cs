// Stands in for Silverlight's System.Windows.RoutedEventHandler.
namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
}
