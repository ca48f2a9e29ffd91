/*
 * Asks the operations server about a payment receiver, sending the receiver, an identification
 * flag and a random ncrnd value; the reply is read as plain text rather than XML.
 */
using System;
using System.Collections.Generic;
using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.Methods.Payments
	{
	public class DirectPaymentReceiverInfoRequest<TYmResponse> : YmRequest<TYmResponse> where TYmResponse : DirectPaymentReceiverInfoResponse, new()
  {
    private readonly string _receiver;

    public DirectPaymentReceiverInfoRequest(string receiver)
		{
      _receiver = receiver;
		}

    public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
    {
      return new Uri(hostsProvider.OperationsServer + "/direct-payment.xml");
    }

    public override void BuildRequestParameters(Dictionary<string, string> uiParams)
    {
      if (uiParams == null)
        return;

      var rndNumberCreator = new Random();
      uiParams.Add("getIdentification", "true");
      uiParams.Add("receiver", _receiver);
      // Next's upper bound is exclusive, so ncrnd ranges over 1000 to 9998.
      uiParams.Add("ncrnd", rndNumberCreator.Next(1000, 9999).ToString());
    }

    protected override bool XmlResponseRequired
    {
      get { return false; }
    }
	}
	}
