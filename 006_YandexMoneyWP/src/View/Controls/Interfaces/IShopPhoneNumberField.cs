/*
 * Phone number field split into code and number parts, each bound by property name with its own
 * maximum length.
 */
namespace Yandex.Money.WP.View.Controls.Interfaces
{
   interface IShopPhoneNumberField
    {
        void BindCode(object source, string propertyName);
        void BindNumber(object source, string propertyName);
        void MaxCodeLength(int maxLength);
        void MaxNumberLength(int maxLength);
    }
}
