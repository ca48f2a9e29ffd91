/*
 * Factory returning a fresh SbbPostWebClient, with its own worker and HTTPS component, per call.
 */
using Yandex.Money.API.Net.Interfaces;

namespace Yandex.Money.API.Net
{
	public class SbbPostWebClientFactory : IPostWebClientFactory
	{
		public IPostWebClient CreatePostWebClient()
        {
            return new SbbPostWebClient();
        }
	}
}
