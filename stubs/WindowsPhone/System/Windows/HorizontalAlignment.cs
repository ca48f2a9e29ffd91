// Stands in for Silverlight's System.Windows.HorizontalAlignment.
namespace System.Windows
{
    public enum HorizontalAlignment
    {
        Left, Center, Right, Stretch
    }
}
