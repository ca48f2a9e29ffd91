// Stands in for the phone toolkit's Microsoft.Phone.Controls.ContextMenuService: the context menu attached to an element.
using System.Windows;

namespace Microsoft.Phone.Controls
{
    public static class ContextMenuService
    {
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService), null);

        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            return (ContextMenu)element.GetValue(ContextMenuProperty);
        }

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
        }
    }
}
