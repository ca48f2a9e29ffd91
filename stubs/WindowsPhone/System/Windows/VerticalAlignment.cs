// Stands in for Silverlight's System.Windows.VerticalAlignment.
namespace System.Windows
{
    public enum VerticalAlignment
    {
        Top, Center, Bottom, Stretch
    }
}
