using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Yandex.Money.API.Methods.Account
{
    /// <summary>
    /// Balance and identifiers are kept as display-formatted strings, not as numbers.
    /// </summary>
    public class AccountInfoResponse : YmResponse
    {
        /// <summary>
        /// Номер счета
        /// </summary>
        public string AccountId { get; private set; }

        /// <summary>
        /// Баланс на счете
        /// </summary>
        public string Sum { get; private set; }

        /// <summary>
        /// Валюта счета
        /// </summary>
        public string Currency { get; private set; }

        /// <summary>
        /// Количество непросмотренных писем
        /// </summary>
        public int InProtectedNotifications { get; private set; }

        /// <summary>
        /// Was account identificated
        /// </summary>
        public bool Identification { get; private set; }

        /// <summary>
        /// Логин (отображаемое имя) владельца кошелька
        /// </summary>
        public string Login { get; set; }

        /// <summary>
        /// Список привязок этого кошелька
        /// </summary>
        public List<string> Bindings { get; set; }

        /// <summary>
        /// Время обновления информации
        /// </summary>
        public DateTime UpdateTime { get; set; }

        protected override void ProcessRequestSpecificData(XDocument xml)
        {
            if (xml.Root == null)
                return;

            // this request has only one supported response type - success
            var responseNode = xml.Root.Element(ResponseNode);
            if (responseNode == null)
                return;

            // common account information
            {
                // account id
                var node = responseNode.Element("account-id");
                // The account number is split into groups of four characters for display. A
                // missing element gives an empty string.
                AccountId = node != null ? Common.InsertSpaces(node.Value, 4, Common.Direction.LeftToRight) : string.Empty;

                // account balance
                node = responseNode.Element("account-sum");
                Sum = node != null ? Common.Sum(node.Value, true) : string.Empty;

                // account currency code
                node = responseNode.Element("account-currency");
                // "??" stands in for the currency when the element is missing.
                Currency = node != null ? Common.Currency(node.Value) : "??";

                // a count of the unread notifications
                node = responseNode.Element("in-protected-notifications");
                int count;
                // Both a missing value and a non-numeric value become zero.
                InProtectedNotifications = node != null ? (Int32.TryParse(node.Value, out count) ? count : 0) : 0;

                // account is identified
                node = responseNode.Element("identification");
                bool identified;
                // Boolean.TryParse accepts only "true"/"false" in any case. "1" or an unparsable
                // value leaves the account marked as not identified.
                Identification = node != null ? (Boolean.TryParse(node.Value, out identified) ? identified : false) : false;

                // human readable account name
                node = responseNode.Element("login");
                Login = node != null ? node.Value : string.Empty;

                // account bindings
                node = responseNode.Element("bindings");
                Bindings = new List<string>();
                if (node != null)
                    foreach (var binding in node.Elements())
                        Bindings.Add(binding.Value);
                // Local time of parsing, not a time sent by the server.
                UpdateTime = DateTime.Now;
            }
        }
    }
}
