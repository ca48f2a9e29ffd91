using System.Windows.Controls;

namespace C1.Phone
{
    /// <summary>
    /// Visual divider between menu items; its look comes from the default style.
    /// </summary>
    public class C1Separator : Control
    {
        public C1Separator()
        {
            DefaultStyleKey = typeof (C1Separator);
        }
    }
}
