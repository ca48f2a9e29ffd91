// Stands in for the phone toolkit's Microsoft.Phone.Controls.NavigationInTransition (no animation here).
using System.Windows;

namespace Microsoft.Phone.Controls
{
    public class NavigationInTransition : DependencyObject
    {
    }
}
