using System.Windows;

namespace C1.Phone
{
    /// <summary>
    /// Gives each element its one gesture listener.
    /// </summary>
    public static class C1GestureService
    {
        static readonly DependencyProperty GestureListenerProperty =
            DependencyProperty.RegisterAttached("GestureListener", typeof(C1GestureListener), typeof(C1GestureService), null);

        public static C1GestureListener GetGestureListener(DependencyObject element)
        {
            var listener = (C1GestureListener)element.GetValue(GestureListenerProperty);
            if (listener == null)
            {
                listener = new C1GestureListener((UIElement)element);
                element.SetValue(GestureListenerProperty, listener);
            }
            return listener;
        }
    }
}
