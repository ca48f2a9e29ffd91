// Stands in for Silverlight's System.Windows.VisualStateGroup: the states of one group.
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace System.Windows
{
    [ContentProperty("States")]
    public sealed class VisualStateGroup : DependencyObject
    {
        public VisualStateGroup()
        {
            States = new Collection<VisualState>();
        }

        public Collection<VisualState> States { get; private set; }
    }
}
