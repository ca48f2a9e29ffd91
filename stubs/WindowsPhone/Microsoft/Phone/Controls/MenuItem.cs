// Stands in for the phone toolkit's Microsoft.Phone.Controls.MenuItem (a context menu entry): Header and Click.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Microsoft.Phone.Controls
{
    public class MenuItem : ButtonBase
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(MenuItem), null);

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }
}
