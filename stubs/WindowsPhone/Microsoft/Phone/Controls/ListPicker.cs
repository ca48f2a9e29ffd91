// Stands in for the phone toolkit's Microsoft.Phone.Controls.ListPicker: a selector that always has one of its items selected.
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;

namespace Microsoft.Phone.Controls
{
    public class ListPicker : Selector
    {
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedItem == null && Items.Count > 0)
                SelectedItem = Items[0];
        }
    }
}
