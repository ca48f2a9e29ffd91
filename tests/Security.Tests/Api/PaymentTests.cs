using System;
using System.Globalization;
using System.Linq;
using Stubs.Servers;
using Xunit;
using Yandex.Money.API;
using Yandex.Money.API.DTO;
using Yandex.Money.API.Methods;
using Yandex.Money.API.Methods.Operations;
using Yandex.Money.API.Methods.Payments;

namespace Security.Tests.Api
{
    /// <summary>Shops and payments jobs of the API client against the stand-in server.</summary>
    [Collection("Api")]
    public class PaymentTests
    {
        private readonly ApiClient _api = new ApiClient();

        /// <summary>confirm → process with the payment password (the challenge of a session not yet authorised).</summary>
        private ProcessPaymentResponse ConfirmAndProcess(string requestId, Wallet.Account payer)
        {
            var confirm = _api.Result(new PaymentConfirmRequest<PaymentConfirmResponse>(requestId));
            Assert.Equal(YmResultCode.Success, confirm.ResultCode);
            var challenge = confirm.Challenge == null ? null : new ChallengeResult { Type = confirm.Challenge.Type, Password = payer.PaymentPassword };
            return _api.Result(new ProcessPaymentRequest<ProcessPaymentResponse>(requestId, challenge, confirm.MoneySourceList.Single(), ""));
        }

        private string CreateDirectPayment(Wallet.Account payee, decimal sum, bool protect = false)
        {
            var created = _api.Result(new DirectPaymentCreateRequest<PaymentCreateResponse>(new DirectPaymentParams
            {
                Payee = payee.Number, Sum = SumUtils.CalcSumWithFee(sum, true), ShortDescription = "rent", Destination = "rent", Comment = "for May",
                UseProtection = protect, ProtectionCode = 581, ProtectionPeriod = 3
            }));
            Assert.Equal(YmResultCode.Success, created.ResultCode);
            return created.RequestId;
        }

        [Fact]
        public void ShowcaseGivesTheShopsForm()
        {
            _api.Login(ApiClient.NewAccount(0m));
            var showcase = _api.Result(new ShowcaseParametersRequest<ShowcaseParametersResponse>(7001)).Showcase;
            Assert.Equal("Игровая карта", showcase.Name);
            var form = showcase.XForm;
            var nominal = form.Fields.OfType<XformSelect1Field>().Single();
            Assert.Equal(new[] { "100", "500" }, nominal.Choice.Items.Select(i => i.Value));
            Assert.Equal("E-mail", form.Fields.OfType<XformGroupField>().Single().Childs[0].Label);
            Assert.False(form.CheckAllValues());
            nominal.SetDefaultSelection();
            Assert.True(form.CheckAllValues());
            var values = form.GetAllValues();
            Assert.Equal("7001", values["scid"]);
            Assert.Equal("100", values["nominal"]);
        }

        [Fact]
        public void ShopsUpdatedSinceAreFoundOnAPhoneWithTheThaiCalendar()
        {
            _api.Login(ApiClient.NewAccount(0m));
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                Assert.NotEmpty(_api.Result(new ShopsRequest<ShopsResponse>(null, DateTime.Now.AddDays(-30))).Shops);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ProtectedDirectPaymentIsTakenByThePayeeWithItsCode()
        {
            var payer = ApiClient.NewAccount(1000m);
            var payee = ApiClient.NewAccount(0m);
            _api.Login(payer);
            ConfirmAndProcess(CreateDirectPayment(payee, 100m, true), payer);
            Assert.Equal(0m, payee.Balance);

            var receiver = new ApiClient();
            receiver.Login(payee);
            var incoming = receiver.Result(new IncomingsRequest<OperationsHistoryResponse>(OperationStatus.Incompleted)).History.Single();
            receiver.Result(new ReceiveProtectedPaymentRequest<ReceiveProtectedPaymentResponse>(incoming.PaymentId.ToString(), "0581"));
            Assert.Equal(100m, payee.Balance);
        }

        [Fact]
        public void RepeatParamsOfShopAndDirectPayments()
        {
            var payer = ApiClient.NewAccount(1000m);
            var payee = ApiClient.NewAccount(0m);
            _api.Login(payer);
            var shop = _api.Result(new PaymentToShopCreateRequest<PaymentCreateResponse>(new System.Collections.Generic.Dictionary<string, string> { { "scid", "6001" }, { "contract", "77" }, { "sum", "10" } }));
            ConfirmAndProcess(shop.RequestId, payer);
            ConfirmAndProcess(CreateDirectPayment(payee, 20m), payer);
            var outgoing = _api.Result(new OutgoingsRequest<OperationsHistoryResponse>()).History;

            var shopParams = _api.Result(new RepeatPaymentParamsRequest<RepeatShopPaymentParamsResponse>(outgoing.Single(o => o.Scid == 6001).PaymentId)).PaymentParams;
            Assert.Equal("77", shopParams["contract"]);
            var direct = _api.Result(new RepeatPaymentParamsRequest<RepeatDirectPaymentParamsResponse>(outgoing.Single(o => o.Scid == null).PaymentId)).PaymentParams;
            Assert.Equal(payee.Number, direct.Payee);
            Assert.Equal(SumUtils.CalcSumWithFee(20m, true), direct.Sum);
            Assert.Equal("for May", direct.Comment);
        }

        [Fact]
        public void UnknownReceiverIsReported()
        {
            _api.Login(ApiClient.NewAccount(1000m));
            Assert.Equal(PaymentPayeeStatus.Invalid, _api.Result(new DirectPaymentReceiverInfoRequest<DirectPaymentReceiverInfoResponse>("nobody@example.org")).ReceiverStatus);
        }
    }
}
