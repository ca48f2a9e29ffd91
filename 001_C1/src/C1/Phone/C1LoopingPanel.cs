using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace C1.Phone
{
    /// <summary>
    /// Represents a virtualizing panel that creates and shows only those children that are visible or 
    /// are about to get visible due to scrolling.
    /// </summary>
    public class C1LoopingPanel : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Represents the DependencyProperty which represents the offset by which the panel can be scrolled.
        /// </summary>
        internal static readonly DependencyProperty ActualVerticalOffsetProperty =
            DependencyProperty.Register("ActualVerticalOffset", typeof(double), typeof(C1LoopingPanel),
                new PropertyMetadata(0.0, (d, a) => (d as C1LoopingPanel).SetActualVerticalOffset((double)a.NewValue)));

        /// <summary>
        /// Not read by any code in this panel; a flick is always animated through the storyboard
        /// and never driven by the flick timer.
        /// </summary>
        private const bool FLICK_USING_ANIMATION = true;

        /// <summary>
        /// Deceleration rate which is used during the flicking of the control.
        /// </summary>
        private double _deceleratingRate = 0.98;

        /// <summary>
        /// Gets or sets a value indicating whether the panel is virtualizing.
        /// </summary>
        private bool IsVirtualizing { get; set; }

        /// <summary>
        /// Owner control of the panel.
        /// </summary>
        private C1LoopingList _owner;

        /// <summary>
        /// Dispatcher timer which is used to update the animation during flicking.
        /// </summary>
        private DispatcherTimer _flickTimer = new DispatcherTimer();

        /// <summary>
        /// Storyboard for the scroll animation.
        /// </summary>
        private Storyboard _scrollStoryboard = new Storyboard();

        /// <summary>
        /// Animation which is used while scrolling.
        /// </summary>
        private DoubleAnimation _scrollAnimation = new DoubleAnimation();

        /// <summary>
        /// Offset by which the panel is actually scrolled.
        /// </summary>
        private double _offset;

        /// <summary>
        /// Actual viewport width of the panel.
        /// </summary>
        private double _viewportWidth;

        /// <summary>
        /// Actual viewport height of the panel.
        /// </summary>
        private double _viewportHeight;

        /// <summary>
        /// Current velocity of the flick.
        /// </summary>
        private double _flickVelocity;

        /// <summary>
        /// Gets a value indicating whether a scroll animation is running.
        /// </summary>
        private bool _animationRunning;

        /// <summary>
        /// Gets a value indicating whether the panel is being dragged.
        /// </summary>
        private bool _isDragging;

        /// <summary>
        /// Gets a value indicating whether a flick is in progress.
        /// </summary>
        private bool _isFlicking;

        /// <summary>
        /// Generator for circular panel.
        /// </summary>
        private CircularGenerator _generator;

        /// <summary>
        /// Item generator.
        /// </summary>
        private ItemContainerGenerator _itemContainerGeneratorForPanel;

        /// <summary>
        /// Start position.
        /// </summary>
        private int _startPosition;

        /// <summary>
        /// End position.
        /// </summary>
        private int _endPosition;

        /// <summary>
        /// Not set or read by any code in this panel.
        /// </summary>
        internal bool _isLoaded;

        /// <summary>
        /// Initializes a new instance of the panel.
        /// </summary>
        public C1LoopingPanel()
        {
            // Runs once per instance, so the gesture handlers and the storyboard target are wired
            // exactly once.
            SetCustomDefaultValues();
        }

        /// <summary>
        /// On Creation sets the custom defaults values for the business logic.
        /// </summary>
        private void SetCustomDefaultValues()
        {
            IsVirtualizing = true;

            _flickTimer.Tick += new EventHandler(flickTimer_Tick);

            // Every drag, flick and gesture event for the panel arrives through this listener;
            // without these subscriptions the panel cannot be scrolled by touch.
            C1GestureListener l = C1GestureService.GetGestureListener(this);
            l.GestureBegin += OnGestureBegin;
            l.GestureCompleted += OnGestureCompleted;
            l.DragStarted += OnDragStarted;
            l.DragDelta += OnDragDelta;
            l.DragCompleted += OnDragCompleted;
            l.Flick += OnFlick;

            // The animation drives the ActualVerticalOffset dependency property, whose change
            // callback forwards each animated value into SetActualVerticalOffset; the target and
            // property must be set before the storyboard is first begun.
            Storyboard.SetTarget(_scrollAnimation, this);
            Storyboard.SetTargetProperty(_scrollAnimation, new PropertyPath("ActualVerticalOffset"));
            _scrollStoryboard.Children.Add(_scrollAnimation);
            _scrollStoryboard.Completed += new EventHandler(OnAnimationStoryboardCompleted);
        }

        /// <summary>
        /// Gets the owner.
        /// </summary>
        private C1LoopingList Owner
        {
            get 
            {
                // The owner is looked up once and then cached; if the panel is not yet hosted by a
                // C1LoopingList this stays null and every getter below falls back to its default.
                if (_owner == null)
                {
                    _owner = ItemsControl.GetItemsOwner(this) as C1LoopingList;
                }
                return _owner; 
            }
        }

        /// <summary>
        /// Gets the item generator for the panel.
        /// </summary>
        private ItemContainerGenerator ItemContainerGeneratorForPanel
        {
            get
            {
                if (_itemContainerGeneratorForPanel == null)
                {
                    _itemContainerGeneratorForPanel = ItemContainerGenerator.GetItemContainerGeneratorForPanel(this);
                }
                return _itemContainerGeneratorForPanel;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to show the unselected items.
        /// </summary>
        private bool ShowUnselectedItems
        {
            get 
            {
                if (Owner == null)
                {
                    return true;
                }
                return Owner._showUnselectedItems; 
            }
        }

        /// <summary>
        /// Gets the height of one item.
        /// </summary>
        private double ItemsHeight
        {
            get
            {
                if (Owner == null)
                {
                    return 0;
                }
                return Owner._itemsHeight;
            }
        }

        /// <summary>
        /// Gets the width of an item.
        /// </summary>
        private double ItemsWidth
        {
            get
            {
                if (Owner == null)
                {
                    return 0;
                }
                return Owner._itemsWidth;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the panel is created in circular mode.
        /// </summary>
        private bool IsCircular
        {
            get
            {
                if (Owner == null)
                {
                    return true;
                }
                return Owner._isCircular;
            }
        }

        /// <summary>
        /// Called when a new gesture is beginning. Immediately stops a scroll animation.
        /// </summary>
        private void OnGestureBegin(object sender, C1GestureEventArgs e)
        {
            // Pausing hands the offset back to the user, so a new touch freezes the list where it
            // is instead of fighting the running animation.
            if (_animationRunning)
            {
                StopAnimation();
            }
        }

        /// <summary>
        /// Called when a gesture has completed. Scrolls to the closest item if no animation is running yet.
        /// </summary>
        private void OnGestureCompleted(object sender, C1GestureEventArgs e)
        {
            // When a drag ends without a flick, no animation is running, so the panel snaps to the
            // nearest item; after a flick the flick animation is already running and snapping is
            // skipped.
            if (!_animationRunning)
            {
                SelectClosest();
            }
        }

        /// <summary>
        /// Called when a drag has begun. Stops any flicking animation and shows items consistently.
        /// </summary>
        private void OnDragStarted(object sender, C1DragStartedGestureEventArgs e)
        {
            // Set before ShowOrHideItems so that unselected items become visible for the whole
            // drag.
            _isDragging = true;
            StopFlick();
            ShowOrHideItems();
        }

        /// <summary>
        /// Called repeatedly while the control is dragged with a gesture.
        /// </summary>
        private void OnDragDelta(object sender, C1DragDeltaGestureEventArgs e)
        {
            // Dragging down gives a positive VerticalChange, which lowers the offset and moves
            // earlier items into the centre.
            SetActualVerticalOffset(_offset - e.VerticalChange);
        }

        /// <summary>
        /// Called when a dragging of the control has been completed.
        /// </summary>
        private void OnDragCompleted(object sender, C1DragCompletedGestureEventArgs e)
        {
            _isDragging = false;
        }

        /// <summary>
        /// Called when a flicking of the control has been completed. Animates from the current point
        /// to the point in which the panel will end after flicking with a certain velocity. Tries to end the 
        /// flicking at the border of an item.
        /// </summary>
        private void OnFlick(object sender, C1FlickGestureEventArgs e)
        {
            _isFlicking = true;

            // uses formulas from http://en.wikipedia.org/wiki/Equations_of_motion
            // all velocities are in points / ms
            double initialVelocity = Math.Abs(e.VerticalVelocity) / 2000.0;
            double deceleration = -0.003;
            double timeToZero = -initialVelocity / deceleration;
            double distanceToZero = initialVelocity * timeToZero + deceleration * Math.Pow(timeToZero, 2) / 2.0;

            // Offset moves against the flick direction, because flicking up reveals later items
            // and so increases the offset.
            double targetVerticalOffset = _offset + distanceToZero * Math.Sign(e.VerticalVelocity) * -1.0;

            // try to end at the edge of an item
            double modulo =  targetVerticalOffset % ItemsHeight;
            double indexChange = targetVerticalOffset - modulo;

            // Flick targets are taken literally, with no wrapping around the circle, so a long
            // flick can travel past the end of the list; SetActualVerticalOffset then folds the
            // value back into range.
            bool takeShortPath = false;

            TimeSpan duration = TimeSpan.FromMilliseconds(Math.Abs(timeToZero));
            var easing = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
            SetAnimatedVerticalOffset(indexChange, takeShortPath, duration, easing);
        }

        /// <summary>
        /// Called when a flicking is done to scroll to its finishing point.
        /// </summary>
        private void flickTimer_Tick(object sender, EventArgs e)
        {
            double delta = (_flickVelocity / 100.0);
            SetActualVerticalOffset(_offset - delta);
            _flickVelocity *= _deceleratingRate;

            // Stops once the per-tick step, scaled by 60 ticks and 0.4, no longer exceeds one
            // item, and then snaps to the boundary in the direction of travel.
            if (Math.Abs(delta) * 60d * 0.4 <= ItemsHeight)
            {
                double targetVerticalOffset = Math.Sign(_flickVelocity) < 0
                    ? Math.Ceiling(_offset / ItemsHeight) * ItemsHeight
                    : Math.Floor(_offset / ItemsHeight) * ItemsHeight;

                StopFlick();
                SetAnimatedVerticalOffset(targetVerticalOffset);
            }
        }

        /// <summary>
        /// Scrolls one item up or down depending on what is currently closer.
        /// </summary>
        private void SelectClosest()
        {
            // get the closest position
            double targetVerticalOffset = 
                _offset % ItemsHeight < ItemsHeight / 2.0
                ? _offset - _offset % ItemsHeight
                : _offset - _offset % ItemsHeight + ItemsHeight;

            SetAnimatedVerticalOffset(targetVerticalOffset);
        }

        /// <summary>
        /// Centers the given item in the panel and selects it.
        /// </summary>
        public void CenterChild(object item, bool animate)
        {
            StopFlick();
            if (Owner != null)
            {
                // IndexOf returns -1 for an item not in the list, which gives a target one item
                // height above zero.
                int index = Owner.Items.IndexOf(item);
                double targetVerticalOffset = index * ItemsHeight;
                if (animate)
                {
                    SetAnimatedVerticalOffset(targetVerticalOffset);
                }
                else
                {
                    SetActualVerticalOffset(targetVerticalOffset);
                }
            }
        }

        /// <summary>
        /// Decides whether the items should be shown or hidden.
        /// </summary>
        internal void ShowOrHideItems()
        {
            foreach (C1LoopingListItem child in Children)
            {
                UpdateIsVisible(child);
            }
        }

        /// <summary>
        /// Shows or hides the given container depending on the current state.
        /// </summary>
        private void UpdateIsVisible(C1LoopingListItem child)
        {
            // Unselected items are hidden only while the panel is at rest with ShowUnselectedItems
            // off; any drag or animation makes every item visible.
            bool isVisible = ShowUnselectedItems || _animationRunning || _isDragging || child.IsSelected;
            // The IsVisible setter is only called when the value actually changes.
            if (isVisible != child._isVisible)
            {
                child.IsVisible = isVisible;
            }
        }

        /// <summary>
        /// Stops a flick and resets all related flags.
        /// </summary>
        private void StopFlick()
        {
            _isFlicking = false;
            _flickTimer.Stop();
            _flickVelocity = 0.0;
        }

        /// <summary>
        /// Stops a scrolling animation.
        /// </summary>
        private void StopAnimation()
        {
            // Pause rather than Stop leaves the animated property at its current value instead of
            // jumping back to the base value.
            _scrollStoryboard.Pause();
            _isFlicking = false;
            _animationRunning = false;
        }

        /// <summary>
        /// Animates the vertical offset to a certain value.
        /// </summary>
        private void SetAnimatedVerticalOffset(double offset)
        {
            // Programmatic and snap scrolls take the short way around the circle over 0.4 s.
            SetAnimatedVerticalOffset(offset, true, TimeSpan.FromSeconds(0.4), new QuadraticEase());
        }

        /// <summary>
        /// Animates the vertical offset to a certain value.
        /// </summary>
        /// <param name="offset">Vertical offset to which the panel should be scrolled.</param>
        /// <param name="takeShortPath">In circular mode, whether the shorter way around the circle should be taken.</param>
        /// <param name="duration">Duration of the scrolling.</param>
        /// <param name="easing">Easing function which should be used for scrolling.</param>
        private void SetAnimatedVerticalOffset(double offset, bool takeShortPath, TimeSpan duration, IEasingFunction easing)
        {
            _scrollAnimation.Duration = duration;
            _scrollAnimation.EasingFunction = easing;
            _scrollAnimation.From = _offset;
            
            if(IsCircular && takeShortPath != false)
            {
                // The target is shifted by one full extent when the direct route is more than half
                // the circle. Example: with an extent of 1000, going from 900 to 100 animates to
                // 1100, which wraps to 100.
                _scrollAnimation.To = _offset - offset > ExtentHeight / 2.0
                    ? offset + ExtentHeight
                    : offset - _offset > ExtentHeight / 2.0
                    ? offset - ExtentHeight
                    : offset;
            }
            else
            {
                _scrollAnimation.To = offset;
            }

            _scrollStoryboard.Begin();
            _animationRunning = true;
        }

        /// <summary>
        /// Called when an animation is finished.
        /// </summary>
        private void OnAnimationStoryboardCompleted(Object sender, EventArgs e)
        {
            // Index of the centred item after wrapping. The offset is already in [0, extent)
            // unless it equals the extent exactly, in which case the modulo gives index 0.
            int index = (int)(_offset % ExtentHeight / ItemsHeight);
            // Guards against a NaN or out-of-range index when the list is empty or the offset is
            // not a whole item.
            if (Owner != null && index >= 0 && index < Owner.Items.Count)
            {
                Owner.SelectedItem = Owner.Items[index];
            }
            _animationRunning = false;
            _isFlicking = false;

            ShowOrHideItems();
        }

        /// <summary>
        /// What actually takes place when the actual value of the vertical offset is set.
        /// </summary>
        private void SetActualVerticalOffset(double offset)
        {
            if (!IsCircular)
            {
                if (_isFlicking)
                {
                    // Setting Duration to zero ends the flick animation at once when it overshoots
                    // either end of a non-circular list.
                    if (offset < 0.0 || offset > ExtentHeight - ItemsHeight)
                    {
                        _scrollAnimation.Duration = TimeSpan.Zero;
                    }
                }
                // Clamps the offset to [0, extent - one item], so the last item can still reach
                // the centre but not beyond it.
                _offset = Math.Max(0.0, Math.Min(ExtentHeight - ItemsHeight, offset));
            }
            else
            {
                if (offset < 0.0)
                {
                    // Wraps negative offsets into [0, extent). Example: with an extent of 1000,
                    // -250 becomes 750.
                    _offset = offset - Math.Floor(offset / ExtentHeight) * ExtentHeight;
                }
                else if (offset > ExtentHeight)
                {
                    _offset = offset % ExtentHeight;
                }
                else
                {
                    _offset = offset;
                }
            }

            if (IsVirtualizing)
            {
                // With virtualization the realized range depends on the offset, so a full measure
                // is needed; otherwise arranging again is enough.
                InvalidateMeasure();
            }
            else
            {
                InvalidateArrange();
            }
        }

        /// <summary>
        /// Gets the number of items to be displayed.
        /// </summary>
        private int GetItemsCount()
        {
            if (Owner == null)
            {
                return 0;
            }
            return Owner.Items.Count;
        }

        /// <summary>
        /// Recycles any containers that are out of range.
        /// </summary>
        private void RecycleContainers()
        {
            if (Owner != null)
            {
                // The cast assumes the generator supports recycling. Failures from individual
                // recycle calls are swallowed so that one stale container cannot abort the measure
                // pass.
                IRecyclingItemContainerGenerator rg = (IRecyclingItemContainerGenerator)ItemContainerGenerator;
                int count = GetItemsCount();

                // Iterates over a copy, because recycling can change Children.
                foreach (UIElement child in new List<UIElement>(Children))
                {
                    int itemIndex = ItemContainerGeneratorForPanel.IndexFromContainer(child);
                    // Negative indices belong to containers no longer bound to an item and are
                    // left for DisconnectRecycledContainers.
                    if (!IsInRange(itemIndex, _startPosition, _endPosition, count) && itemIndex >= 0)
                    {
                        try
                        {
                            GeneratorPosition p = rg.GeneratorPositionFromIndex(itemIndex);
                            rg.Recycle(p, 1);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Checks if the given index is in range of the circular list.
        /// </summary>
        bool IsInRange(int itemIndex, int startPosition, int endPosition, int count)
        {
            // In a circular list the realized range can extend past either end of the item
            // indices, so an index also counts as in range when shifted by plus or minus count.
            // The parameters are ignored and the fields are used instead.
            if (itemIndex < _startPosition || itemIndex > _endPosition)
            {
                if (itemIndex < _startPosition + count || itemIndex > _endPosition + count)
                {
                    return itemIndex >= _startPosition - count && !(itemIndex > _endPosition - count);
                }
            }
            return true;
        }

        /// <summary>
        /// Disconnects any recycled containers.
        /// </summary>
        private void DisconnectRecycledContainers()
        {
            // Removes containers that recycling left unprepared. The cast throws if any child is
            // not a C1LoopingListItem.
            foreach (C1LoopingListItem child in new List<UIElement>(Children))
            {
                if (!child.IsPrepared)
                {
                    Children.Remove(child);
                }
            }
        }

        /// <summary>
        /// The measure method measures the available size required to the child elements.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            LoadPanel();
            
            Size desiredSize = new Size(
                double.IsInfinity(availableSize.Width) ? ItemsWidth : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? ItemsHeight * GetItemsCount() : availableSize.Height);

            // Y position that puts an item at the vertical centre of the viewport; the item at the
            // current offset is placed here.
            double minSelectedContainerY = (desiredSize.Height - ItemsHeight) / 2.0;

            int itemCount = GetItemsCount();

            // find index ranges for actual index range in OCs
            if (IsVirtualizing)
            {
                // indices in OCs generated first and last item
                _startPosition = (int)Math.Floor((_offset - minSelectedContainerY) / ItemsHeight);
                _endPosition = (int)Math.Ceiling((_offset - minSelectedContainerY + desiredSize.Height) / ItemsHeight);
            }
            else
            {
                _startPosition = 0;
                _endPosition = itemCount - 1;
            }

            // make sure with non-circular generating we do not overshoot
            if (!IsCircular)
            {
                _startPosition = Math.Max(0, _startPosition);
                _endPosition = Math.Min(itemCount - 1, _endPosition);
            }
            
            // Recycling runs before generation so that containers freed here can be reused for
            // newly visible items.
            RecycleContainers();

            if (itemCount > 0)
            {
                _generator = new CircularGenerator(this);
                // Disposing the generator ends the generation batch; this must happen before
                // DisconnectRecycledContainers.
                using (CircularGenerator generator = _generator)
                {
                    // creates containers for visible children
                    _generator.StartAt(_startPosition);
                    for (int itemIndex = _startPosition; itemIndex <= _endPosition; itemIndex++)
                    {
                        bool isNewlyRealized;
                        C1LoopingListItem child = _generator.GenerateNext(out isNewlyRealized) as C1LoopingListItem;
                        if (child != null)
                        {
                            if (isNewlyRealized)
                            {
                                AddInternalChild(child);
                                _generator.PrepareItemContainer(child);
                                UpdateIsVisible(child);
                            }
                            else
                            {
                                // A recycled container comes back from the generator but may
                                // already have been removed from Children.
                                if (!Children.Contains(child))
                                {
                                    AddInternalChild(child);
                                }
                                if (!child.IsPrepared)
                                {
                                    _generator.PrepareItemContainer(child);
                                    UpdateIsVisible(child);
                                }
                            }
                            child.Measure(new Size(ItemsWidth, ItemsHeight));
                        }
                    }
                }
            }

            DisconnectRecycledContainers();
            
            // Never reports more than a single column of items or the full extent.
            return new Size(Math.Min(ItemsWidth, desiredSize.Width), Math.Min(ExtentHeight, desiredSize.Height));
        }

        /// <summary>
        /// During the loading of the panel, this method ensures that the panel, which is always
        /// the direct child of the C1LoopingList, is used as the owner panel.
        /// </summary>
        private void LoadPanel()
        {
            if (Owner != null)
            {
                IsVirtualizing = Owner.IsVirtualizing;
                // Registers this panel with the owner so the owner reaches the panel that is
                // actually in use.
                if (Owner.Panel != this)
                {
                    Owner.Panel = this;
                }
            }
        }

        /// <summary>
        /// This method is called when the panel has to arrange its children.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            _viewportWidth = finalSize.Width;
            _viewportHeight = finalSize.Height;

            double minSelectedContainerY = (_viewportHeight - ItemsHeight) / 2.0;

            double actualY = 0;
            int itemIndex = -1;
            foreach (UIElement child in Children)
            {
                if (IsVirtualizing)
                {
                    itemIndex = ItemContainerGeneratorForPanel.IndexFromContainer(child);
                }
                else
                {
                    itemIndex++;
                }
                // In non-virtualizing mode the position assumes that Children are in item order.
                actualY = itemIndex * ItemsHeight;

                double actualItemY = actualY;

                if (IsCircular)
                {
                    // change position for easier animation to startindex
                    if (_offset - actualY < -ExtentHeight / 2.0)
                    {
                        actualItemY = actualY - ExtentHeight;
                    }
                    else if (_offset - actualY > ExtentHeight / 2.0)
                    {
                        actualItemY = actualY + ExtentHeight;
                    }
                }

                // Offset 0 puts item 0 at the centre; a larger offset moves items upward.
                child.Arrange(new Rect(
                    0,
                    minSelectedContainerY - _offset + actualItemY,
                    ItemsWidth,
                    ItemsHeight));
            }
            return finalSize;
        }

        #region IScrollInfo

        public bool CanHorizontallyScroll
        {
            get { return false; }
            set { }
        }

        public bool CanVerticallyScroll
        {
            get { return true; }
            set { }
        }

        public double ExtentHeight
        {
            get { return ItemsHeight * GetItemsCount(); }
        }

        public double ExtentWidth
        {
            get { return ItemsWidth; }
        }

        public void LineDown()
        {
        }

        public void LineLeft()
        {
        }

        public void LineRight()
        {
        }

        public void LineUp()
        {
        }

        public Rect MakeVisible(UIElement visual, Rect rectangle)
        {
            return rectangle;
        }

        public void MouseWheelDown()
        {
        }

        public void MouseWheelLeft()
        {
        }

        public void MouseWheelRight()
        {
        }

        public void MouseWheelUp()
        {
        }

        public void PageDown()
        {
        }

        public void PageLeft()
        {
        }

        public void PageRight()
        {
        }

        public void PageUp()
        {
        }

        public ScrollViewer ScrollOwner { get; set; }

        public void SetHorizontalOffset(double offset) { }

        public double HorizontalOffset
        {
            get { return 0; }
        }

        public void SetVerticalOffset(double offset)
        {
            // External vertical scroll requests are always animated, never applied instantly.
            SetAnimatedVerticalOffset(offset);
        }

        public double VerticalOffset
        {
            get { return this._offset; }
        }

        public double ViewportHeight
        {
            get { return this._viewportHeight; }
        }

        public double ViewportWidth
        {
            get { return this._viewportWidth; }
        }

        #endregion

        private class CircularGenerator : IDisposable
        {
            private C1LoopingPanel _panel;
            private IItemContainerGenerator _generator;
            private int _startPosition;
            private IDisposable _currentGenerator;

            public CircularGenerator(C1LoopingPanel panel)
            {
                this._panel = panel;
                this._generator = panel.ItemContainerGenerator;
            }

            public void StartAt(int startPosition)
            {
                int itemsCount = _panel.GetItemsCount();
                // Normalises a start index that can be negative, for any negative value.
                // Division by zero is avoided because the caller checks itemCount > 0.
                _startPosition = (startPosition % itemsCount + itemsCount) % itemsCount;
                GeneratorPosition current = _generator.GeneratorPositionFromIndex(_startPosition);
                _currentGenerator = _generator.StartAt(current, GeneratorDirection.Forward, true);
            }

            internal UIElement GenerateNext(out bool isNewlyRealized)
            {
                UIElement generateNext = _generator.GenerateNext(out isNewlyRealized) as UIElement;
                // On reaching the end of the items, generation restarts at index 0; this is what
                // lets the realized range wrap around the circle.
                if (generateNext == null)
                {
                    _currentGenerator.Dispose();
                    GeneratorPosition currentPos = _generator.GeneratorPositionFromIndex(0);
                    _currentGenerator = _generator.StartAt(currentPos, GeneratorDirection.Forward, true);
                    generateNext = _generator.GenerateNext(out isNewlyRealized) as UIElement;
                }
                return generateNext;
            }

            internal void PrepareItemContainer(UIElement child)
            {
                _generator.PrepareItemContainer(child);
            }

            public void Dispose()
            {
                if (_currentGenerator != null)
                {
                    _currentGenerator.Dispose();
                }
            }
        }
    }
}
