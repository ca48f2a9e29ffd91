using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace C1.Phone
{
    internal static class Extensions
    {
        /// <summary>
        /// The panel that hosts the items of the control, found in its visual tree; null before the template is applied.
        /// </summary>
        internal static Panel GetItemsHost(ItemsControl control)
        {
            return FindItemsHost(control, control);
        }

        static Panel FindItemsHost(DependencyObject element, ItemsControl owner)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                var panel = child as Panel;
                if (panel != null && ItemsControl.GetItemsOwner(panel) == owner)
                    return panel;
                var found = FindItemsHost(child, owner);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Binds the target's property one way to the source's property that the expression names.
        /// </summary>
        internal static BindingExpression SetBinding<T>(FrameworkElement target, DependencyProperty property, T source, Expression<Func<T, object>> path)
        {
            var member = path.Body as MemberExpression ?? (MemberExpression)((UnaryExpression)path.Body).Operand;
            return target.SetBinding(property, new Binding(member.Member.Name) { Source = source });
        }

        internal static GeneralTransform C1TransformToVisual(this UIElement element, UIElement visual)
        {
            return element.TransformToVisual(visual);
        }
    }
}
