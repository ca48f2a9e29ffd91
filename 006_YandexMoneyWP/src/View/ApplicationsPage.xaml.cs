/*
 * Code-behind for the applications page; it only loads the XAML layout.
 */
using Microsoft.Phone.Controls;

namespace PhoneApp1
{
    public partial class ApplicationsPage : PhoneApplicationPage
    {
        public ApplicationsPage()
        {
            InitializeComponent();
        }
    }
}
