// Stands in for Silverlight's System.Windows.Controls.Button.
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    public class Button : ButtonBase
    {
    }
}
