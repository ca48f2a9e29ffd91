// Stands in for the phone's Microsoft.Phone.Controls.Panorama: panorama sections, one of them shown.
using System.Windows.Controls.Primitives;

namespace Microsoft.Phone.Controls
{
    public class Panorama : Selector
    {
        public object Title { get; set; }
    }
}
