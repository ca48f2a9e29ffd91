// Stands in for Silverlight's System.Windows.Controls.Primitives.IScrollInfo.
namespace System.Windows.Controls.Primitives
{
    public interface IScrollInfo
    {
        double ExtentHeight { get; }
        double VerticalOffset { get; }
        void SetVerticalOffset(double offset);
    }
}
