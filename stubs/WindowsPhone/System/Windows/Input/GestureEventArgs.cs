// Stands in for the phone's System.Windows.Input.GestureEventArgs (Tap, DoubleTap, Hold).
namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
        public Point GetPosition(UIElement relativeTo)
        {
            return new Point();
        }
    }
}
