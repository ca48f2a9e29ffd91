// Stand-in for the sign-in (passport) host: embedded sign-in with captcha after repeated wrong passwords.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Stubs.Servers
{
    public sealed class PassportService : IStandInService
    {
        private readonly Wallet _wallet;

        public PassportService(StandInServer server)
        {
            _wallet = server.Wallet;
        }

        public IEnumerable<string> Hosts
        {
            get { return new[] { "passport.yandex.ru" }; }
        }

        public async Task HandleAsync(HttpContext context)
        {
            var request = context.Request;
            if (request.Path == "/captcha")
            {
                string answer;
                lock (_wallet.Sync)
                    _wallet.Captchas.TryGetValue(request.Query["key"].ToString(), out answer);
                await WalletXml.WriteImage(context, answer == null ? null : DigitsImage.Jpeg(answer), "image/jpeg");
                return;
            }
            if (request.Path != "/passport" || request.Query["mode"] != "embeddedauth" || !request.HasFormContentType)
            {
                context.Response.StatusCode = 404;
                return;
            }
            var form = await request.ReadFormAsync();
            var retpath = form["retpath"].ToString();
            if (string.IsNullOrEmpty(retpath))
                retpath = "https://passport.yandex.ru/passport?mode=embeddedauth";
            string status, extra = "";
            lock (_wallet.Sync)
                status = SignIn(context, form["login"], form["password"], form["idkey"], form["captcha_answer"], form["twoweeks"] == "yes", ref extra);
            context.Response.StatusCode = 302;
            context.Response.Headers["Location"] = retpath + "&status=" + status + extra;
        }

        private string SignIn(HttpContext context, string login, string password, string idKey, string captchaAnswer, bool twoWeeks, ref string extra)
        {
            if (string.IsNullOrEmpty(login))
                return "login-empty";
            if (string.IsNullOrEmpty(password))
                return "password-empty";
            var account = _wallet.Accounts.FirstOrDefault(a => string.Equals(a.Login, login.Trim(), StringComparison.OrdinalIgnoreCase));
            if (account == null)
                return "account-not-found";
            if (account.FailedLogins >= _wallet.FailedLoginsBeforeCaptcha)
            {
                string expected;
                bool answered = !string.IsNullOrEmpty(idKey) && _wallet.Captchas.TryGetValue(idKey, out expected) && expected == captchaAnswer;
                if (!string.IsNullOrEmpty(idKey))
                    _wallet.Captchas.Remove(idKey);
                if (!answered)
                    return Captcha(string.IsNullOrEmpty(idKey) ? "captcha-required" : "captcha-invalid", ref extra);
            }
            if (account.Password != password)
            {
                account.FailedLogins++;
                return account.FailedLogins >= _wallet.FailedLoginsBeforeCaptcha ? Captcha("captcha-required", ref extra) : "password-invalid";
            }
            account.FailedLogins = 0;
            var expires = twoWeeks ? DateTimeOffset.Now.AddDays(14) : (DateTimeOffset?)null;
            var session = _wallet.NewKey();
            _wallet.Sessions[session] = account.Login;
            SetCookie(context, "Session_id", session, expires);
            if (account.PaymentsAuthorized)
            {
                var secure = _wallet.NewKey();
                _wallet.PaymentSessions[secure] = account.Login;
                SetCookie(context, "Secure_session_id", secure, expires);
            }
            return "ok";
        }

        private string Captcha(string status, ref string extra)
        {
            var key = _wallet.NewKey();
            _wallet.Captchas[key] = _wallet.NewDigits(5);
            extra = "&idkey=" + key + "&captcha_url=" + Uri.EscapeDataString("https://passport.yandex.ru/captcha?key=" + key);
            return status;
        }

        internal static void SetCookie(HttpContext context, string name, string value, DateTimeOffset? expires)
        {
            context.Response.Cookies.Append(name, value, new CookieOptions { Domain = ".yandex.ru", Path = "/", Secure = true, HttpOnly = true, Expires = expires });
        }
    }
}
