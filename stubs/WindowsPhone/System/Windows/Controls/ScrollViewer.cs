// Stands in for Silverlight's System.Windows.Controls.ScrollViewer: keeps the offsets it is scrolled to.
namespace System.Windows.Controls
{
    public sealed class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(ScrollViewer), null);

        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
        }

        public double ScrollableHeight
        {
            get { return 0; }
        }

        public double ViewportHeight
        {
            get { return ActualHeight; }
        }

        public void ScrollToVerticalOffset(double offset)
        {
            SetValue(VerticalOffsetProperty, offset);
        }
    }
}
