// Stand-in for the controls library's C1LayoutRounder (layout rounding decorator), which only the design table names.
using System.Windows.Controls;

namespace C1.Phone
{
    public class C1LayoutRounder : ContentControl
    {
    }
}
