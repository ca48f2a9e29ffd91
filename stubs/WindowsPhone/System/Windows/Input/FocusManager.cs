// Stands in for Silverlight's System.Windows.Input.FocusManager: which control has the focus.
using System.Windows.Controls;

namespace System.Windows.Input
{
    public static class FocusManager
    {
        static Control _focused;

        public static object GetFocusedElement()
        {
            return _focused;
        }

        internal static bool SetFocusedElement(Control control)
        {
            if (_focused == control)
                return true;
            var old = _focused;
            _focused = control;
            if (old != null)
                old.RaiseFocus(false);
            control.RaiseFocus(true);
            return true;
        }
    }
}
