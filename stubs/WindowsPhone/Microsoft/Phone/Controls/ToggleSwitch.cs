// Stands in for the phone toolkit's Microsoft.Phone.Controls.ToggleSwitch: an on/off switch with a header.
using System.Windows.Controls.Primitives;

namespace Microsoft.Phone.Controls
{
    public class ToggleSwitch : ToggleButton
    {
        public object Header { get; set; }
    }
}
