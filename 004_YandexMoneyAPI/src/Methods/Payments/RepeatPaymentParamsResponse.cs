/*
 * Parses the payment-params node of a repeat-payment reply in two ways. The abstract base only
 * gives RepeatPaymentParamsRequest a common constraint type. The shop variant keeps every child as
 * a name/value pair, while the direct variant maps known names onto typed DirectPaymentParams
 * fields and keeps the rest aside. In both variants, PaymentParams stays null when the root,
 * response or payment-params node is missing, or when payment-params has no child elements.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Yandex.Money.API.DTO;

namespace Yandex.Money.API.Methods.Payments
{
    public abstract class RepeatPaymentParamsResponse : YmResponse
    {
    }

    public class RepeatShopPaymentParamsResponse : RepeatPaymentParamsResponse
    {
        public Dictionary<string, string> PaymentParams;

        protected override void ProcessRequestSpecificData(XDocument xml)
        {
            if (xml.Root == null)
            {
                return;
            }

            XElement resp = xml.Root.Element(ResponseNode);

            if (resp == null)
            {
                return;
            }

            XElement paymentParams = resp.Element("payment-params");

            if (paymentParams == null || !paymentParams.HasElements)
            {
                return;
            }

            // Keys are element local names. A repeated name makes Dictionary.Add throw, and
            // YmRequest.PerformRequestCompleted catches that and reports it through
            // CallBackHandler as an error.
            PaymentParams = new Dictionary<string, string>();
            foreach (XElement element in paymentParams.Elements())
            {
                PaymentParams.Add(element.Name.LocalName, element.Value);
            }
        }
    }

    public class RepeatDirectPaymentParamsResponse : RepeatPaymentParamsResponse
    {
        public DirectPaymentParams PaymentParams;

        protected override void ProcessRequestSpecificData(XDocument xml)
        {
            if (xml.Root == null)
            {
                return;
            }

            XElement resp = xml.Root.Element(ResponseNode);

            if (resp == null)
            {
                return;
            }

            XElement paymentParams = resp.Element("payment-params");
            
            if (paymentParams == null || !paymentParams.HasElements)
            {
                return;
            }

            // AdditionalParams is created up front so the default branch can add to it. An unknown
            // name that appears twice throws, as in the shop variant.
            PaymentParams = new DirectPaymentParams {AdditionalParams = new Dictionary<string, string>()};

            foreach (XElement element in paymentParams.Elements())
            {
                switch (element.Name.LocalName)
                {
                    // Both names fill Payee. If both appear, the later element wins.
                    case "to-account":
                    case "email":
                        PaymentParams.Payee = element.Value;
                        break;
                    case "short-dest":
                        PaymentParams.ShortDescription = element.Value;
                        break;
                    case "destination":
                        PaymentParams.Destination = element.Value;
                        break;
                    case "FormComment":
                        PaymentParams.Comment = element.Value;
                        break;
                    case "sum":
                        // The sum text goes through SumUtils.NormalizeSumString before
                        // decimal.Parse. A value that still fails to parse throws and aborts the
                        // whole response.
                        PaymentParams.Sum = decimal.Parse(SumUtils.NormalizeSumString(element.Value));
                        break;
                    case "use-protection":
                        // Only the exact text "true" enables protection; "True" or "1" give false.
                        PaymentParams.UseProtection = element.Value == "true";
                        break;
                    case "protection-period":
                        PaymentParams.ProtectionPeriod = uint.Parse(element.Value);
                        break;
                    case "protection-code":
                        PaymentParams.ProtectionCode = uint.Parse(element.Value);
                        break;
                    default:
                        PaymentParams.AdditionalParams.Add(element.Name.LocalName, element.Value);
                        break;

                }
            }
        }
    }
}
