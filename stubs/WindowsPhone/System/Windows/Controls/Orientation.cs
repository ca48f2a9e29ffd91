// Stands in for Silverlight's System.Windows.Controls.Orientation.
namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical = 0,
        Horizontal = 1
    }
}
