using System.Windows.Input;

namespace C1.Phone
{
    public class C1DragDeltaGestureEventArgs : C1GestureEventArgs
    {
        internal C1DragDeltaGestureEventArgs(GestureEventArgs platformArgs, double horizontalChange, double verticalChange)
            : base(platformArgs)
        {
            HorizontalChange = horizontalChange;
            VerticalChange = verticalChange;
        }

        public double HorizontalChange { get; private set; }

        public double VerticalChange { get; private set; }
    }
}
