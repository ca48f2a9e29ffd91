// Stands in for Silverlight's System.Windows.VisualState: a named state and the storyboard that shows it.
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows
{
    [ContentProperty("Storyboard")]
    public sealed class VisualState : DependencyObject
    {
        public Storyboard Storyboard { get; set; }
    }
}
