/*
 * Request for setting the user's avatar at a fixed operations-server path; it keeps the caller's
 * stream in ImageStream, adds no form parameters and does not dispose the stream itself.
 */
using System;
using System.IO;
using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.Methods.Account
	{
	public class SetAvataRequest<TYmResponse> : YmRequest<TYmResponse> where TYmResponse : SetAvatarResponse, new()
	{
		public Stream ImageStream{ get; set; }
		
		public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
		{
			return new Uri(hostsProvider.OperationsServer + "/internal/mobile-api/set-user-image.xml");
		}

		public override void BuildRequestParameters(System.Collections.Generic.Dictionary<string, string> uiParams)
		{
		}

	  public SetAvataRequest(Stream stream)
	  {
	    ImageStream = stream;
	  }
	}
	}
