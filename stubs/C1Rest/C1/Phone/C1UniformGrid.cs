// Stand-in for the controls library's C1UniformGrid (uniform grid panel), which only the design table names.
using System.Windows.Controls;

namespace C1.Phone
{
    public class C1UniformGrid : Panel
    {
    }
}
