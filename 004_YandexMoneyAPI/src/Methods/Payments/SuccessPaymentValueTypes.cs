/*
 * Two kinds of success-payment value: Text (0) or Url (1).
 */
namespace Yandex.Money.API.Methods.Payments
{
    public enum SuccessPaymentValueTypes
    {
        Text,
        Url
    }
}
