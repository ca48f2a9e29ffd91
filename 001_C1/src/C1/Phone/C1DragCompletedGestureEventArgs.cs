using System.Windows.Input;

namespace C1.Phone
{
    public class C1DragCompletedGestureEventArgs : C1GestureEventArgs
    {
        internal C1DragCompletedGestureEventArgs(GestureEventArgs platformArgs)
            : base(platformArgs)
        {
        }
    }
}
