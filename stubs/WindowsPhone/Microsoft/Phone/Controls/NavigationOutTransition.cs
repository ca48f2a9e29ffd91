// Stands in for the phone toolkit's Microsoft.Phone.Controls.NavigationOutTransition (no animation here).
using System.Windows;

namespace Microsoft.Phone.Controls
{
    public class NavigationOutTransition : DependencyObject
    {
    }
}
