/*
 * User control that shows a text label on a shop form; the IShopLabel Text property is write-only
 * and writes straight to the inner Label.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Yandex.Money.WP.View.Controls.Interfaces;

namespace Yandex.Money.WP.View.Controls
{
    public partial class ShopLabelControl : UserControl, IShopLabel
    {
        public ShopLabelControl()
        {
            InitializeComponent();
        }

        #region IShopLabel Members

        public string Text { set { Label.Text = value; } }
        #endregion
    }
}
