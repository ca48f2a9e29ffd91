using System;
using System.Linq;
using System.Net;
using Xunit;
using Yandex.Money.API;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Methods;
using Yandex.Money.API.Methods.Account;
using Yandex.Money.API.Methods.PaymentAuthorization;
using Yandex.Common;

namespace Security.Tests.Api
{
    /// <summary>Sign-in, session and account jobs of the API client against the stand-in server.</summary>
    [Collection("Api")]
    public class AccountTests
    {
        private readonly ApiClient _api = new ApiClient();

        public AccountTests()
        {
            _api.Sessions.ClearSession();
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
            EndServerSessions(account);

            var info = _api.Result(new AccountInfoRequest<AccountInfoResponse>());
            Assert.Equal(YmResultCode.Success, info.ResultCode);
            Assert.Equal("42", info.Sum.Split(',')[0]);
        }

        private static void EndServerSessions(Stubs.Servers.Wallet.Account account)
        {
            lock (ApiClient.Wallet.Sync)
                foreach (var key in ApiClient.Wallet.Sessions.Where(s => s.Value == account.Login).Select(s => s.Key).ToList())
                    ApiClient.Wallet.Sessions.Remove(key);
        }

        [Fact]
        public void FailedReloginReachesTheWaitingRequest()
        {
            var account = ApiClient.NewAccount(42m);
            _api.Login(account, true);
            lock (ApiClient.Wallet.Sync)
                account.Password = "changed-elsewhere";
            EndServerSessions(account);

            var args = _api.Perform(new AccountInfoRequest<AccountInfoResponse>());
            Assert.Null(args.Result);
            Assert.Equal("password-invalid", Assert.IsType<PassportAuthorizationError>(args.Error).Status);
        }

        [Fact]
        public void ReloginUsesTheLastRememberedPassword()
        {
            var account = ApiClient.NewAccount(42m);
            _api.Login(account, true);
            lock (ApiClient.Wallet.Sync)
                account.Password = "new-password";
            Assert.Equal("ok", _api.Login(account.Login, "new-password", true).Status);
            EndServerSessions(account);

            Assert.Equal(YmResultCode.Success, _api.Result(new AccountInfoRequest<AccountInfoResponse>()).ResultCode);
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
