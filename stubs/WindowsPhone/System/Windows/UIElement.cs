// Stands in for Silverlight's System.Windows.UIElement: visibility, transforms and the input events (raised by the phone host).
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), null);
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public event EventHandler<GestureEventArgs> Tap;

        public event EventHandler<GestureEventArgs> Hold;

        public event KeyEventHandler KeyDown;

        public event RoutedEventHandler GotFocus;

        public event RoutedEventHandler LostFocus;

        public event MouseEventHandler MouseEnter;

        public event MouseEventHandler MouseLeave;

        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;

        public event EventHandler<TextCompositionEventArgs> TextInputStart;

        /// <summary>The phone's tap on this element (the phone host calls it).</summary>
        public void RaiseTap()
        {
            var args = new GestureEventArgs { OriginalSource = this };
            OnTapInternal(args);
            var handler = Tap;
            if (handler != null)
                handler(this, args);
        }

        /// <summary>Lets controls see the tap first (Control.OnTap).</summary>
        internal virtual void OnTapInternal(GestureEventArgs e)
        {
        }

        /// <summary>The phone's touch-and-hold on this element (the phone host calls it).</summary>
        public void RaiseHold()
        {
            var handler = Hold;
            if (handler != null)
                handler(this, new GestureEventArgs { OriginalSource = this });
        }

        Size? _lastAvailableSize;
        bool _measuring;
        bool _measureAgain;

        public Size DesiredSize { get; private set; }

        /// <summary>No layout system here: an element is measured when asked, and a measured element is measured again at once when invalidated.</summary>
        public void Measure(Size availableSize)
        {
            _lastAvailableSize = availableSize;
            _measuring = true;
            try
            {
                _measureAgain = true;
                for (int pass = 0; pass < 8 && _measureAgain; pass++)
                {
                    _measureAgain = false;
                    DesiredSize = MeasureCore(availableSize);
                }
            }
            finally
            {
                _measuring = false;
            }
        }

        public void Arrange(Rect finalRect)
        {
            ArrangeCore(new Size(finalRect.Width, finalRect.Height));
        }

        public void InvalidateMeasure()
        {
            if (_lastAvailableSize == null)
                return;
            if (_measuring)
            {
                _measureAgain = true;
                return;
            }
            Measure(_lastAvailableSize.Value);
            Arrange(new Rect(0, 0, DesiredSize.Width, DesiredSize.Height));
        }

        public void InvalidateArrange()
        {
            InvalidateMeasure();
        }

        internal virtual Size MeasureCore(Size availableSize)
        {
            return new Size();
        }

        internal virtual void ArrangeCore(Size finalSize)
        {
        }

        /// <summary>No layout here, so every element sits at the origin: the identity.</summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            return GeneralTransform.Identity;
        }

        /// <summary>The phone's key press on this element (the phone host calls it).</summary>
        public void RaiseKeyDown(Key key)
        {
            var handler = KeyDown;
            if (handler != null)
                handler(this, new KeyEventArgs(key) { OriginalSource = this });
        }

        /// <summary>Focus entering (true) or leaving (false) this element.</summary>
        internal void RaiseFocus(bool got)
        {
            var handler = got ? GotFocus : LostFocus;
            if (handler != null)
                handler(this, new RoutedEventArgs { OriginalSource = this });
        }
    }
}
