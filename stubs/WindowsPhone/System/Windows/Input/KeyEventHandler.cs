// Stands in for Silverlight's System.Windows.Input.KeyEventHandler.
namespace System.Windows.Input
{
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}
