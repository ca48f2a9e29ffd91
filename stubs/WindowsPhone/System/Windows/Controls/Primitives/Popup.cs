// Stands in for Silverlight's System.Windows.Controls.Primitives.Popup: its child is shown (loaded) while it is open.
using System.Collections.Generic;
using System.Windows.Markup;

namespace System.Windows.Controls.Primitives
{
    [ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Popup), null);
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup), null);
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(Popup), null);
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(Popup), null);

        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        public event EventHandler Closed;

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                var child = Child as FrameworkElement;
                if (IsOpen && child != null)
                    yield return child;
            }
        }

        internal override void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnValueChanged(e);
            var child = Child as FrameworkElement;
            if (e.Property == ChildProperty)
            {
                SetParent(e.OldValue, null);
                SetParent(e.NewValue, this);
                if (IsOpen && child != null)
                    RaiseLoaded(child);
            }
            else if (e.Property == IsOpenProperty)
            {
                if (child != null)
                {
                    if (IsOpen)
                        RaiseLoaded(child);
                    else
                        RaiseUnloaded(child);
                }
                if (!IsOpen && Closed != null)
                    Closed(this, EventArgs.Empty);
            }
        }
    }
}
