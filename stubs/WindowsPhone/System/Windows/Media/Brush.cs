// Stands in for Silverlight's System.Windows.Media.Brush.
namespace System.Windows.Media
{
    public abstract class Brush : DependencyObject
    {
    }
}
