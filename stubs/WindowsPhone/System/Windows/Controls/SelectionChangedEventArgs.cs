// Stands in for Silverlight's System.Windows.Controls.SelectionChangedEventArgs.
using System.Collections;

namespace System.Windows.Controls
{
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }

        public IList RemovedItems { get; private set; }
    }
}
