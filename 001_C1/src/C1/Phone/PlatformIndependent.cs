using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace C1.Phone
{
    internal static class PlatformIndependent
    {
        /// <summary>
        /// True when the element hangs under the application's root visual or under an open popup.
        /// </summary>
        internal static bool IsInVisualTree(FrameworkElement element)
        {
            DependencyObject current = element;
            while (current != null)
            {
                var popup = current as Popup;
                if (popup != null && popup.IsOpen)
                    return true;
                if (Application.Current != null && current == Application.Current.RootVisual)
                    return true;
                current = VisualTreeHelper.GetParent(current);
            }
            return false;
        }
    }
}
