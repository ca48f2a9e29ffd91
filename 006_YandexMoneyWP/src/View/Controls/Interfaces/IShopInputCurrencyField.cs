/*
 * Currency input field that takes a label and binds to an XformInputField property by name.
 */
using System;
using Yandex.Money.API;

namespace Yandex.Money.WP.View.Controls.Interfaces
{
    interface IShopInputCurrencyField
    {
        void SetLabel(String value);
        void BindTo(XformInputField source, string propertyName);
    }
}
