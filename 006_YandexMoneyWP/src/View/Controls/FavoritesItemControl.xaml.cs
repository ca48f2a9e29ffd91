/*
 * Code-behind for a user control whose only work is loading its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Yandex.Money.WP.View.Controls
{
    public partial class FavoritesItemControl : UserControl
    {
        public FavoritesItemControl()
        {
            InitializeComponent();
        }
    }
}
