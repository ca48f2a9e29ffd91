// Stand-in for the controls library's C1MaskedTextBox (masked text box), which only the design table names.
using System.Windows.Controls;

namespace C1.Phone
{
    public class C1MaskedTextBox : C1TextBoxBase
    {
    }
}
