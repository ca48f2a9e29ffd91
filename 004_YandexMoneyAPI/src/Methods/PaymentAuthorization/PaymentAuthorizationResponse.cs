/*
 * Turns the challenge node of a payment authorization reply into a Challenge that describes what
 * the user must supply next. Challenge stays null when the root, response or challenge node is
 * missing. Otherwise the type and each present text and code element are copied in.
 */
using System;
using System.Xml.Linq;
using Yandex.Money.API.Methods.PaymentAuthorization;

namespace Yandex.Money.API.Methods.PaymentAuthorization
{
    public class PaymentAuthorizationResponse : YmResponse
    {
        public Challenge Challenge { get; private set; }

        protected override void ProcessRequestSpecificData(XDocument xml)
        {
            if (xml.Root == null) { return; }
            var response = xml.Root.Element(ResponseNode);
            if (response == null) { return; }
            var challengeNode = response.Element("challenge");
            if (challengeNode == null) { return; }
            // The type starts as Unknown. It stays Unknown when challenge-type is absent or holds
            // a value not listed in the switch below.
            Challenge = new Challenge {Type = ChallengeType.Unknown};
            XElement challengeType = challengeNode.Element("challenge-type");
            if (challengeType != null)
            {
                // Values are compared exactly, including case, so "Token" would leave the type
                // Unknown.
                switch (challengeType.Value)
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
                }
            }
            XElement challengeText = challengeNode.Element("challenge-text");
            if (challengeText != null)
            {
                Challenge.Text = challengeText.Value;
            }

            // Codes 0 to 2 are read independently. A missing element is skipped and leaves that
            // property untouched, so a challenge may carry fewer than three codes.
            XElement challengeCode0 = challengeNode.Element("challenge-code0");
            if (challengeCode0 != null)
            {
                Challenge.Code0 = challengeCode0.Value;
            }

            XElement challengeCode1 = challengeNode.Element("challenge-code1");
            if (challengeCode1 != null)
            {
                Challenge.Code1 = challengeCode1.Value;
            }

            XElement challengeCode2 = challengeNode.Element("challenge-code2");
            if (challengeCode2 != null)
            {
                Challenge.Code2 = challengeCode2.Value;
            }
        } 
    }
}
