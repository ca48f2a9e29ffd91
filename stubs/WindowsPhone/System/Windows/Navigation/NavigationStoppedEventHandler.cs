// Stands in for Silverlight's System.Windows.Navigation.NavigationStoppedEventHandler.
namespace System.Windows.Navigation
{
    public delegate void NavigationStoppedEventHandler(object sender, NavigationEventArgs e);
}
