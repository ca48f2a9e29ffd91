/*
 * Plain settable holder for a payment's payee, description, destination, comment, decimal sum,
 * protection flag with period and code, and extra string key-value parameters; it has no logic or
 * validation.
 */
using System.Collections.Generic;

namespace Yandex.Money.API.DTO
{
    public class DirectPaymentParams
    {
        #region Parameters

        public string Payee { get; set; }
        public string ShortDescription { get; set; }
        public string Destination { get; set; }
        public string Comment { get; set; }
        public decimal Sum { get; set; }
        public bool UseProtection { get; set; }
        public uint ProtectionPeriod { get; set; }
        public uint ProtectionCode { get; set; }        
        public Dictionary<string, string> AdditionalParams { get; set; }
        #endregion
    }
}
