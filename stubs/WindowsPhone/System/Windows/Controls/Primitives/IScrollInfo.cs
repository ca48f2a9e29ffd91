// Stands in for Silverlight's System.Windows.Controls.Primitives.IScrollInfo.
namespace System.Windows.Controls.Primitives
{
    public interface IScrollInfo
    {
        bool CanHorizontallyScroll { get; set; }
        bool CanVerticallyScroll { get; set; }
        double ExtentHeight { get; }
        double ExtentWidth { get; }
        double HorizontalOffset { get; }
        ScrollViewer ScrollOwner { get; set; }
        double VerticalOffset { get; }
        double ViewportHeight { get; }
        double ViewportWidth { get; }
        void LineDown();
        void LineLeft();
        void LineRight();
        void LineUp();
        Rect MakeVisible(UIElement visual, Rect rectangle);
        void MouseWheelDown();
        void MouseWheelLeft();
        void MouseWheelRight();
        void MouseWheelUp();
        void PageDown();
        void PageLeft();
        void PageRight();
        void PageUp();
        void SetHorizontalOffset(double offset);
        void SetVerticalOffset(double offset);
    }
}
