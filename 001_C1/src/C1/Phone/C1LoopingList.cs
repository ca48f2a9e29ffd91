using System;
using System.Windows.Controls;
using System.Windows;
using System.Collections.Specialized;
using System.Windows.Threading;
using System.ComponentModel;

namespace C1.Phone
{
    /// <summary>
    /// Represents a control that displays data in the shape of a list. 
    /// The user can navigate through the list by flicking or dragging items into the center of the control - the currently selected item.
    /// </summary>
    [StyleTypedProperty(Property = "ItemStyle", StyleTargetType = typeof(C1LoopingListItem))]
    public class C1LoopingList : ListBox
    {
        /// <summary>
        /// Identifies the ShowUnselectedItems dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowUnselectedItemsProperty =
                DependencyProperty.Register(
                "ShowUnselectedItems",
                typeof(bool),
                typeof(C1LoopingList),
                new PropertyMetadata(OnShowUnselectedItemsPropertyChanged));

        /// <summary>
        /// Identifies the ItemStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemStyleProperty =
            DependencyProperty.Register("ItemStyle", typeof(Style), typeof(C1LoopingList), null);

        /// <summary>
        /// Identifies the IsCircular dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCircularProperty =
        DependencyProperty.Register("IsCircular", typeof(bool), typeof(C1LoopingList),
        new PropertyMetadata(true, OnIsCircularPropertyChanged));

        /// <summary>
        /// Identifies the ItemHeight dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsHeightProperty =
        DependencyProperty.Register("ItemsHeight", typeof(double), typeof(C1LoopingList),
        new PropertyMetadata(148.0, OnItemsHeightPropertyChanged));

        /// <summary>
        /// Identifies the ItemWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsWidthProperty =
        DependencyProperty.Register("ItemsWidth", typeof(double), typeof(C1LoopingList),
        new PropertyMetadata(148.0, OnItemsWidthPropertyChanged));

        /// <summary>
        /// Identifies the IsVirtualizing dependency property.
        /// </summary>
        public static readonly DependencyProperty IsVirtualizingProperty =
        DependencyProperty.Register("IsVirtualizing", typeof(bool), typeof(C1LoopingList),
        new PropertyMetadata(false));

        /// <summary>
        /// These fields mirror the dependency properties and are updated in the change callbacks.
        /// Their starting values match the property defaults: circular is true, and both item sizes
        /// are 148.
        /// </summary>
        internal bool _isCircular = true;
        internal double _itemsHeight = 148;
        internal double _itemsWidth = 148;

        C1LoopingPanel _panel;

        /// <summary>
        /// No default is given for ShowUnselectedItems, so it starts false, which matches this
        /// field.
        /// </summary>
        internal bool _showUnselectedItems;

        internal bool _isLoaded;

        /// <summary>
        /// Initializes a new instance of the C1LoopingList class.
        /// </summary>
        public C1LoopingList()
        {
            DefaultStyleKey = typeof(C1LoopingList);
            SetCustomDefaultValues();
        }

        private void SetCustomDefaultValues()
        {
            SelectionChanged += new SelectionChangedEventHandler(OnSelectionChanged);
        }

        /// <summary>
        /// Scrolls the panel so that the current selection sits in the centre, without animation.
        /// It does nothing when nothing is selected (SelectedIndex is -1).
        /// </summary>
        private void InitializePanel()
        {
            if (SelectedIndex >= 0)
            {
                Panel.CenterChild(SelectedItem, false);
            }
        }

        /// <summary>
        /// The items host is found lazily, because it exists only after the template has been
        /// applied. The getter keeps returning null until the host is a C1LoopingPanel.
        /// </summary>
        internal C1LoopingPanel Panel
        {
            get
            {
                if (_panel == null)
                {
                    // The first time the panel is found, it is centred on the existing selection,
                    // so a selection made before the template was applied is shown.
                    this._panel = Extensions.GetItemsHost(this) as C1LoopingPanel;
                    if (_panel != null)
                    {
                        InitializePanel();
                    }
                }
                return _panel;
            }
            set
            {
                _panel = value;
                if (_panel != null)
                {
                    InitializePanel();
                }
            }
        }
        /// <summary>
        /// Occurs when item is tapped.
        /// </summary>
        public event EventHandler<C1GestureEventArgs> ItemTap;

        /// <summary>
        /// Each change handler first copies the new value into its field and then refreshes the
        /// panel if one exists. Before the template is applied, the field alone holds the value.
        /// </summary>
        private void OnShowUnselectedItemsChanged(bool oldValue)
        {
            _showUnselectedItems = ShowUnselectedItems;
            if (Panel != null)
                Panel.ShowOrHideItems();

        }

        private void OnItemsHeightChanged(double oldValue)
        {
            _itemsHeight = ItemsHeight;
            // Item size changes the layout, so the panel is measured again.
            if (Panel != null)
                Panel.InvalidateMeasure();
        }

        private void OnItemsWidthChanged(double oldValue)
        {
            _itemsWidth = ItemsWidth;
            if (Panel != null)
                Panel.InvalidateMeasure();
        }

        private void OnIsCircularChanged(bool oldValue)
        {
            _isCircular = IsCircular;
            // Switching between a circular and a bounded list changes the arrangement, so the
            // panel is measured again.
            if (Panel != null)
                Panel.InvalidateMeasure();
        }

        /// <summary>
        /// Gets or sets a whether to show unselected items in looping list.
        /// </summary>
        public bool ShowUnselectedItems
        {
            get
            {
                return (bool)GetValue(ShowUnselectedItemsProperty);
            }
            set
            {
                SetValue(ShowUnselectedItemsProperty, value);
            }
        }

        private static void OnShowUnselectedItemsPropertyChanged(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only for C1LoopingList, so d is always one and the cast
            // does not yield null.
            var _this = d as C1LoopingList;
            bool oldValue = (bool)e.OldValue;
            _this.OnShowUnselectedItemsChanged(oldValue);
        }

        /// <summary>
        /// Gets or sets a style for looping list item.
        /// </summary>
        public Style ItemStyle
        {
            get
            {
                return (Style)GetValue(ItemStyleProperty);
            }
            set
            {
                SetValue(ItemStyleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a whether to display circular looping list. 
        /// If the property value is true, the items are circled, so user can navigate through the list in circular order. If the property value is false - boundary items are not looped with each other.
        /// </summary>
        public bool IsCircular
        {
            get
            {
                return (bool)GetValue(IsCircularProperty);
            }
            set
            {
                SetValue(IsCircularProperty, value);
            }
        }

        private static void OnIsCircularPropertyChanged(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            var _this = d as C1LoopingList;
            bool oldValue = (bool)e.OldValue;
            _this.OnIsCircularChanged(oldValue);
        }

        /// <summary>
        /// Gets or sets the height of items inside looping control. 
        /// </summary>
        public double ItemsHeight
        {
            get
            {
                return (double)GetValue(ItemsHeightProperty);
            }
            set
            {
                SetValue(ItemsHeightProperty, value);
            }
        }

        private static void OnItemsHeightPropertyChanged(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            var _this = d as C1LoopingList;
            double oldValue = (double)e.OldValue;
            _this.OnItemsHeightChanged(oldValue);
        }

        /// <summary>
        /// Gets or sets the width of items inside looping control. 
        /// </summary>
        public double ItemsWidth
        {
            get
            {
                return (double)GetValue(ItemsWidthProperty);
            }
            set
            {
                SetValue(ItemsWidthProperty, value);
            }
        }

        private static void OnItemsWidthPropertyChanged(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            var _this = d as C1LoopingList;
            double oldValue = (double)e.OldValue;
            _this.OnItemsWidthChanged(oldValue);
        }

        /// <summary>
        /// Gets or sets the whether to virtualize visual elements in looping list.
        /// </summary>
        public bool IsVirtualizing
        {
            get
            {
                return (bool)GetValue(IsVirtualizingProperty);
            }
            set
            {
                SetValue(IsVirtualizingProperty, value);
            }
        }



        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a selection that added an item recentres, with animation. A selection change
            // that only removes items leaves the panel where it is.
            if (Panel != null && e.AddedItems.Count > 0)
            {
                Panel.CenterChild(SelectedItem, true);
            }
        }

        /// <summary>
        /// If the candidate item is its own container, return an Boolean 
        /// </summary>
        /// <param name="item">The candidate item</param>
        /// <returns>
        ///If true, the item is it's own container.
        ///If false, it is not.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is C1LoopingListItem;
        }

        /// <summary>
        /// Create or identify the element that is used to display the given item.
        /// </summary>
        /// <returns>Element that is used to display the given item.</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new C1LoopingListItem();
        }

        /// <summary>
        /// Prepares the specified element to display the specified item.
        /// </summary>
        /// <param name="element">Element used to display the specified item.</param>
        /// <param name="item">Specified item to display.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // GetContainerForItemOverride and IsItemItsOwnContainerOverride mean the element
            // passed in is always a C1LoopingListItem.
            C1LoopingListItem loopingListBoxItem = element as C1LoopingListItem;
            loopingListBoxItem.IsPrepared = true;

            // Отслеживаем нажатия на айтем
            var gestureListener = C1GestureService.GetGestureListener(loopingListBoxItem);
            // This runs once per prepared container and subscribes to that container's own
            // listener, and removing a delegate takes off only one instance, so
            // ClearContainerForItemOverride must undo each one.
            gestureListener.Tap += new EventHandler<C1GestureEventArgs>(this.OnItemTap);

            // The item's Style follows the list's ItemStyle through a binding, so later changes to
            // ItemStyle reach containers that already exist.
            Extensions.SetBinding(loopingListBoxItem, C1LoopingListItem.StyleProperty, this, x => x.ItemStyle);
            base.PrepareContainerForItemOverride(element, item);
        }

        /// <summary>
        /// Undoes the effects of the <see cref="PrepareContainerForItemOverride"/> method.
        /// </summary>
        /// <param name="element">Container element for the item.</param>
        /// <param name="item">The item to render.</param>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
            C1LoopingListItem loopingListBoxItem = element as C1LoopingListItem;
            loopingListBoxItem.IsPrepared = false;

            // Отписываемся от нажаний на айтем
            var gestureListener = C1GestureService.GetGestureListener(loopingListBoxItem);
            gestureListener.Tap -= new EventHandler<C1GestureEventArgs>(this.OnItemTap);

            // The ItemStyle binding is removed, so a recycled container does not keep the list's
            // style.
            loopingListBoxItem.ClearValue(C1LoopingListItem.StyleProperty);
        }

        private void OnItemTap(object sender, C1GestureEventArgs e)
        {
            if (ItemTap != null)
            {
                ItemTap(sender, e);
            }
        }

        /// <summary>
        /// Raises the ItemsChanged event.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // After the collection changes, the selected item is recentred without animation,
            // because its position in the loop may have moved.
            base.OnItemsChanged(e);
            if (SelectedItem != null && Panel != null)
            {
                Panel.CenterChild(SelectedItem, false);
            }
        }
    }
}
