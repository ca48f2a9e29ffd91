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
        private ProcessPaymentResponse ConfirmAndProcess(string requestId, Wallet.Account payer, string password = null)
        {
            var confirm = _api.Result(new PaymentConfirmRequest<PaymentConfirmResponse>(requestId));
            Assert.Equal(YmResultCode.Success, confirm.ResultCode);
            var challenge = confirm.Challenge == null ? null : new ChallengeResult { Type = confirm.Challenge.Type, Password = password ?? payer.PaymentPassword };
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
        public void CategoriesAndTheirShopsAreListed()
        {
            _api.Login(ApiClient.NewAccount(0m));
            var categories = _api.Result(new CategoriesRequest<CategoriesResponse>()).Categories;
            Assert.Contains(categories, c => c.CategorytId == 1 && c.Description == "Мобильная связь");
            var shops = _api.Result(new ShopsRequest<ShopsResponse>(1, null)).Shops;
            Assert.Equal(new[] { 5001, 5002 }, shops.Select(s => s.Scid));
            Assert.Equal("1", shops[0].Category1);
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
        public void ShopIsPaidAndItsPinShown()
        {
            var payer = ApiClient.NewAccount(1000m);
            _api.Login(payer);
            var form = _api.Result(new ShowcaseParametersRequest<ShowcaseParametersResponse>(7001)).Showcase.XForm;
            form.Fields.OfType<XformSelect1Field>().Single().Value = "500";
            var created = _api.Result(new PaymentToShopCreateRequest<PaymentCreateResponse>(form.GetAllValues()));
            Assert.Equal(YmResultCode.Success, ConfirmAndProcess(created.RequestId, payer).ResultCode);
            Assert.Equal(500m, payer.Balance);

            var success = _api.Result(new SuccessPaymentInfoRequest<SuccessPaymentInfoResponse>(created.RequestId)).SuccessInfo;
            Assert.Equal("Игровая карта", success.Title);
            Assert.Equal("500,00", success.Sum);
            var pin = success.Params.Single(p => p.Type == SuccessPaymentValueTypes.Url);
            var bytes = _api.Result(new VisualPinRequest<VisualPinResponse>(pin.Uri)).Bytes;
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, bytes.Take(2));
        }

        [Fact]
        public void ShopFormValuesAreChecked()
        {
            _api.Login(ApiClient.NewAccount(1000m));
            var created = _api.Result(new PaymentToShopCreateRequest<PaymentCreateResponse>(new System.Collections.Generic.Dictionary<string, string> { { "scid", "5001" }, { "sum", "50" } }));
            Assert.Equal(YmResultCode.UserError, created.ResultCode);
            Assert.Equal("illegal-param-phone-number", created.ErrorList.Single().ErrorCode);
        }

        [Fact]
        public void DirectPaymentMovesTheMoneyWithFee()
        {
            var payer = ApiClient.NewAccount(1000m);
            var payee = ApiClient.NewAccount(0m);
            payee.Identified = true;
            _api.Login(payer);
            Assert.Equal(PaymentPayeeStatus.Identified, _api.Result(new DirectPaymentReceiverInfoRequest<DirectPaymentReceiverInfoResponse>(payee.Number)).ReceiverStatus);
            var requestId = CreateDirectPayment(payee, 200m);
            var confirm = _api.Result(new PaymentConfirmRequest<PaymentConfirmResponse>(requestId));
            Assert.True(confirm.IsDirectPayment);
            Assert.Equal(SumUtils.CalcSumWithFee(200m, true).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture), confirm.AccountSum);
            Assert.Equal(YmResultCode.Success, ConfirmAndProcess(requestId, payer).ResultCode);
            Assert.Equal(1000m - SumUtils.CalcSumWithFee(200m, true), payer.Balance);
            Assert.Equal(200m, payee.Balance);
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
        public void WrongChallengeAnswerIsRefused()
        {
            var payer = ApiClient.NewAccount(1000m);
            _api.Login(payer);
            var process = ConfirmAndProcess(CreateDirectPayment(ApiClient.NewAccount(0m), 100m), payer, "wrong");
            Assert.Equal(YmAction.CorrectChallengeStrongAuth, process.Action);
            Assert.Equal(1000m, payer.Balance);
            Assert.False(_api.Client.IsAuthenticatedForPayments);
        }

        [Fact]
        public void UnknownReceiverIsReported()
        {
            _api.Login(ApiClient.NewAccount(1000m));
            Assert.Equal(PaymentPayeeStatus.Invalid, _api.Result(new DirectPaymentReceiverInfoRequest<DirectPaymentReceiverInfoResponse>("nobody@example.org")).ReceiverStatus);
            var created = _api.Result(new DirectPaymentCreateRequest<PaymentCreateResponse>(new DirectPaymentParams { Payee = "nobody@example.org", Sum = 5m }));
            Assert.Equal(YmResultCode.UserError, created.ResultCode);
            Assert.Equal("illegal-param-to", created.ErrorList.Single().ErrorCode);
        }
    }
}
