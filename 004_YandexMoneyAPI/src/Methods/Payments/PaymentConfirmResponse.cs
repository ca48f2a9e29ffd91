/*
 * Fills a payment-confirmation result from response XML: flat text and number fields, an optional
 * challenge block and a list of money sources. Nothing is set unless the root and response node
 * exist. After that every element is optional, and a missing one leaves its property at the
 * default value. Challenge stays null when the response has no challenge element, and
 * MoneySourceList stays empty when there is no all-money-sources element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Yandex.Money.API.Methods.Payments
{
    public class PaymentConfirmResponse : YmResponse
    {
        /// <summary>
        /// Readonly and created with the object, and parsing only appends to it, so callers never
        /// see a null list, even when no sources arrive.
        /// </summary>
        public readonly List<MoneySource> MoneySourceList = new List<MoneySource>();

        /// <summary>
        /// Public field that stays null unless the response carries a challenge element.
        /// </summary>
        public Challenge Challenge;

        /// <summary>
        /// Платёж
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Идентификатор платежа
        /// </summary>
        public string RequestId { get; private set; }

        /// <summary>
        /// true, если платёж прямой, иначе false
        /// </summary>
        public bool IsDirectPayment { get; private set; }

        /// <summary>
        /// Номер счёта / телефона получателя
        /// </summary>
        public string Destination { get; private set; }

        /// <summary>
        /// Сумма, которую необходимо продублировать в отличии от поля {accountSum}: а) для мобильных платежей; б) при плотежах в пользу Яндекса
        /// </summary>
        public string Sum { get; private set; }

        /// <summary>
        /// Необходимо для отображения на экране подтверждения (конфирма)
        /// </summary>
        public string Contract { get; private set; }

        /// <summary>
        /// Срок протекции
        /// </summary>
        public int ProtectionPeriod { get; private set; }

        /// <summary>
        /// Код протекции
        /// </summary>
        public int ProtectionCode { get; private set; }

        /// <summary>
        /// Отображаемая пользователю сумма в валюте аккаунт-сорса для списания со счета в Яндекс.Денгах
        /// </summary>
        public string AccountSum { get; private set; }

        protected override void ProcessRequestSpecificData(XDocument xml)
        {
            if (xml.Root == null)
                return;

            // разбираем приходящий ответ
            var responseNode = xml.Root.Element(ResponseNode);
            if (responseNode == null)
                return;

            // общая информация
            var node = responseNode.Element("description");
            if (node != null)
                Description = node.Value;

            node = responseNode.Element("request-id");
            if (node != null)
                RequestId = node.Value;

            node = responseNode.Element("is-direct-payment");
            if (node != null)
                IsDirectPayment = node.Value == "1";

            node = responseNode.Element("destination");
            if (node != null)
                Destination = node.Value;

            node = responseNode.Element("sum");
            // Sum and AccountSum keep the raw element text, without the Common.Sum formatting used
            // by the account and operation responses.
            if (node != null)
                Sum = node.Value;

            node = responseNode.Element("contract");
            if (node != null)
                Contract = node.Value;

            node = responseNode.Element("protection-period");
            int protperiod;
            // TryParse leaves the period at 0 for missing or non-numeric text instead of throwing;
            // e.g. "5" gives 5, "five" leaves 0.
            if (node != null && Int32.TryParse(node.Value, out protperiod))
                ProtectionPeriod = protperiod;

            node = responseNode.Element("protection-code");
            int protcode;
            if (node != null && Int32.TryParse(node.Value, out protcode))
                ProtectionCode = protcode;

            node = responseNode.Element("account-sum");
            if (node != null)
                AccountSum = node.Value;

            // картинки (связанная с ними информация)
            var challenge = responseNode.Element("challenge");
            if (challenge != null)
            {
                // Created as soon as the challenge element exists, even if all its children are
                // missing, so callers can get a Challenge whose fields are all unset.
                Challenge = new Challenge();
                node = challenge.Element("challenge-text");
                if (node != null)
                    Challenge.Text = node.Value;

                node = challenge.Element("challenge-type");
                if (node != null)
                {
                    // Exact, case-sensitive match against four known type names.
                    switch (node.Value)
                    {
                        case "secure-password":
                            Challenge.Type = ChallengeType.SecurePassword;
                            break;

                        case "token":
                            Challenge.Type = ChallengeType.Token;
                            break;

                        case "virtual-grid":
                            Challenge.Type = ChallengeType.VirtualGrid;
                            break;

                        case "real-grid":
                            Challenge.Type = ChallengeType.RealGrid;
                            break;

                        // Any other text, e.g. "image", falls back to Captcha; when challenge-type
                        // is absent, Type keeps its default value.
                        default:
                            Challenge.Type = ChallengeType.Captcha;
                            break;
                    }
                }

                node = challenge.Element("challenge-url");
                if (node != null)
                    Challenge.Url = node.Value;

                // The three code elements are read independently, so any subset of Code0 to Code2
                // may end up set.
                node = challenge.Element("challenge-code0");
                if (node != null)
                    Challenge.Code0 = node.Value;

                node = challenge.Element("challenge-code1");
                if (node != null)
                    Challenge.Code1 = node.Value;

                node = challenge.Element("challenge-code2");
                if (node != null)
                    Challenge.Code2 = node.Value;
            }

            // способы оплаты
            XElement sources;
            if ((sources = responseNode.Element("all-money-sources")) != null)
            {
                // Only direct children named source are read; other children of all-money-sources
                // are ignored.
                foreach (var source in sources.Elements("source"))
                {
                    var ms = new MoneySource();

                    // the source code
                    var code = source.Attribute(ResultNodeCode);
                    if (code != null)
                        ms.Code = code.Value;

                    // the source code type
                    var type = source.Attribute("type");
                    if (type != null)
                    {
                        // Any type text other than the two known names leaves ms.Type at its
                        // default, and the source is still added to the list.
                        switch (type.Value)
                        {
                            case "yamoney-account":
                                ms.Type = MoneySourceType.YandexMoneyAccount;
                                break;

                            case "gateline-throughcard":
                                ms.Type = MoneySourceType.BankCard;
                                break;
                        }
                    }

                    // add money source to the list
                    MoneySourceList.Add(ms);
                }
            }
        }
    }
}
