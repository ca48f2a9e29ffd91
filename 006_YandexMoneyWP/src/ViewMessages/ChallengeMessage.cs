/*
 * Messenger payload that carries a Challenge, an optional title and a callback. The receiver hands
 * its ChallengeResult to ProcessCallback, which does nothing when no callback was given.
 */
namespace Yandex.Money.WP.ViewMessages
{
  using System;
  using API;
  using GalaSoft.MvvmLight.Messaging;

  public class ChallengeMessage:GenericMessage<Challenge>
  {
    private readonly Action<ChallengeResult> _callback;

    public ChallengeMessage(Challenge content, Action<ChallengeResult> callback)
      : base(content)
    {
      _callback = callback;
    }


    public void ProcessCallback(ChallengeResult result)
    {
      if (_callback!= null)
      {
        _callback(result);
      }
    }

    public string Title { get; set; }
  }
}
