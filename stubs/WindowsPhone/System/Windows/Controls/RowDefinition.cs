// Stands in for Silverlight's System.Windows.Controls.RowDefinition.
namespace System.Windows.Controls
{
    public sealed class RowDefinition : DependencyObject
    {
        public double MaxHeight { get; set; }

        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(GridLength), typeof(RowDefinition), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));

        public GridLength Height
        {
            get { return (GridLength)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }
    }
}
