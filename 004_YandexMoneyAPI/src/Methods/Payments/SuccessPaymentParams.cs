using System;

namespace Yandex.Money.API.Methods.Payments
{
    /// <summary>
    /// One line of the success page: a prompt with either a text value or a link.
    /// </summary>
    public class SuccessPaymentParams
    {
        public string Promt { get; set; }

        public string Value { get; set; }

        public Uri Uri { get; set; }

        public SuccessPaymentValueTypes Type { get; set; }
    }
}
