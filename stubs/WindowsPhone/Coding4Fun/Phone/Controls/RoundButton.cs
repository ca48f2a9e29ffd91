// Stands in for Coding4Fun.Phone.Controls.RoundButton (a round icon button): a plain button.
using System.Windows.Controls;

namespace Coding4Fun.Phone.Controls
{
    public class RoundButton : Button
    {
    }
}
