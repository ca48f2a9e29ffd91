/*
 * Requests the list of shop categories from a fixed operations-server path with no parameters;
 * CategoriesResponse parses the reply into ShopsCategory items.
 */
using System;
using System.Collections.Generic;

using Yandex.Money.API.Interfaces;
using Yandex.Money.API.DTO;

namespace Yandex.Money.API.Methods.Payments
  {
  public class CategoriesRequest<TYmResponse> : YmRequest<TYmResponse> where TYmResponse : CategoriesResponse, new()
    {
    public override Uri BuildRequestUrl(IYandexMoneyHostsProvider hostsProvider)
      {
      return new Uri(hostsProvider.OperationsServer + "/internal/mobile-api/mart-categories.xml");
      }

    public override void BuildRequestParameters(Dictionary<string, string> uiParams)
      {
      }
    }
  }
