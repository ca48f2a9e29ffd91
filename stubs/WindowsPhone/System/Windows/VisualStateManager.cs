// Stands in for Silverlight's System.Windows.VisualStateManager: no rendering, so a state change is only recorded.
using System.Windows.Controls;

namespace System.Windows
{
    public class VisualStateManager : DependencyObject
    {
        static readonly DependencyProperty CurrentStateProperty = DependencyProperty.RegisterAttached("CurrentState", typeof(string), typeof(VisualStateManager), null);

        /// <summary>Records the state; false when the control has no template to show it in.</summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            if (control == null)
                throw new ArgumentNullException("control");
            control.SetValue(CurrentStateProperty, stateName);
            return control.Template != null;
        }
    }
}
