/*
 * Holds the results of a payment confirmation together: the chosen money source, the entered CVC
 * and the challenge result.
 */
using Yandex.Money.API;

namespace Yandex.Money.WP.ViewMessages
{
    public class ConfirmPaymentMessageResult
    {
        public MoneySource MoneySource { get; set; }
        public string Cvc { get; set; }
        public ChallengeResult ChallengeResult { get; set; }
    }
}
