// Stands in for Coding4Fun.Phone.Controls.Toolkit.Primitives.LoopingSelector: a wheel over a data source (no rendering).
using System.Windows;
using System.Windows.Controls;

namespace Coding4Fun.Phone.Controls.Toolkit.Primitives
{
    public class LoopingSelector : Control
    {
        public ILoopingSelectorDataSource DataSource { get; set; }

        public bool IsExpanded { get; set; }

        public Size ItemSize { get; set; }

        public Thickness ItemMargin { get; set; }

        public DataTemplate ItemTemplate { get; set; }
    }
}
