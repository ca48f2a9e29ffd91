/*
 * Starts payments, either a direct one from DirectPaymentParams or a shop payment from a
 * string-to-string parameter dictionary, with started and stopped events around processing.
 */
using System;
using System.Collections.Generic;
using Yandex.Money.API.DTO;
using System.Windows;
using Yandex.Money.WP.View.Controls.Interfaces;
using Yandex.Money.API;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.API.Methods;
using System.Windows.Controls;

namespace Yandex.Money.WP.ViewModel.Interfaces
{
    public interface IPaymentProcessor
    {
        void PerformDirectPayment(DirectPaymentParams paymentParams);
        void PerformPaymentToShop(Dictionary<String, String> paymentParams);
        
        event EventHandler PaymentProcessingStarted;
        event EventHandler PaymentProcessingStopped;
    }
}
