/*
 * Creates IPostWebClient instances; YandexMoneyClient keeps one factory for login and another for
 * API calls.
 */
namespace Yandex.Money.API.Net.Interfaces
{
    public interface IPostWebClientFactory
    {
        IPostWebClient CreatePostWebClient();
    }
}
