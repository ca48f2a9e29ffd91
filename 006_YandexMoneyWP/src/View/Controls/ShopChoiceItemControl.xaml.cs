/*
 * User control that only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Yandex.Money.WP.View.Controls
{
    public partial class ShopChoiceItemControl : UserControl
    {
        public ShopChoiceItemControl()
        {
            InitializeComponent();
        }
    }
}
