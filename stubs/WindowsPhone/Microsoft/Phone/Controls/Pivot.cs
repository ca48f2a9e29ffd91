// Stands in for the phone's Microsoft.Phone.Controls.Pivot: pivot items, one of them selected.
using System.Windows.Controls.Primitives;

namespace Microsoft.Phone.Controls
{
    public class Pivot : Selector
    {
        public object Title { get; set; }
    }
}
