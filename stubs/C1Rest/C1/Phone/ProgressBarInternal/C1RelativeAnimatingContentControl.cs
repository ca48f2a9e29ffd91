// Stand-in for the controls library's C1RelativeAnimatingContentControl (progress bar's animation part), which only the design table names.
using System.Windows.Controls;

namespace C1.Phone.ProgressBarInternal
{
    public class C1RelativeAnimatingContentControl : ContentControl
    {
    }
}
