/*
 * Stores the raw response body array in Bytes without parsing it.
 */
using Yandex.Money.API.Net;

namespace Yandex.Money.API.Methods.Payments
{
    public class VisualPinResponse : YmResponse
    {
        public byte[] Bytes;

        protected override void ProcessRequestSpecificData(byte[] bytes)
        {
            Bytes = bytes;
        }
    }
}
