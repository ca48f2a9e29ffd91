// Stand-in for the controls library's C1WrapPanel (wrap panel), which only the design table names.
using System.Windows.Controls;

namespace C1.Phone
{
    public class C1WrapPanel : Panel
    {
    }
}
