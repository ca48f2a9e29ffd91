/*
 * Builds the form for creating a direct payment from the DirectPaymentParams kept at construction.
 * It fills the caller's dictionary with payee, description, sum and protection fields, then
 * appends additional parameters whose keys are not already present.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using Yandex.Money.API.Interfaces;
using Yandex.Money.API.DTO;

namespace Yandex.Money.API.Methods.Payments
	{
	public class DirectPaymentCreateRequest<TYmResponse> : YmRequest<TYmResponse> where TYmResponse : PaymentCreateResponse, new()
	{
		private readonly DirectPaymentParams _paymentParams;

		public DirectPaymentCreateRequest(DirectPaymentParams paymentParams)
		{
			_paymentParams = paymentParams;
		}

		public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
		{
			return new Uri(hostsProvider.OperationsServer + "/internal/mobile-api/request-direct-payment.xml");
		}

    public override void BuildRequestParameters(Dictionary<string, string> uiParams)
    {
      if (uiParams == null)
        return;

      var regex = new Regex(@"\D");
      // Any non-digit character makes the payee an email, so "41001123" goes as type numb under
      // the to-account key and anything with letters or "@" as type email under email; an empty
      // payee counts as numb.
      var payeeType = regex.IsMatch(_paymentParams.Payee) ? PayeeType.Email : PayeeType.Numb;

      uiParams.Add("type", payeeType==PayeeType.Numb?"numb":"email");
      uiParams.Add(payeeType == PayeeType.Numb ? "to-account" : "email", _paymentParams.Payee);
      uiParams.Add("short-dest", _paymentParams.ShortDescription);
      uiParams.Add("destination", _paymentParams.Destination);
      uiParams.Add("FormComment", _paymentParams.Comment);
      // Invariant culture keeps a dot as the decimal separator whatever the device locale.
      uiParams.Add("sum", _paymentParams.Sum.ToString(CultureInfo.InvariantCulture));
      uiParams.Add("use-protection", _paymentParams.UseProtection ? "true" : "false");

      if (_paymentParams.UseProtection)
      {
        uiParams.Add("protection-period", _paymentParams.ProtectionPeriod.ToString(CultureInfo.InvariantCulture));
        uiParams.Add("protection-code", _paymentParams.ProtectionCode.ToString(CultureInfo.InvariantCulture));
      }

      if (_paymentParams.AdditionalParams != null)
      {
        // Keys set above win over additional parameters, so an extra "sum" entry is skipped rather
        // than making Dictionary.Add throw.
        bool FilterFunc(KeyValuePair<string, string> additionalParam) { return !uiParams.ContainsKey(additionalParam.Key); }
        var @params = _paymentParams.AdditionalParams.Where(FilterFunc);
        foreach (var additionalParam in @params)
        {
          uiParams.Add(additionalParam.Key, additionalParam.Value);
        }
      }
    }
	}
	}
