using System.Windows.Input;

namespace C1.Phone
{
    public class C1DragStartedGestureEventArgs : C1GestureEventArgs
    {
        internal C1DragStartedGestureEventArgs(GestureEventArgs platformArgs)
            : base(platformArgs)
        {
        }
    }
}
