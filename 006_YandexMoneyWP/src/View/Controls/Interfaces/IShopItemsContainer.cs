/*
 * Host for form controls, filled through FillUiContainerUp; it takes items as plain objects.
 */
using System.Windows;

namespace Yandex.Money.WP.View.Controls.Interfaces
{
    public interface IShopItemsContainer
    {
        void AddItem(object control);
        void Clear();
        bool HasItems();
    }
}
