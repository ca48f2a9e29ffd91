// Stand-in for the controls library's C1LayoutTransformer (layout transform decorator), which only the design table names.
using System.Windows.Controls;

namespace C1.Phone
{
    public class C1LayoutTransformer : ContentControl
    {
    }
}
