// Stands in for the phone toolkit's Microsoft.Phone.Controls.TransitionService: the page transitions kept per element.
using System.Windows;

namespace Microsoft.Phone.Controls
{
    public static class TransitionService
    {
        public static readonly DependencyProperty NavigationInTransitionProperty =
            DependencyProperty.RegisterAttached("NavigationInTransition", typeof(NavigationInTransition), typeof(TransitionService), null);
        public static readonly DependencyProperty NavigationOutTransitionProperty =
            DependencyProperty.RegisterAttached("NavigationOutTransition", typeof(NavigationOutTransition), typeof(TransitionService), null);

        public static NavigationInTransition GetNavigationInTransition(UIElement element)
        {
            return (NavigationInTransition)element.GetValue(NavigationInTransitionProperty);
        }

        public static void SetNavigationInTransition(UIElement element, NavigationInTransition value)
        {
            element.SetValue(NavigationInTransitionProperty, value);
        }

        public static NavigationOutTransition GetNavigationOutTransition(UIElement element)
        {
            return (NavigationOutTransition)element.GetValue(NavigationOutTransitionProperty);
        }

        public static void SetNavigationOutTransition(UIElement element, NavigationOutTransition value)
        {
            element.SetValue(NavigationOutTransitionProperty, value);
        }
    }
}
