/*
 * Reads the account id and the phone numbers from the response node of a parsed reply. YmResponse
 * calls this only after the result code was success or user error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Yandex.Money.API.Methods.Account
{
    public class AccountPhonesResponse : YmResponse
    {
        public string AccountId { get; set; }
        public List<string> AccountPhones { get; set; }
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
            XElement accountId = resp.Element("account-id");
            // A missing account-id element yields an empty string, but a missing root or response
            // node leaves AccountId null.
            AccountId = accountId != null ? accountId.Value : string.Empty;
            // Phones are matched by local name only. When none are found, AccountPhones stays null
            // rather than becoming an empty list.
            var phones = resp.Elements().Where(x => x.Name.LocalName == "account-phone");
            if (phones.Count() == 0)
            {
                return;
            }
            AccountPhones = new List<string>();
            var result = phones.Where(phone => phone != null);
            foreach (var res in result)
            {
                AccountPhones.Add(res.Value);
            }
             
        }
    }
}
