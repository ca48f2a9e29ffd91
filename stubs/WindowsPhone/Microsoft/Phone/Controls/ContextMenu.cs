// Stands in for the phone toolkit's Microsoft.Phone.Controls.ContextMenu: its menu items (opened by a hold; no popup here).
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class ContextMenu : ItemsControl
    {
    }
}
