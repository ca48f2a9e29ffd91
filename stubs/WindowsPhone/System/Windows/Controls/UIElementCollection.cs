// Stands in for Silverlight's System.Windows.Controls.UIElementCollection: a panel's children, parented to it.
using System.Collections.ObjectModel;

namespace System.Windows.Controls
{
    public sealed class UIElementCollection : Collection<UIElement>
    {
        readonly FrameworkElement _owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            FrameworkElement.SetParent(item, _owner);
        }

        protected override void SetItem(int index, UIElement item)
        {
            FrameworkElement.SetParent(this[index], null);
            base.SetItem(index, item);
            FrameworkElement.SetParent(item, _owner);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            FrameworkElement.SetParent(item, null);
        }

        protected override void ClearItems()
        {
            var items = new UIElement[Count];
            CopyTo(items, 0);
            base.ClearItems();
            foreach (var item in items)
                FrameworkElement.SetParent(item, null);
        }
    }
}
