// Stands in for Silverlight's System.Windows.Navigation.NavigationFailedEventHandler.
namespace System.Windows.Navigation
{
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
}
