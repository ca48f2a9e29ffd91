using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace C1.Phone
{
    /// <summary>
    /// Represents the selectable item in looping list.
    /// </summary>
    [TemplateVisualState(Name = "Collapsed", GroupName = "VisibilityStates")]
    [TemplateVisualState(Name = "Visible", GroupName = "VisibilityStates")]
    public class C1LoopingListItem : ListBoxItem
    {
        /// <summary>
        /// Identifies the IsVisible dependency property.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(bool), typeof(C1LoopingListItem), new PropertyMetadata(false, OnIsVisiblePropertyChanged));
        internal bool _isVisible;

        internal bool _isLoaded;

        internal bool IsPrepared
        { get; set; }

        /// <summary>
        /// Initializes a new instance of the C1LoopingListItem class. 
        /// </summary>
        public C1LoopingListItem()
        {

            DefaultStyleKey = typeof(C1LoopingListItem);
            // On Loaded, the item goes straight to the state that matches IsVisible, with no
            // transition, so a new container does not animate in.
            this.Loaded += (sender, args) => { ChangeVisualStateVisibility(false); };
        }

        /// <summary>
        /// When overridden in a derived class, is invoked when the <see cref="P:System.Windows.Controls.Control.Template" /> property changes.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // This string is never changed, so the error branch below is never taken and the item
            // is always marked as loaded.
            string problemFoundWhileApplyingTemplate = string.Empty;

            base.OnApplyTemplate();

            _isLoaded = true;

            if (!string.IsNullOrEmpty(problemFoundWhileApplyingTemplate))
            {
                _isLoaded = false;

                if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) //In a designer, we expect that the template has not been applied, as returning a value from this function seems to stop the developer being able to right-click or otherwise get a yellow bar to indicate that there is not template defined.
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Template cannot be applied to C1LoopingListItem.\nDetails: {0}", problemFoundWhileApplyingTemplate));
            }
            else
            {
                // The state is set again without a transition once the template parts exist,
                // because a state set before the template was applied has no effect.
                ChangeVisualStateVisibility(false);
            }
        }

        /// <summary>
        /// Gets or sets the <c>IsVisible</c> property.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return (bool)GetValue(IsVisibleProperty);
            }
            set
            {
                SetValue(IsVisibleProperty, value);
            }
        }

        /// <summary>
        /// The callback is registered only for C1LoopingListItem. It updates the field first and
        /// then animates into the new visibility state.
        /// </summary>
        private static void OnIsVisiblePropertyChanged(DependencyObject d,
           DependencyPropertyChangedEventArgs e)
        {
            var _this = d as C1LoopingListItem;
            bool oldValue = (bool)e.OldValue;
            _this.OnIsVisibleChanged(oldValue);
            _this.ChangeVisualStateVisibility(true);
        }

        private void OnIsVisibleChanged(bool oldValue)
        {
            _isVisible = IsVisible;
        }

        /// <summary>
        /// Reevaluates the visible visual state. We need to do this when the item is made visisble or invisible inside our host panel, because it does not get the CurrentStateChanged event.
        /// </summary>
        protected void ChangeVisualStateVisibility(bool useTransitions)
        {
                if (!IsVisible)
                {
                    VisualStateHelper.GoToState(this, "Collapsed", useTransitions);
                }
                if (IsVisible)
                {
                    VisualStateHelper.GoToState(this, "Visible", useTransitions);
                }
        }
    }
}
