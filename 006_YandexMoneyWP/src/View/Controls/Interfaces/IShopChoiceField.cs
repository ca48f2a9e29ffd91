/*
 * Choice field for shop forms: binds a list by property name and takes a label.
 */
namespace Yandex.Money.WP.View.Controls.Interfaces
{
    interface IShopChoiceField
    {
        void BindList(object source, string propertyName);

        void SetLabel(string label);
    }
}
