using System.IO;
using System.Windows.Controls;
using PhoneHost;
using Security.Tests.Api;
using Stubs.Servers;
using Xunit;
using Yandex.Money.WP.View;
using Yandex.Money.WP.View.Dialogs;
using Yandex.Money.WP.View.Payments;

namespace Security.Tests.App
{
    /// <summary>Paying a shop: the form built from the server's xforms, then create, confirm (challenge), process, success.</summary>
    [Collection("App")]
    public class PaymentTests
    {
        /// <summary>Logs in and opens the form of the category's first shop.</summary>
        internal static Phone OpenShop(Wallet.Account account, int category, StringWriter output = null)
        {
            var phone = LogIn(account, output);
            phone.Run("tap CategoriesList " + category);
            phone.Run("tap ShopsList 0");
            Assert.IsType<ShopPage>(phone.Page);
            return phone;
        }

        [Fact]
        public void ShopPaymentAnswersChallengeAndShowsSuccess()
        {
            var account = ApiClient.NewAccount(500m);
            var phone = OpenShop(account, 0);
            Assert.Contains("оплатить [disabled]", phone.Describe());

            phone.Run("type InputBox 9001234567");
            Assert.Contains("оплатить [disabled]", phone.Describe());
            phone.Run("type SumTextBox 250");
            phone.Run("tap оплатить");
            Assert.IsType<DialogPage>(phone.Page);
            phone.Run("type PasswordBox " + account.PaymentPassword);
            phone.Run("tap ок");

            Assert.IsType<PaymentSuccessPage>(phone.Page);
            Assert.Equal("250,00", ((TextBlock)phone.Find("SumTextBlock")).Text);
            Assert.Equal("Мобильный оператор", ((TextBlock)phone.Find("PaymentDescriptionTextBlock")).Text);
            Assert.Equal(250m, account.Balance);
        }

        [Fact]
        public void RepeatedPaymentFillsTheFormAndAsksThePasswordAgain()
        {
            var account = ApiClient.NewAccount(500m);
            var phone = OpenShop(account, 0);
            phone.Run("type InputBox 9001234567");
            phone.Run("type SumTextBox 100");
            phone.Run("tap оплатить");
            phone.Run("type PasswordBox " + account.PaymentPassword);
            phone.Run("tap ок");

            phone.Run("tap repeat");
            Assert.Equal("9001234567", ((TextBox)phone.Find("InputBox")).Text);
            phone.Run("tap оплатить");
            phone.Run("type PasswordBox " + account.PaymentPassword);
            phone.Run("tap ок");

            Assert.IsType<PaymentSuccessPage>(phone.Page);
            Assert.Equal(300m, account.Balance);
        }

        [Fact]
        public void GameCardPaymentShowsTheVisualPin()
        {
            var account = ApiClient.NewAccount(500m);
            var phone = OpenShop(account, 2);
            Assert.Contains("500 руб.", phone.Describe());

            phone.Run("tap ChoiceList 1");
            phone.Run("tap оплатить");
            phone.Run("type PasswordBox " + account.PaymentPassword);
            phone.Run("tap ок");

            Assert.IsType<PaymentSuccessPage>(phone.Page);
            Assert.Equal(0m, account.Balance);
            Assert.Contains(Phone.Elements(phone.Page), e => e.Name == "VisualValue" && ((Image)e).Source != null);
        }

        [Fact]
        public void WrongChallengeAnswerIsReportedAndNothingIsPaid()
        {
            var account = ApiClient.NewAccount(500m);
            var output = new StringWriter();
            var phone = OpenShop(account, 0, output);
            phone.Run("type InputBox 9001234567");
            phone.Run("type SumTextBox 100");
            phone.Run("tap оплатить");
            phone.Run("type PasswordBox wrong");
            phone.Run("tap ок");

            Assert.True(phone.Page is ShopPage, output.ToString());
            Assert.Contains("Неверный ответ на вопрос", output.ToString());
            Assert.Equal(500m, account.Balance);
        }

        [Fact]
        public void CancelledConfirmationLeavesTheFormReadyToPayAgain()
        {
            var account = ApiClient.NewAccount(500m);
            var phone = OpenShop(account, 0);
            phone.Run("type InputBox 9001234567");
            phone.Run("type SumTextBox 100");
            phone.Run("tap оплатить");
            phone.Run("tap отмена");

            Assert.IsType<ShopPage>(phone.Page);
            Assert.Contains("app bar: оплатить | главная", phone.Describe());
            Assert.Equal(500m, account.Balance);
        }

        [Fact]
        public void PaymentAboveBalanceIsRefused()
        {
            var account = ApiClient.NewAccount(50m);
            var output = new StringWriter();
            var phone = OpenShop(account, 0, output);
            phone.Run("type InputBox 9001234567");
            phone.Run("type SumTextBox 100");
            phone.Run("tap оплатить");
            phone.Run("type PasswordBox " + account.PaymentPassword);
            phone.Run("tap ок");

            Assert.True(phone.Page is ShopPage, output.ToString());
            Assert.Contains("Недостаточно средств", output.ToString());
            Assert.Equal(50m, account.Balance);
        }

        /// <summary>A new app, as in a new process: pages of the apps before it no longer take the app's messages.</summary>
        internal static Phone LogIn(Wallet.Account account, StringWriter output = null)
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Reset();
            return LoginTests.LogIn(account, output);
        }
    }
}
