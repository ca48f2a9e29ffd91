using System;
using System.IO;
using Coding4Fun.Phone.Controls.Toolkit.Primitives;
using System.Linq;
using Security.Tests.Api;
using Xunit;
using Yandex.Money.WP.View.Controls;
using Yandex.Money.WP.View.Payments;

namespace Security.Tests.App
{
    /// <summary>A transfer to another account from the direct payment page.</summary>
    [Collection("App")]
    public class DirectPaymentTests
    {
        [Fact]
        public void TransferWithCommentMovesSumAndFee()
        {
            var payer = ApiClient.NewAccount(1000m);
            var payee = ApiClient.NewAccount(0m);
            var phone = PaymentTests.LogIn(payer);
            phone.Run("tap transfer");
            phone.Run("type PayeeBox " + payee.Number);
            phone.Run("type PaymentSumBox 100");
            Assert.Contains("\"100.50\"", phone.Describe());
            phone.Run("tap AddPaymentCommentButton");
            phone.Run("type Value на обед");
            phone.Run("tap сохранить");

            phone.Run("tap pay");
            phone.Run("type PasswordBox " + payer.PaymentPassword);
            phone.Run("tap ок");

            Assert.IsType<PaymentSuccessPage>(phone.Page);
            Assert.Equal(899.50m, payer.Balance);
            Assert.Equal(100m, payee.Balance);
            var outgoing = ApiClient.Wallet.Operations.Single(o => o.Owner == payer.Number && !o.Incoming);
            Assert.Equal("на обед", outgoing.Params["destination"]);
        }

        [Fact]
        public void ProtectedTransferWaitsForItsCode()
        {
            var payer = ApiClient.NewAccount(1000m);
            var payee = ApiClient.NewAccount(0m);
            var output = new StringWriter();
            var phone = PaymentTests.LogIn(payer, output);
            phone.Run("tap transfer");
            phone.Run("type PayeeBox " + payee.Email);
            phone.Run("type PaymentSumWithFeeBox 201");
            Assert.Contains("\"200\"", phone.Describe());
            phone.Run("tap ProtectionCodeSwitch");
            phone.Run("tap ProtectionCodePeriodPicker");
            var days = ((LoopingSelector)phone.Find("DaySelector")).DataSource;
            days.SelectedItem = days.GetNext(days.SelectedItem);
            phone.Run("tap выбрать");
            Assert.Equal(TimeSpan.FromDays(2), ((TimeSpanPickerEx)phone.Find("ProtectionCodePeriodPicker")).Value);
            phone.Run("tap pay");
            phone.Run("type PasswordBox " + payer.PaymentPassword);
            phone.Run("tap ок");

            Assert.True(phone.Page is PaymentSuccessPage, output.ToString());
            var incoming = ApiClient.Wallet.Operations.Single(o => o.Owner == payee.Number);
            Assert.Equal("incompleted", incoming.Status);
            Assert.Equal("2", incoming.Counterpart.Params["protection-period"]);
            Assert.Equal(0m, payee.Balance);
        }

        [Fact]
        public void UnknownPayeeIsReported()
        {
            var payer = ApiClient.NewAccount(1000m);
            var output = new StringWriter();
            var phone = PaymentTests.LogIn(payer, output);
            phone.Run("tap transfer");
            phone.Run("type PayeeBox 41009999999999");
            phone.Run("type PaymentSumBox 10");
            phone.Run("tap pay");

            Assert.IsType<DirectPaymentPage>(phone.Page);
            Assert.Contains("Получатель не найден", output.ToString());
            Assert.Equal(1000m, payer.Balance);
        }
    }
}
