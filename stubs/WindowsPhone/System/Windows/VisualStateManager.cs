// Stands in for Silverlight's System.Windows.VisualStateManager: no rendering, so a state change is only recorded.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace System.Windows
{
    public class VisualStateManager : DependencyObject
    {
        static readonly DependencyProperty CurrentStateProperty = DependencyProperty.RegisterAttached("CurrentState", typeof(string), typeof(VisualStateManager), null);
        static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(Collection<VisualStateGroup>), typeof(VisualStateManager), null);

        /// <summary>The state groups that an element's XAML declares.</summary>
        public static Collection<VisualStateGroup> GetVisualStateGroups(FrameworkElement obj)
        {
            var groups = (Collection<VisualStateGroup>)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null)
                obj.SetValue(VisualStateGroupsProperty, groups = new Collection<VisualStateGroup>());
            return groups;
        }

        /// <summary>Records the state; false when the control has no template to show it in.</summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            if (control == null)
                throw new ArgumentNullException("control");
            control.SetValue(CurrentStateProperty, stateName);
            // A state the control's own XAML names: its storyboard runs (and so completes at once).
            var state = control.FindName(stateName) as VisualState;
            if (state != null && state.Storyboard != null)
                state.Storyboard.Begin();
            return state != null || control.Template != null;
        }
    }
}
