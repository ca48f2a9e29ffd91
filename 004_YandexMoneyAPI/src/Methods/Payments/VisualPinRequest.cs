/*
 * Fetches a visual PIN as raw bytes. It pulls the pinCode value out of the query of a given URI
 * and sends it to a fixed path. Because it turns XML decoding off and byte handling on, YmRequest
 * hands the unparsed body to VisualPinResponse.
 */
using System;
using System.Collections.Generic;
using Yandex.Money.API.Interfaces;

namespace Yandex.Money.API.Methods.Payments
{
    public class VisualPinRequest<TYmResponse>:YmRequest<TYmResponse> where TYmResponse:VisualPinResponse, new()
    {
        private readonly Uri _uri;

        protected override bool XmlResponseRequired
        {
            get { return false; }
        }

        protected override bool BytesResponseRequired
        {
            get { return true; }
        }

        public VisualPinRequest(Uri uri)
        {
            _uri = uri;
        }

        public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
        {
            return new Uri(hostsProvider.OperationsServer + "/get-vpin.xml");
        }

        public override void BuildRequestParameters(Dictionary<string, string> uiParams)
        {
            if (uiParams == null || _uri == null)
            {
                return;
            }


            // The first query pair whose name starts with pinCode is used. For example,
            // "?a=1&pinCode=1234" yields "1234", while a pair without '=' adds nothing.
            string query = _uri.Query.TrimStart('?');
            string[] parameters = query.Split('&');
            string pinCodeParam = Array.Find(parameters, x => x.StartsWith("pinCode"));

            if (pinCodeParam == null)
            {
                return;
            }

            string[] codeChunks = pinCodeParam.Split('=');
            if (codeChunks.Length >= 2)
            {
                uiParams.Add("pinCode", codeChunks[1]);
            }
        }
    }
}
