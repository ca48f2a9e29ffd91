// Stands in for Silverlight's System.Windows.Media.VisualTreeHelper: walks the element tree (children, content, template roots).
using System.Linq;

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            var element = reference as FrameworkElement;
            return element == null ? 0 : element.LogicalChildren.Count(c => c != null);
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            var element = reference as FrameworkElement;
            if (element == null)
                throw new ArgumentOutOfRangeException("childIndex");
            return element.LogicalChildren.Where(c => c != null).ElementAt(childIndex);
        }

        public static DependencyObject GetParent(DependencyObject reference)
        {
            var element = reference as FrameworkElement;
            return element == null ? null : element.Parent;
        }
    }
}
