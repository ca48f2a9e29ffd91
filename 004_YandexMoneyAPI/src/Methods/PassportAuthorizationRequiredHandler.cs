/*
 * Internal callback a request raises with its response when passport login is required.
 */
namespace Yandex.Money.API.Methods
{
	internal delegate void PassportAuthorizationRequiredHandler<TYmResponse>(YmRequest<TYmResponse> request, TYmResponse response) where TYmResponse : YmResponse, new();
}
