// Stands in for Silverlight's System.Windows.Navigation.NavigationMode.
namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New = 0,
        Back = 1,
        Forward = 2,
        Refresh = 3,
        Reset = 4
    }
}
