// Stands in for Silverlight's System.Windows.TextWrapping.
namespace System.Windows
{
    public enum TextWrapping
    {
        NoWrap = 1, Wrap = 2
    }
}
