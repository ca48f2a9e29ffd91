/*
 * Data holder that pairs the money sources offered for a payment with its Challenge.
 */
namespace Yandex.Money.WP.ViewMessages
{
  using System.Collections.Generic;
  using API;

  public class ConfirmPaymentMessageContent
  {
    public IList<MoneySource> MoneySources { get; set; }

    public Challenge Challenge { get; set; }
  }
}
