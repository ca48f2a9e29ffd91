/*
 * Response type that adds no fields or parsing beyond YmResponse.
 */
namespace Yandex.Money.API.Methods.Operations
{
    public class FavoritePaymentResponse : YmResponse
    {
    }
}
