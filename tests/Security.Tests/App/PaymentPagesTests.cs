using System;
using System.Linq;
using System.Windows.Controls;
using Security.Tests.Api;
using Xunit;
using Yandex.Money.WP.View;
using Yandex.Money.WP.View.Payments;

namespace Security.Tests.App
{
    /// <summary>Payment details after the payment-password challenge, and the protected payment page.</summary>
    [Collection("App")]
    public class PaymentPagesTests
    {
        [Fact]
        public void FavouriteDetailsOpenAfterTheChallengeDialog()
        {
            var account = ApiClient.NewAccount(500m);
            var phone = PaymentTests.OpenShop(account, 0);
            phone.Run("type InputBox 9001234567");
            phone.Run("type SumTextBox 75");
            phone.Run("tap оплатить");
            phone.Run("type PasswordBox " + account.PaymentPassword);
            phone.Run("tap ок");
            phone.Run("tap favorite");
            account.PaymentsAuthorized = false;
            phone = PaymentTests.LogIn(account);

            phone.Run("hold FavoritesList 0");
            phone.Run("tap PaymentDetailsMenuItem");
            phone.Run("type PasswordBox " + account.PaymentPassword);
            phone.Run("tap ок");

            Assert.IsType<PaymentDetailsPage>(phone.Page);
            Assert.Equal("Мобильный оператор", ((TextBlock)phone.Find("PaymentDescriptionTextBlock")).Text);
            Assert.Equal("75,00", ((TextBlock)phone.Find("SumTextBlock")).Text);
        }

        [Fact]
        public void ProtectedPaymentIsReceivedWithItsCodeOnly()
        {
            var payee = OpenProtectedPayment();
            var phone = payee.Item2;
            Assert.Contains("app bar: receive [disabled]", phone.Describe());

            phone.Run("type ProtectionCodeBox 1111");
            phone.Run("tap receive");
            Assert.Equal(0m, payee.Item1.Balance);
            phone.Run("type ProtectionCodeBox 4321");
            phone.Run("tap receive");

            Assert.IsType<HistoryPage>(phone.Page);
            Assert.Equal(100m, payee.Item1.Balance);
            Assert.Single(((ItemsControl)phone.Find("DepositionsList")).Items);
        }

        [Fact]
        public void ProtectedPaymentIsCancelledBackToThePayer()
        {
            var payee = OpenProtectedPayment();

            payee.Item2.Run("tap cancel");

            Assert.Equal("cancelled", ApiClient.Wallet.Operations.Single(o => o.Owner == payee.Item1.Number).Status);
        }

        /// <summary>A protected transfer with code 4321 to a new account, opened from its incoming history.</summary>
        private static Tuple<Stubs.Servers.Wallet.Account, PhoneHost.Phone> OpenProtectedPayment()
        {
            var payer = ApiClient.NewAccount(1000m);
            var payee = ApiClient.NewAccount(0m);
            lock (ApiClient.Wallet.Sync)
                ApiClient.Wallet.Transfer(payer, payee, 100m, 0.5m, "перевод", null, "4321", DateTime.Now);
            var phone = PaymentTests.LogIn(payee);
            phone.Run("tap history");
            phone.Run("tap IncomingsList 0");
            phone.Run("type PasswordBox " + payee.PaymentPassword);
            phone.Run("tap ок");
            Assert.IsType<ProtectedPaymentPage>(phone.Page);
            return Tuple.Create(payee, phone);
        }
    }
}
