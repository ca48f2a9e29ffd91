// Stands in for Silverlight's System.Windows.Controls.ItemsControl: its items, from Items or ItemsSource, and their containers in the items host.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(OnItemsSourceChanged));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), null);

        private readonly ObservableCollection<object> _items = new ObservableCollection<object>();

        public ObservableCollection<object> Items
        {
            get { return _items; }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public static readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(ItemsControl), null);
        static readonly DependencyProperty ItemsOwnerProperty = DependencyProperty.RegisterAttached("ItemsOwner", typeof(ItemsControl), typeof(ItemsControl), null);

        bool _syncingItems;
        ItemContainerGenerator _generator;

        /// <summary>The panel that shows the item containers (made from ItemsPanel when the template has an ItemsPresenter).</summary>
        internal Panel ItemsHost;

        public ItemsControl()
        {
            _items.CollectionChanged += (s, e) =>
            {
                if (!_syncingItems)
                    OnItemsChangedCore(e);
            };
        }

        public ItemsPanelTemplate ItemsPanel
        {
            get { return (ItemsPanelTemplate)GetValue(ItemsPanelProperty); }
            set { SetValue(ItemsPanelProperty, value); }
        }

        public ItemContainerGenerator ItemContainerGenerator
        {
            get { return _generator ?? (_generator = new ItemContainerGenerator(this)); }
        }

        /// <summary>The items control whose items the panel shows, or null.</summary>
        public static ItemsControl GetItemsOwner(DependencyObject element)
        {
            return element == null ? null : element.GetValue(ItemsOwnerProperty) as ItemsControl;
        }

        static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ItemsControl)d;
            var oldNotify = e.OldValue as INotifyCollectionChanged;
            if (oldNotify != null)
                oldNotify.CollectionChanged -= control.OnSourceCollectionChanged;
            var newNotify = e.NewValue as INotifyCollectionChanged;
            if (newNotify != null)
                newNotify.CollectionChanged += control.OnSourceCollectionChanged;
            control.SyncItems(null);
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncItems(e);
        }

        /// <summary>Items holds what ItemsSource gives (read once, as the platform does), then one change is told.</summary>
        void SyncItems(NotifyCollectionChangedEventArgs e)
        {
            _syncingItems = true;
            try
            {
                _items.Clear();
                if (ItemsSource != null)
                {
                    foreach (var item in ReadItems(ItemsSource))
                        _items.Add(item);
                }
            }
            finally
            {
                _syncingItems = false;
            }
            OnItemsChangedCore(e ?? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>A list is read by Count and index, as the platform's virtualizing lists are; anything else is enumerated.</summary>
        static IEnumerable ReadItems(IEnumerable source)
        {
            var list = source.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>));
            if (source is IList || list == null)
                return source;
            var count = (int)typeof(System.Collections.Generic.ICollection<>).MakeGenericType(list.GetGenericArguments()).GetProperty("Count").GetValue(source);
            var indexer = list.GetProperty("Item");
            return Enumerable.Range(0, count).Select(i => indexer.GetValue(source, new object[] { i })).ToList();
        }

        void OnItemsChangedCore(NotifyCollectionChangedEventArgs e)
        {
            // With no items host, items that are elements themselves (panorama and pivot items) are its children.
            if (e.OldItems != null)
                foreach (var item in e.OldItems)
                    SetParent(item, null);
            foreach (var item in _items)
                if (ItemsHost == null && item is FrameworkElement)
                    SetParent(item, this);
            ItemContainerGenerator.Reset();
            RefreshItemsHost();
            OnItemsChanged(e);
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        protected virtual bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }

        protected virtual DependencyObject GetContainerForItemOverride()
        {
            return new ContentControl();
        }

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var container = element as ContentControl;
            if (container != null && container != item)
            {
                container.DataContext = item;
                container.Content = item;
                container.ContentTemplate = ItemTemplate;
            }
        }

        protected virtual void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            var container = element as ContentControl;
            if (container != null && container != item)
            {
                container.ClearValue(ContentControl.ContentProperty);
                container.ClearValue(DataContextProperty);
            }
        }

        internal bool IsItemItsOwnContainer(object item)
        {
            return IsItemItsOwnContainerOverride(item);
        }

        internal DependencyObject GetContainerForItem()
        {
            return GetContainerForItemOverride();
        }

        internal void PrepareContainerForItem(DependencyObject element, object item)
        {
            PrepareContainerForItemOverride(element, item);
        }

        internal void ClearContainerForItem(DependencyObject element, object item)
        {
            ClearContainerForItemOverride(element, item);
        }

        /// <summary>Makes the items host inside the template's ItemsPresenter (ItemsPanel, else a StackPanel).</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var presenter = Descendants(this).OfType<ItemsPresenter>().FirstOrDefault();
            if (presenter == null)
                return;
            var panel = (ItemsPanel != null ? ItemsPanel.LoadContent(this) : null) as Panel ?? new StackPanel();
            panel.SetValue(ItemsOwnerProperty, this);
            ItemsHost = panel;
            presenter.SetHost(panel);
            RefreshItemsHost();
        }

        /// <summary>A plain panel gets a prepared container per item; a virtualizing panel makes its own when measured.</summary>
        void RefreshItemsHost()
        {
            if (ItemsHost == null)
                return;
            if (ItemsHost is VirtualizingPanel)
            {
                ItemsHost.InvalidateMeasure();
                return;
            }
            ItemsHost.Children.Clear();
            for (int i = 0; i < _items.Count; i++)
            {
                bool isNew;
                var container = ItemContainerGenerator.Realize(i, out isNew) as UIElement;
                if (container == null)
                    continue;
                PrepareContainerForItem(container, _items[i]);
                ItemsHost.Children.Add(container);
            }
        }

        internal override System.Collections.Generic.IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return ItemsHost != null ? base.LogicalChildren : base.LogicalChildren.Concat(_items.OfType<FrameworkElement>()); }
        }
    }
}
