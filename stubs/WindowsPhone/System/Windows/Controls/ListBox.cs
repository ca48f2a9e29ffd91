// Stands in for Silverlight's System.Windows.Controls.ListBox.
using System.Collections;
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    public class ListBox : Selector
    {
        public ListBox()
        {
            SelectionChanged += (s, e) =>
            {
                foreach (var item in e.RemovedItems)
                    SetIsSelected(item, false);
                foreach (var item in e.AddedItems)
                    SetIsSelected(item, true);
            };
        }

        public IList SelectedItems
        {
            get { return SelectedItem == null ? new object[0] : new[] { SelectedItem }; }
        }

        void SetIsSelected(object item, bool value)
        {
            var container = ItemContainerGenerator.ContainerFromIndex(Items.IndexOf(item)) as ListBoxItem;
            if (container != null)
                container.IsSelected = value;
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ListBoxItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var container = element as ListBoxItem;
            if (container != null)
                container.IsSelected = item != null && Equals(item, SelectedItem);
        }
    }
}
