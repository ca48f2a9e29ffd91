/*
 * Code-behind for a payment-details control; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Yandex.Money.WP.View.Controls
{
    public partial class PaymentDetailsControl : UserControl
    {
        public PaymentDetailsControl()
        {
            InitializeComponent();
        }
    }
}
