/*
 * Reads a successful payment's details into SuccessInfo: request and payment ids from the response
 * node, then title, subtitle, formatted sum and descr parameters from the result node. SuccessInfo
 * stays null without a root or response node, and holds only its ids if the result node is
 * missing.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using Yandex.Money.API.Interfaces;
using Yandex.Money.API.DTO;

namespace Yandex.Money.API.Methods.Payments
	{
	/// <summary>
    /// Вывод данные об успешном проведении платежа
    /// </summary>
	public class SuccessPaymentInfoResponse : YmResponse
        {
        public SuccessInfo SuccessInfo { get; private set; }

        /// <summary>
        /// Метод, обрабатывающий данные, полученные в ответ на запрос
        /// </summary>
        /// <param name="xml">ответ в формае xml</param>
        protected override void ProcessRequestSpecificData(XDocument xml)
            {
            if (xml.Root == null)
                return;

          XElement successElement = xml.Root.Element(ResponseNode);
            if (successElement == null)
                return;

            SuccessInfo = new SuccessInfo();  

          XElement requestId = successElement.Element("request-id");
          if (requestId != null)
              SuccessInfo.RequestId = requestId.Value;

          XElement paymentId = successElement.Element("payment-id");
          if (paymentId != null)
              SuccessInfo.PaymentId = paymentId.Value;

          XElement resultNode = successElement.Element(ResultNode);
          if (resultNode == null)
            return;

          XElement @title = resultNode.Element("title");
          SuccessInfo.Title = @title == null ? string.Empty : @title.Value;

          XElement subtitle = resultNode.Element("subtitle");
          SuccessInfo.SubTitle = subtitle == null ? string.Empty : subtitle.Value;

          XElement s = resultNode.Element("sum");
          // Common.Sum is called with isAbsolute true, so "-1500.00" is shown as "1 500,00" with
          // its sign dropped.
          SuccessInfo.Sum = s == null ? string.Empty : Common.Sum(s.Value);

          // Each descr element needs both promt and value children; GetParam returns null for
          // incomplete ones, which are filtered out, and an empty list is stored as null.
          var param =
              resultNode.Elements("descr")
                        .Select(element => GetParam(element.Element("promt"), element.Element("value"))).Where(parameter => parameter != null).ToList();

          SuccessInfo.Params = param.Count > 0 ? param : null;
            }

      private static SuccessPaymentParams GetParam(XElement promt, XElement value)
            {
          if (promt == null || value == null)
                return null;

        // Any type attribute, whatever its value, makes the item a Url; the value must then be an
        // absolute URI, since the Uri constructor throws on relative or malformed text and aborts
        // the whole parse.
        XAttribute type = value.Attribute("type");
          if (type == null)
              return new SuccessPaymentParams
                         {
                             Promt = promt.Value.CustomTrim(),
                             Value = value.Value,
                             Type = SuccessPaymentValueTypes.Text
                         };
          return new SuccessPaymentParams
                     {
                         Promt = promt.Value.CustomTrim(),
                         Uri = new Uri(value.Value),
                         Type = SuccessPaymentValueTypes.Url
                     };
            }

     
        }
	}
