// Stands in for Silverlight's System.Windows.Controls.Grid: rows and columns are kept, not laid out.
using System.Collections.ObjectModel;

namespace System.Windows.Controls
{
    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public Grid()
        {
            RowDefinitions = new Collection<RowDefinition>();
            ColumnDefinitions = new Collection<ColumnDefinition>();
        }

        public Collection<RowDefinition> RowDefinitions { get; private set; }

        public Collection<ColumnDefinition> ColumnDefinitions { get; private set; }

        public static void SetRow(FrameworkElement element, int value)
        {
            element.SetValue(RowProperty, value);
        }

        public static int GetColumn(FrameworkElement element)
        {
            return (int)element.GetValue(ColumnProperty);
        }

        public static void SetColumn(FrameworkElement element, int value)
        {
            element.SetValue(ColumnProperty, value);
        }

        public static void SetRowSpan(FrameworkElement element, int value)
        {
            element.SetValue(RowSpanProperty, value);
        }

        public static void SetColumnSpan(FrameworkElement element, int value)
        {
            element.SetValue(ColumnSpanProperty, value);
        }
    }
}
