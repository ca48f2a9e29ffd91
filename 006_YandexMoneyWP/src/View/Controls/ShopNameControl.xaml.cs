/*
 * Only loads this control's XAML markup when created; adds nothing else.
 */
namespace Yandex.Money.WP.View.Controls
{
    using System.Windows.Controls;

    public partial class ShopNameControl
    {
        public ShopNameControl()
        {
            InitializeComponent();
        }
    }
}
