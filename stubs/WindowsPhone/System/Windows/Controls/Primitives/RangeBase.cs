// Stands in for Silverlight's System.Windows.Controls.Primitives.RangeBase.
namespace System.Windows.Controls.Primitives
{
    public abstract class RangeBase : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), null);

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
