// Stands in for Silverlight's System.Windows.Controls.Primitives.Selector: one selected item among the items.
using System.Windows.Controls;

namespace System.Windows.Controls.Primitives
{
    public class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(OnSelectedItemChanged));

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public int SelectedIndex
        {
            get { return SelectedItem == null ? -1 : Items.IndexOf(SelectedItem); }
            set { SelectedItem = value < 0 ? null : Items[value]; }
        }

        /// <summary>A selected item that left the items is no longer selected.</summary>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedItem != null && !Items.Contains(SelectedItem))
                SelectedItem = null;
        }

        public event SelectionChangedEventHandler SelectionChanged;

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = (Selector)d;
            if (selector.SelectionChanged != null)
                selector.SelectionChanged(selector, new SelectionChangedEventArgs(
                    e.OldValue == null ? new object[0] : new[] { e.OldValue },
                    e.NewValue == null ? new object[0] : new[] { e.NewValue }));
        }
    }
}
