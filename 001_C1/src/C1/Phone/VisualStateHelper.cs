using System.Windows;
using System.Windows.Controls;

namespace C1.Phone
{
    internal static class VisualStateHelper
    {
        internal static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            return VisualStateManager.GoToState(control, stateName, useTransitions);
        }
    }
}
