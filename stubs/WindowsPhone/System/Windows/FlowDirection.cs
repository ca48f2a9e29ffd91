// Stands in for Silverlight's System.Windows.FlowDirection.
namespace System.Windows
{
    public enum FlowDirection
    {
        LeftToRight, RightToLeft
    }
}
