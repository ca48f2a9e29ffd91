/*
 * Messenger message carrying confirmation content and a callback. The receiver reports the outcome
 * through ProcessCallback, which does nothing when no callback was given.
 */
using System;
using Yandex.MVVM;
using GalaSoft.MvvmLight.Messaging;

namespace Yandex.Money.WP.ViewMessages
{
    public class ConfirmPaymentMessage : GenericMessage<ConfirmPaymentMessageContent>
    {
        private readonly Action<ConfirmPaymentMessageResult> _callback;

        public ConfirmPaymentMessage(ConfirmPaymentMessageContent content, Action<ConfirmPaymentMessageResult> callback)
            : base(content)
        { 
            _callback = callback;
        }

        public void ProcessCallback(ConfirmPaymentMessageResult result)
        {
            if (_callback != null) _callback(result);
        }
    }
}
