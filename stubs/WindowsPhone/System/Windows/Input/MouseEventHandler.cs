// Stands in for Silverlight's System.Windows.Input.MouseEventHandler.
namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
}
