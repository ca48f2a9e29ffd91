/*
 * Text input field with a label, a numeric switch and a maximum length; its hint and value each
 * bind by source object and property name.
 */
using System;

namespace Yandex.Money.WP.View.Controls.Interfaces
{
    public interface IShopInputField
    {
        void SetLabel(String value);
        Boolean IsNumeric { get; set; }
        void BindHint(object source, string propertyName);
        void BindValue(object source, string propertyName);
        void MaxLength(int maxLength);
    }
}
