using System;
using System.Windows;
using System.Windows.Input;

namespace C1.Phone
{
    /// <summary>
    /// Event data of a gesture; the position comes from the platform's gesture event.
    /// </summary>
    public class C1GestureEventArgs : EventArgs
    {
        readonly GestureEventArgs _platformArgs;

        internal C1GestureEventArgs(GestureEventArgs platformArgs)
        {
            _platformArgs = platformArgs;
        }

        public object OriginalSource
        {
            get { return _platformArgs == null ? null : _platformArgs.OriginalSource; }
        }

        public Point GetPosition(UIElement relativeTo)
        {
            return _platformArgs == null ? new Point() : _platformArgs.GetPosition(relativeTo);
        }
    }
}
