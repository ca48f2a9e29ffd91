/*
 * Shows arbitrary content in a Popup template part that is stretched over the whole current phone
 * page while IsOpen is true. Setting IsOpen runs OnIsOpenPropertyChanged. When the root visual is
 * a PhoneApplicationFrame, that callback hides the system tray and the page's application bar as
 * the two Hide properties allow, saving their prior visibility in fields so that closing can
 * restore it. While open, the control listens to the frame's back key, closing itself instead of
 * navigating, and to page size changes, resizing and re-offsetting the popup. OnApplyTemplate must
 * find both template parts before positioning can work; until then only the content size is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Globalization;
using System;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Controls;


namespace C1.Phone
{
    /// <summary>
    /// Represents a control that displays a window without a frame or title bar that 
    /// floats over an application and can display any arbitrary content.
    /// </summary>
    [TemplatePart(Name = PopupElementName, Type = typeof(Popup))]
    [TemplatePart(Name = ContentPanelElementName, Type = typeof(Grid))]
    [TemplateVisualState(Name = "Open", GroupName = "OpenStates")]
    [TemplateVisualState(Name = "Closed", GroupName = "OpenStates")]
    public class C1Popup : ContentControl
    {
        #region Fields (6)

        internal const string PopupElementName = "Popup";
        internal const string ContentPanelElementName = "ContentPanel";


        /// <summary>
        /// Tray visibility read just before opening hides it; OnPopupClosed writes it back, so the
        /// value only matters between an open and the following close.
        /// </summary>
        private bool _savedSystemTrayIsVisible;
        /// <summary>
        /// Application bar visibility saved on open and restored on close, under the same
        /// conditions in both places.
        /// </summary>
        private bool _savedApplicationBarIsVisible;
        /// <summary>
        /// Set to true while OnApplyTemplate runs and reset to false if any required template part
        /// is missing.
        /// </summary>
        internal bool _isLoaded;
        /// <summary>
        /// Popup template part; while it is null, AdjustPopupPosition only sizes the content and
        /// sets no offsets.
        /// </summary>
        internal Popup _elementPopup;

        internal Grid _elementContentPanel;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the C1Popup class.
        /// </summary>
        public C1Popup()
        {
            // Enables raising IsOpenChanged from the property callback; nothing in this class sets
            // it back to false.
            _throwIsOpenChanged = true;
            this.DefaultStyleKey = typeof(C1Popup);
            // Applies the Open or Closed state without transitions once loaded, so the initial
            // look appears without animation.
            this.Loaded += (a, b) => { ChangeVisualStateOpen(false); };
            SetCustomDefaultValues();
        }

        #endregion Constructors

        #region Properties (3)

        /// <summary>
        /// Gets or sets whether control is open.
        /// </summary>
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="C1Popup.IsOpen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(C1Popup), new PropertyMetadata(false, OnIsOpenPropertyChanged));

        /// <summary>
        /// Gets or sets whether the tray bar is hiden when the dialog is open.
        /// </summary>
        public bool HideTrayBarWhenOpen
        {
            get { return (bool)GetValue(HideTrayBarWhenOpenProperty); }
            set { SetValue(HideTrayBarWhenOpenProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="C1Popup.HideTrayBarWhenOpen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HideTrayBarWhenOpenProperty =
            DependencyProperty.Register("HideTrayBarWhenOpen", typeof(bool), typeof(C1Popup), new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets whether the application bar is hiden when the dialog is open.
        /// </summary>
        public bool HideApplicationBarWhenOpen
        {
            get { return (bool)GetValue(HideApplicationBarWhenOpenProperty); }
            set { SetValue(HideApplicationBarWhenOpenProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="C1Popup.HideApplicationBarWhenOpen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HideApplicationBarWhenOpenProperty =
            DependencyProperty.Register("HideApplicationBarWhenOpen", typeof(bool), typeof(C1Popup), new PropertyMetadata(true));

        #endregion Properties

        #region Events (1)



        /// <summary>
        /// Occurs when the IsOpen property has been changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs<bool>> IsOpenChanged;

        #endregion Events

        #region Methods

        private void SetCustomDefaultValues()
        {
        }

        private void InitializePopupPart()
        {
        }

        private void InitializeContentPanelPart()
        {
            // Marking ManipulationStarted handled stops the routed event from bubbling past the
            // content panel to its ancestors.
            _elementContentPanel.ManipulationStarted += (s, e) => { e.Handled = true; };
        }

        private PhoneApplicationFrame Frame
        {
            // Null when the root visual is not a PhoneApplicationFrame; OnIsOpenChanged then skips
            // all tray, application bar and back key handling.
            get { return Application.Current.RootVisual as PhoneApplicationFrame; }
        }

        private PhoneApplicationPage Page
        {
            // Null when there is no frame or when the frame's current content is not a
            // PhoneApplicationPage.
            get { return Frame == null ? null : Frame.Content as PhoneApplicationPage; }
        }

        private void OnIsOpenChanged(bool oldValue)
        {
            // Without a frame nothing is hidden or subscribed, but the property callback still
            // raises IsOpenChanged and changes the visual state.
            if (this.Frame != null)
            {
                if (IsOpen)
                    OnPopupOpened();
                else
                    OnPopupClosed();
            }
        }

        private void OnPopupOpened()
        {
            if (HideTrayBarWhenOpen)
            {
                // Saves the tray visibility and then hides the tray; an InvalidOperationException
                // from SystemTray is swallowed inside the action.
                Action action = delegate
                {
                    try
                    {
                        _savedSystemTrayIsVisible = SystemTray.IsVisible;
                        SystemTray.IsVisible = false;
                    }
                    catch (InvalidOperationException)
                    {
                        // It seems visibility is changed
                        //   when the method is called from constructor.
                    }
                };

                // Runs the action at once; the catch hands it to the dispatcher so that it runs
                // later on the UI thread.
                try
                {
                    action();
                }
                catch (InvalidOperationException)
                {
                    // It seems visibility is not changed, call our code later.
                    Dispatcher.BeginInvoke(action);
                }
            }

            // Subscribed on every open and removed on close, so OnBackKeyPress only takes part in
            // navigation while the popup is open.
            this.Frame.BackKeyPress += OnBackKeyPress;

            if (Page != null)
            {
                Page.SizeChanged += OnPageSizeChanged;

                // The bar is saved and hidden only when the page has one and
                // HideApplicationBarWhenOpen is true.
                if (Page.ApplicationBar != null && this.HideApplicationBarWhenOpen)
                {
                    _savedApplicationBarIsVisible = this.Page.ApplicationBar.IsVisible;
                    Page.ApplicationBar.IsVisible = false;
                }

                // Stretches the content over the page now; later page resizes come through
                // OnPageSizeChanged.
                AdjustPopupPosition(this, Page);
            }
        }

        private void OnPopupClosed()
        {
            if (HideTrayBarWhenOpen)
            {
                Action action = delegate
                {
                    try
                    {
                        // Restores the visibility saved by OnPopupOpened.
                        SystemTray.IsVisible = _savedSystemTrayIsVisible;
                    }
                    catch (InvalidOperationException)
                    {
                        // It seems visibility is changed
                        //   when the method is called from constructor.
                    }
                };

                try
                {
                    action();
                }
                catch (InvalidOperationException)
                {
                    // It seems visibility is not changed, call our code later.
                    Dispatcher.BeginInvoke(action);
                }
            }

            // Restores only under the same conditions the open path used to hide the bar.
            if (Page != null && Page.ApplicationBar != null && this.HideApplicationBarWhenOpen)
                Page.ApplicationBar.IsVisible = _savedApplicationBarIsVisible;

            // Pairs with the subscription in OnPopupOpened; removing a handler that is not
            // attached has no effect.
            this.Frame.BackKeyPress -= OnBackKeyPress;

            if (Page != null)
                Page.SizeChanged -= OnPageSizeChanged;
        }

        private void OnPageSizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdjustPopupPosition(this, Page);
        }

        private void OnBackKeyPress(object sender, CancelEventArgs e)
        {
            // Pressing back while open closes the popup and cancels the navigation; while closed,
            // the key is left to normal handling.
            if (this.IsOpen)
            {
                IsOpen = false;
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Gate checked by OnIsOpenPropertyChanged before raising IsOpenChanged.
        /// </summary>
        private bool _throwIsOpenChanged;

        private static void AdjustPopupPosition(C1Popup popup, PhoneApplicationPage page)
        {
            // Callers check Page for null first; a null page throws ArgumentException.
            if (page == null)
                throw new ArgumentException();

            if (popup != null)
            {
                var content = popup.Content as FrameworkElement;

                if (content != null)
                {
                    // The content always takes the page's full actual size, even before the Popup
                    // part exists.
                    content.Width = page.ActualWidth;
                    content.Height = page.ActualHeight;

                    if (popup._elementPopup == null)
                        return;

                    // Maps the control's top-left corner into page coordinates, giving how far the
                    // control sits from the page origin.
                    var point = popup.C1TransformToVisual(page).Transform(new Point(0, 0));

                    // Negative offsets move the popup back by that distance so it covers the page
                    // from its top-left corner: a control at (20, 100) gives offsets (-20, -100).
                    if (popup.FlowDirection == System.Windows.FlowDirection.LeftToRight)
                    {
                        popup._elementPopup.HorizontalOffset = -point.X;
                        popup._elementPopup.VerticalOffset = -point.Y;
                    }
                    else
                    {
                        // For right-to-left, the horizontal offset is X minus the page width, e.g.
                        // X of 20 on a 480-wide page gives -460; the vertical offset matches the
                        // left-to-right case.
                        popup._elementPopup.HorizontalOffset = point.X - page.ActualWidth;
                        popup._elementPopup.VerticalOffset = -point.Y;
                    }
                }
            }
        }

        private static void OnIsOpenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var popup = d as C1Popup;
            var oldValue = (bool)e.OldValue;
            popup.OnIsOpenChanged(oldValue);

            // The event is raised after OnIsOpenChanged has hidden or restored the bars, and only
            // while _throwIsOpenChanged is true and a handler is attached.
            if (popup.IsOpenChanged != null && popup._throwIsOpenChanged)
                popup.IsOpenChanged(popup, new PropertyChangedEventArgs<bool>()
                {
                    OldValue = (bool)e.OldValue,
                    NewValue = (bool)e.NewValue
                });

            // Uses transitions here, unlike the Loaded and template paths.
            popup.ChangeVisualStateOpen(true);
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>.
        /// In simplest terms, this means the method is called just before a UI element displays in an application.
        /// For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Collects problems reported by VerifyTemplateChild through the ref parameter; the
            // check below treats any non-empty text as a failure.
            string errors = string.Empty;

            this._isLoaded = true;

            // Part 0.
            this._elementPopup = this.GetTemplateChild<Popup>(PopupElementName, true, ref errors);

            if (this._elementPopup != null)
                this.InitializePopupPart();

            // Part 1.
            this._elementContentPanel = this.GetTemplateChild<Grid>(ContentPanelElementName, true, ref errors);

            if (this._elementContentPanel != null)
                this.InitializeContentPanelPart();

            // Throw error or change state to default.
            if (!string.IsNullOrEmpty(errors))
            {
                this._isLoaded = false;

                // In the designer a broken template is tolerated silently; at run time it throws
                // with the collected details.
                if (!DesignerProperties.GetIsInDesignMode(this))
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to C1Popup.\nDetails: {0}", errors));
            }
            else
                this.ChangeVisualStateOpen(false);

            // The Popup part only exists from here on, so an already open control is repositioned
            // to get the offsets that were skipped before.
            if (this.IsOpen && this.Page != null)
                AdjustPopupPosition(this, this.Page);
        }

        /// <summary>
        /// Get a template child or resource.
        /// </summary>
        private T GetTemplateChild<T>(string childName, bool required, ref string errors) where T : class
        {
            DependencyObject templateChild = this.GetTemplateChild(childName);
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "template part", childName, templateChild, required, ref errors);
            // The as cast returns null when the child is missing or is of another type.
            return templateChild as T;
        }


        private static T GetTemplateChildResource<T>(FrameworkElement root, string resourceName, bool required, ref string errors) where T : class
        {
            // Looks the resource up only in the given root element's own Resources.
            object val = root.Resources[resourceName];
            ApplyTemplateHelper.VerifyTemplateChild(typeof(T), "resource", resourceName, val, required, ref errors);
            return val as T;
        }

        /// <summary>
        /// Non-generic shortcut that fixes the resource type to Storyboard.
        /// </summary>
        private static Storyboard GetTemplateChildResource(FrameworkElement root, string resourceName, bool required, ref string errors)
        {
            return GetTemplateChildResource<Storyboard>(root, resourceName, required, ref errors);
        }

        protected void ChangeVisualStateOpen(bool useTransitions)
        {
            // Exactly one of Closed or Open is chosen, from the current IsOpen value.
            if (!IsOpen)
                VisualStateHelper.GoToState(this, "Closed", useTransitions);

            if (IsOpen)
                VisualStateHelper.GoToState(this, "Open", useTransitions);
        }

        #endregion Methods
    }
}
