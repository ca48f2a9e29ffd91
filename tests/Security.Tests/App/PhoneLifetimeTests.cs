using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Windows.Controls;
using PhoneHost;
using Security.Tests.Api;
using Xunit;
using Yandex.Money.WP.View;
using Yandex.Money.WP.View.Payments;

namespace Security.Tests.App
{
    /// <summary>Leaving the app and coming back: typed pages restored, settings and the local database kept for the next start.</summary>
    [Collection("App")]
    public class PhoneLifetimeTests
    {
        [Theory]
        [InlineData("tap transfer|type PayeeBox friend", "PayeeBox", "friend")]
        [InlineData("tap transfer|type PaymentSumBox 12", "SumTextBox", "12")]
        [InlineData("tap CategoriesList 0|tap search|type SearchStringBox другой", "SearchStringBox", "другой")]
        public void TypedPageComesBackAfterDeactivation(string steps, string box, string text)
        {
            var phone = LoginTests.LogIn(ApiClient.NewAccount(300m));
            foreach (var step in steps.Split('|'))
                phone.Run(step);

            phone.Run("deactivate");
            phone.Run("activate");

            Assert.Equal(text, ((TextBox)phone.Find(box)).Text);
        }

        [Fact]
        public void RestoredShopFormPaysOnce()
        {
            var account = ApiClient.NewAccount(500m);
            var phone = PaymentTests.OpenShop(account, 0);
            phone.Run("type InputBox 9001234567");
            phone.Run("type SumTextBox 100");
            phone.Run("deactivate");
            phone.Run("activate");

            phone.Run("tap оплатить");
            phone.Run("type PasswordBox " + account.PaymentPassword);
            phone.Run("tap ок");

            Assert.IsType<PaymentSuccessPage>(phone.Page);
            Assert.Equal(400m, account.Balance);
        }

        [Theory]
        [InlineData(false, typeof(MainPage))]
        [InlineData(true, typeof(LoginPage))]
        public void NextStartAfterClosingShowsWhetherTheLoginIsRemembered(bool exit, Type firstPage)
        {
            var phone = LoginTests.LogIn(ApiClient.NewAccount(1m));
            if (exit)
                phone.Run("tap exit");
            phone.Run("back");
            Assert.False(phone.IsRunning);

            // A new process reads the settings from their file.
            typeof(IsolatedStorageSettings).GetField("_applicationSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            phone = new Phone(TextWriter.Null);
            phone.Launch();

            Assert.IsType(firstPage, phone.Page);
        }

        [Fact]
        public void StoredHistoryIsFoundAfterARestart()
        {
            var account = ApiClient.NewAccount(1000m);
            lock (ApiClient.Wallet.Sync)
                ApiClient.Wallet.AddOperation(account, "bank", 10m, "Пополнение", DateTime.Now.AddMinutes(-10), true, null);
            LoginTests.LogIn(account).Run("tap history");
            lock (ApiClient.Wallet.Sync)
                ApiClient.Wallet.Operations.RemoveAll(o => o.Owner == account.Number);

            var phone = LoginTests.LogIn(account);
            phone.Run("tap history");

            Assert.Contains("[0] 10,00 руб. | Пополнение", phone.Describe());
        }
    }
}
