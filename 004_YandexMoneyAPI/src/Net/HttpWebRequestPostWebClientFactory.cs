/*
 * Factory that returns a new HttpWebRequestPostWebClient on every call, so client instances are
 * never shared.
 */
using Yandex.Money.API.Net.Interfaces;

namespace Yandex.Money.API.Net
{
	public class HttpWebRequestPostWebClientFactory : IPostWebClientFactory
	{
        public IPostWebClient CreatePostWebClient()
        {
            return new HttpWebRequestPostWebClient();
        }
    }
}
