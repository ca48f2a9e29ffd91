using System;
using System.Windows;
using System.Windows.Input;

namespace C1.Phone
{
    /// <summary>
    /// Turns the platform's gesture events of one element into begin, gesture and completed events (sender: the element).
    /// </summary>
    public class C1GestureListener
    {
        readonly UIElement _element;

        internal C1GestureListener(UIElement element)
        {
            _element = element;
            element.Tap += (s, e) => RaiseGesture(Tap, e);
            element.Hold += (s, e) => RaiseGesture(Hold, e);
        }

        public event EventHandler<C1GestureEventArgs> GestureBegin;

        public event EventHandler<C1GestureEventArgs> GestureCompleted;

        public event EventHandler<C1GestureEventArgs> Tap;

        public event EventHandler<C1GestureEventArgs> Hold;

        public event EventHandler<C1DragStartedGestureEventArgs> DragStarted;

        public event EventHandler<C1DragDeltaGestureEventArgs> DragDelta;

        public event EventHandler<C1DragCompletedGestureEventArgs> DragCompleted;

        public event EventHandler<C1FlickGestureEventArgs> Flick;

        void RaiseGesture(EventHandler<C1GestureEventArgs> gesture, GestureEventArgs e)
        {
            var args = new C1GestureEventArgs(e);
            Raise(GestureBegin, args);
            Raise(gesture, args);
            Raise(GestureCompleted, args);
        }

        void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
                handler(_element, args);
        }
    }
}
