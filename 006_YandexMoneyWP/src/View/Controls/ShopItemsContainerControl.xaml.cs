/*
 * Implements the shop-items container over ContentPanel's children. Callers can add items, clear
 * them and test for any without touching the panel itself.
 */
using System.Windows;
using System.Windows.Controls;
using Yandex.Money.WP.View.Controls.Interfaces;

namespace Yandex.Money.WP.View.Controls
{
    public partial class ShopItemsContainerControl : UserControl, IShopItemsContainer
    {
        public ShopItemsContainerControl()
        {
            InitializeComponent();
        }

        #region IShopItemsContainer


        public void AddItem(object control)
        {
            // The interface takes items typed as object, but each one must be a UIElement or the
            // cast fails.
            ContentPanel.Children.Add((UIElement)control);
        }


        public void Clear()
        {
            ContentPanel.Children.Clear(); 
        }


        public bool HasItems()
        {
            // True once at least one item has been added and not yet cleared.
            return ContentPanel.Children.Count > 0;
        }


        #endregion
    }
}
