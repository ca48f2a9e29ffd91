/*
 * Turns an operation-details XML response into one OperationInfo. It walks root, response node,
 * result node and operation element in turn, and returns at the first missing one, leaving
 * OperationDetails null. After that, each field comes from one child element, and an absent child
 * gives null, DateTime.MinValue or false.
 */
using System;
using System.Xml.Linq;
using Yandex.Money.API.DTO;

namespace Yandex.Money.API.Methods.Operations
{
    public class OperationDetailsResponse : YmResponse
    {
        /// <summary>
        /// Information about operation with the queried payment id.
        /// </summary>
        public OperationInfo OperationDetails { get; private set; }

        protected override void ProcessRequestSpecificData(XDocument xml)
        {
            if (xml.Root == null)
                return;

            // this request has only one supported response type - success
            var responseNode = xml.Root.Element(ResponseNode);
            if (responseNode == null)
                return;

            var result = responseNode.Element(ResultNode);
            if (result == null)
                return;

            var operationNode = result.Element("operation");
            if (operationNode == null)
                return;

            // operation information
            {
                // Created only after every parent element was found, so a non-null
                // OperationDetails means an operation element was present.
                OperationDetails = new OperationInfo();

                var node = operationNode.Element("operation-id");
                OperationDetails.PaymentId = node != null ? node.Value : null;

                node = operationNode.Element("payer-account-key");
                OperationDetails.PayerAccount = node != null ? node.Value : null;

                node = operationNode.Element("payee-account-key");
                // Only the payee account is split into groups of four by Common.InsertSpaces; the
                // payer account is kept as sent.
                OperationDetails.PayeeAccount = node != null ? Common.InsertSpaces(node.Value, 4, Common.Direction.LeftToRight) : null;

                node = operationNode.Element("description");
                OperationDetails.Description = node != null ? node.Value.Trim() : null;

                node = operationNode.Element("comment");
                OperationDetails.Comment = node != null ? node.Value.Trim() : null;

                node = operationNode.Element("operation-sum");
                OperationDetails.Sum = node != null ? Common.Sum(node.Value, true) : null;

                node = operationNode.Element("time");
                // A missing time gives DateTime.MinValue; present text goes through DateTime.Parse
                // with the current culture.
                OperationDetails.OpetationTime = node != null ? DateTime.Parse(node.Value) : DateTime.MinValue;

                int scid;
                node = operationNode.Element("scid");
                // A missing element and non-numeric text both give null, so 0 stays a real value;
                // e.g. "42" gives 42 and "abc" gives null.
                OperationDetails.Scid = node == null ? (int?) null : (Int32.TryParse(node.Value, out scid) ? scid : (int?) null);

                node = operationNode.Element("repeat");
                // The && keeps Boolean.Parse from running when the element is absent;
                // Boolean.Parse accepts "true" or "False" in any letter case.
                OperationDetails.IsRepeat = node != null && Boolean.Parse(node.Value);

                node = operationNode.Element("is-favorite");
                OperationDetails.IsFavorite = node != null && Boolean.Parse(node.Value);
            }
        }
    }
}
