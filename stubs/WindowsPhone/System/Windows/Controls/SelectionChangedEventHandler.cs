// Stands in for Silverlight's System.Windows.Controls.SelectionChangedEventHandler.
namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
