using System;
using System.Linq;
using System.Net;
using Stubs.Servers;
using Xunit;
using Yandex.Money.API;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Methods;
using Yandex.Money.API.Methods.Account;
using Yandex.Money.API.Methods.Operations;
using Yandex.Money.API.Methods.PaymentAuthorization;
using Yandex.Money.API.Methods.Payments;
using Yandex.Common;

namespace Security.Tests.Api
{
    /// <summary>Sign-in, account and history jobs of the API client against the stand-in server.</summary>
    [Collection("Api")]
    public class AccountTests
    {
        private readonly ApiClient _api = new ApiClient();

        public AccountTests()
        {
            _api.Sessions.ClearSession();
        }

        [Fact]
        public void LoginWithGoodPasswordSignsIn()
        {
            var account = ApiClient.NewAccount(10m);
            Assert.Equal("ok", _api.Login(account).Status);
            Assert.Equal(account.Login, _api.Result(new AccountInfoRequest<AccountInfoResponse>()).Login);
        }

        [Fact]
        public void LoginWithWrongPasswordOrEmptyLoginFails()
        {
            var account = ApiClient.NewAccount(10m);
            Assert.Equal("password-invalid", _api.Login(account.Login, "wrong").Status);
            Assert.Equal("login-empty", _api.Login("", "x").Status);
            Assert.Equal("account-not-found", _api.Login("nobody-here", "x").Status);
        }

        [Fact]
        public void RepeatedWrongPasswordsAskForCaptcha()
        {
            var account = ApiClient.NewAccount(10m);
            _api.Login(account.Login, "wrong");
            _api.Login(account.Login, "wrong");
            var error = _api.Login(account.Login, "wrong");
            Assert.True(error.IsCaptchaRequired());
            Assert.StartsWith("https://passport.yandex.ru/captcha", error.CaptchaUrl);

            var invalid = _api.Login(account.Login, account.Password, false, error, "00000x");
            Assert.Equal("captcha-invalid", invalid.Status);
            string answer;
            lock (ApiClient.Wallet.Sync)
                answer = ApiClient.Wallet.Captchas[invalid.IdKey];
            Assert.Equal("ok", _api.Login(account.Login, account.Password, false, invalid, answer).Status);
        }

        [Fact]
        public void RememberedLoginNeedsReloginAndLogoutForgetsIt()
        {
            var account = ApiClient.NewAccount(10m);
            _api.Login(account, true);
            string login, password;
            Assert.Equal(SessionRestorationResult.ReloginRequired, new ApiClient().Client.TryRestoreSession(out login, out password));
            Assert.Equal(account.Password, password);

            _api.Client.Logout();
            var args = _api.Perform(new AccountInfoRequest<AccountInfoResponse>());
            Assert.Equal(YmResultCode.NotAuthorized, args.Result.ResultCode);
            Assert.Equal(SessionRestorationResult.RestorationFailed, new ApiClient().Client.TryRestoreSession(out login, out password));
        }

        [Fact]
        public void SavedSessionCookiesAreRestored()
        {
            var account = ApiClient.NewAccount(10m);
            var cookies = new CookieContainer();
            lock (ApiClient.Wallet.Sync)
                ApiClient.Wallet.Sessions["restored-" + account.Login] = account.Login;
            cookies.Add(new Uri("https://money.yandex.ru"), CookieUtils.ParseServerCookieText("Session_id=restored-" + account.Login + "; domain=.yandex.ru; path=/; secure"));
            _api.Sessions.SaveSession(cookies);

            string login, password;
            Assert.Equal(SessionRestorationResult.Restored, _api.Client.TryRestoreSession(out login, out password));
            Assert.Equal(account.Login, _api.Result(new AccountInfoRequest<AccountInfoResponse>()).Login);
        }

        [Fact]
        public void ExpiredSessionLogsInAgainAndRepeatsTheRequest()
        {
            var account = ApiClient.NewAccount(42m);
            _api.Login(account, true);
            lock (ApiClient.Wallet.Sync)
                foreach (var key in ApiClient.Wallet.Sessions.Where(s => s.Value == account.Login).Select(s => s.Key).ToList())
                    ApiClient.Wallet.Sessions.Remove(key);

            var info = _api.Result(new AccountInfoRequest<AccountInfoResponse>());
            Assert.Equal(YmResultCode.Success, info.ResultCode);
            Assert.Equal("42", info.Sum.Split(',')[0]);
        }

        [Fact]
        public void AccountInfoShowsBalanceAndNumber()
        {
            var account = ApiClient.NewAccount(1234.5m);
            _api.Login(account);
            var info = _api.Result(new AccountInfoRequest<AccountInfoResponse>());
            Assert.Equal("1 234,50", info.Sum);
            Assert.Equal("руб.", info.Currency);
            Assert.Equal(Common.InsertSpaces(account.Number), info.AccountId);
            Assert.False(info.Identification);
        }

        [Fact]
        public void AccountPhonesAreListed()
        {
            var account = ApiClient.NewAccount(0m);
            account.Phones.Add("79990001122");
            _api.Login(account);
            Assert.Equal(new[] { "79990001122" }, _api.Result(new AccountPhonesRequest<AccountPhonesResponse>()).AccountPhones);
        }

        [Fact]
        public void AvatarUrlIsEmptyUntilAnImageIsSet()
        {
            var account = ApiClient.NewAccount(0m);
            _api.Login(account);
            Assert.Equal("", _api.Result(new AvataUrlRequest<AvatarUrlResponse>()).Url);
            account.Avatar = new byte[] { 1, 2, 3 };
            var url = _api.Result(new AvataUrlRequest<AvatarUrlResponse>()).Url;
            Assert.Equal(new byte[] { 1, 2, 3 }, new WebClient().DownloadData(url));
        }

        private static Wallet.Account AccountWithHistory(int operations)
        {
            var account = ApiClient.NewAccount(0m);
            lock (ApiClient.Wallet.Sync)
                for (int i = 0; i < operations; i++)
                    ApiClient.Wallet.AddOperation(account, null, i + 1, "op " + i, DateTime.Now.AddMinutes(-i), i % 2 == 0, null).Favorite = i % 3 == 0;
            return account;
        }

        [Fact]
        public void HistoryIsPagedByStartRecord()
        {
            _api.Login(AccountWithHistory(25));
            var first = _api.Result(new OperationsHistoryRequest<OperationsHistoryResponse>());
            Assert.Equal(25, first.RecordsCount);
            Assert.Equal(10, first.History.Count);
            Assert.Equal("op 0", first.History[0].Description);
            var last = _api.Result(new OperationsHistoryRequest<OperationsHistoryResponse>(20));
            Assert.Equal(3, last.PageNumber);
            Assert.Equal(new[] { "op 20", "op 21", "op 22", "op 23", "op 24" }, last.History.Select(h => h.Description));
        }

        [Fact]
        public void DepositionsOutgoingsAndFavoritesAreFiltered()
        {
            _api.Login(AccountWithHistory(6));
            Assert.Equal(new[] { "op 0", "op 2", "op 4" }, _api.Result(new DepositionsRequest<OperationsHistoryResponse>()).History.Select(h => h.Description));
            Assert.Equal(new[] { "op 1", "op 3", "op 5" }, _api.Result(new OutgoingsRequest<OperationsHistoryResponse>()).History.Select(h => h.Description));
            Assert.Equal(new[] { "op 3" }, _api.Result(new FavoritesRequest<OperationsHistoryResponse>()).History.Select(h => h.Description));
        }

        /// <summary>A protected transfer of 30 from a new payer to a new payee with code 4321.</summary>
        private static Wallet.Operation ProtectedTransfer(Wallet.Account payer, Wallet.Account payee)
        {
            lock (ApiClient.Wallet.Sync)
                return ApiClient.Wallet.Transfer(payer, payee, 30m, 0m, "gift", "hi", "4321", DateTime.Now).Counterpart;
        }

        [Fact]
        public void IncomingProtectedPaymentsAreFilteredByStatusAndMonth()
        {
            var payee = ApiClient.NewAccount(0m);
            var incoming = ProtectedTransfer(ApiClient.NewAccount(100m), payee);
            _api.Login(payee);
            var now = DateTime.Now;
            var list = _api.Result(new IncomingsRequest<OperationsHistoryResponse>(OperationStatus.Incompleted, now.Year, now.Month)).History;
            Assert.Equal(incoming.Id, list.Single().PaymentId);
            Assert.Equal(OperationStatus.Incompleted, list.Single().Status);
            Assert.Empty(_api.Result(new IncomingsRequest<OperationsHistoryResponse>(OperationStatus.Cancelled)).History);
            Assert.Equal(1, _api.Result(new AccountInfoRequest<AccountInfoResponse>()).InProtectedNotifications);
        }

        [Fact]
        public void OperationDetailsAreShown()
        {
            var payee = ApiClient.NewAccount(0m);
            var incoming = ProtectedTransfer(ApiClient.NewAccount(100m), payee);
            _api.Login(payee);
            var details = _api.Result(new OperationDetailsRequest<OperationDetailsResponse>(incoming.Id.ToString())).OperationDetails;
            Assert.Equal("gift", details.Description);
            Assert.Equal("hi", details.Comment);
            Assert.Equal("30,00", details.Sum);
            Assert.Equal(Common.InsertSpaces(payee.Number), details.PayeeAccount);
        }

        [Fact]
        public void FavouriteIsSetAndCleared()
        {
            var account = AccountWithHistory(2);
            _api.Login(account);
            var id = _api.Result(new OutgoingsRequest<OperationsHistoryResponse>()).History.Single().PaymentId.ToString();
            Assert.Equal(YmResultCode.Success, _api.Result(new FavoritePaymentRequest<FavoritePaymentResponse>(id, true)).ResultCode);
            Assert.True(_api.Result(new OperationDetailsRequest<OperationDetailsResponse>(id)).OperationDetails.IsFavorite);
            _api.Result(new FavoritePaymentRequest<FavoritePaymentResponse>(id, false));
            Assert.False(_api.Result(new OperationDetailsRequest<OperationDetailsResponse>(id)).OperationDetails.IsFavorite);
        }

        [Fact]
        public void ProtectedPaymentIsReceivedWithItsCode()
        {
            var payee = ApiClient.NewAccount(0m);
            var incoming = ProtectedTransfer(ApiClient.NewAccount(100m), payee);
            _api.Login(payee);
            var wrong = _api.Result(new ReceiveProtectedPaymentRequest<ReceiveProtectedPaymentResponse>(incoming.Id.ToString(), "1111"));
            Assert.Equal(YmResultCode.UserError, wrong.ResultCode);
            Assert.Equal("invalid-protection-code", wrong.ErrorList.Single().ErrorCode);
            var right = _api.Result(new ReceiveProtectedPaymentRequest<ReceiveProtectedPaymentResponse>(incoming.Id.ToString(), "4321"));
            Assert.Equal(YmResultCode.Success, right.ResultCode);
            Assert.Equal(30m, payee.Balance);
        }

        [Fact]
        public void CancelledProtectedPaymentGoesBackToThePayer()
        {
            var payer = ApiClient.NewAccount(100m);
            var incoming = ProtectedTransfer(payer, ApiClient.NewAccount(0m));
            _api.Login(ApiClient.Wallet.FindAccount(incoming.Payee));
            Assert.Equal(YmResultCode.Success, _api.Result(new CancelProtectedPaymentRequest<CancelProtectedPaymentResponse>(incoming.Id.ToString())).ResultCode);
            Assert.Equal(100m, payer.Balance);
            Assert.Equal("cancelled", incoming.Counterpart.Status);
        }

        [Fact]
        public void PaymentAuthorisationAsksAndChecksThePaymentPassword()
        {
            var account = ApiClient.NewAccount(0m);
            _api.Login(account);
            Assert.False(_api.Client.IsAuthenticatedForPayments);
            Assert.Equal(ChallengeType.SecurePassword, _api.Result(new PaymentAuthorizationRequest<PaymentAuthorizationResponse>()).Challenge.Type);
            var wrong = _api.Result(new PaymentAuthorizationRequest<PaymentAuthorizationResponse>("bad", null, null, null, null));
            Assert.Equal(YmResultCode.UserError, wrong.ResultCode);
            Assert.NotNull(wrong.Challenge);
            var right = _api.Result(new PaymentAuthorizationRequest<PaymentAuthorizationResponse>(account.PaymentPassword, null, null, null, null));
            Assert.Equal(YmResultCode.Success, right.ResultCode);
            Assert.True(_api.Client.IsAuthenticatedForPayments);
        }

        [Fact]
        public void RequestWithinTheServersDelayIsRefused()
        {
            var account = ApiClient.NewAccount(0m);
            account.RequestDelay = 60000;
            _api.Login(account);
            Assert.Null(_api.Perform(new AccountInfoRequest<AccountInfoResponse>()).Error);
            var args = _api.Perform(new AccountInfoRequest<AccountInfoResponse>());
            Assert.Null(args.Result);
            Assert.NotNull(args.Error);
        }

        [Fact]
        public void TransportErrorReachesTheCallback()
        {
            var api = new ApiClient(new ByakkoYandexMoneyHostsProvider());
            var args = api.Perform(new AccountInfoRequest<AccountInfoResponse>());
            Assert.IsType<WebException>(args.Error);
        }
    }
}
