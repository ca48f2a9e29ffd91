using System.Windows.Input;

namespace C1.Phone
{
    public class C1FlickGestureEventArgs : C1GestureEventArgs
    {
        internal C1FlickGestureEventArgs(GestureEventArgs platformArgs, double horizontalVelocity, double verticalVelocity)
            : base(platformArgs)
        {
            HorizontalVelocity = horizontalVelocity;
            VerticalVelocity = verticalVelocity;
        }

        public double HorizontalVelocity { get; private set; }

        public double VerticalVelocity { get; private set; }
    }
}
