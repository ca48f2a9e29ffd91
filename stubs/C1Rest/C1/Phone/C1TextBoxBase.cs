// Stand-in for the controls library's C1TextBoxBase (text box base), which only the design table names.
using System.Windows.Controls;

namespace C1.Phone
{
    public class C1TextBoxBase : Control
    {
        public object Watermark { get; set; }
    }
}
