using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using PhoneHost;
using Security.Tests.Api;
using Stubs.Servers;
using Xunit;
using Yandex.Money.API;
using Yandex.Money.WP.View;
using Yandex.Money.WP.View.Dialogs;

namespace Security.Tests.App
{
    /// <summary>Login through the phone host: the login page's boxes and button against the stand-in server.</summary>
    [Collection("App")]
    public class LoginTests
    {
        private static readonly PassportSessionManager Sessions = new PassportSessionManager(new RealYandexMoneyHostsProvider());

        /// <summary>Starts the app with no saved session.</summary>
        internal static Phone Start(StringWriter output = null)
        {
            Sessions.ClearSession();
            var phone = new Phone(output ?? new StringWriter());
            phone.Launch();
            return phone;
        }

        /// <summary>Starts the app and logs in through the login page.</summary>
        internal static Phone LogIn(Wallet.Account account, StringWriter output = null)
        {
            var phone = Start(output);
            phone.Run("type LoginBox " + account.Login);
            phone.Run("type PasswordBox " + account.Password);
            phone.Run("tap login");
            return phone;
        }

        /// <summary>The client saves the session's cookies, or the login and password where cookies can't be saved.</summary>
        internal static bool SessionSaved()
        {
            string login, password;
            return Sessions.TryRestoreSession(new CookieContainer()) || Sessions.TryRestoreSession(out login, out password);
        }

        [Fact]
        public void LoginShowsMainPageWithBalanceAndRemembersSession()
        {
            var account = ApiClient.NewAccount(1234.5m);

            var phone = LogIn(account);

            Assert.IsType<MainPage>(phone.Page);
            Assert.Contains("\"1 234,50 руб.\"", phone.Describe());
            Assert.True(SessionSaved());
        }

        [Fact]
        public void LoginWithoutRememberMeSavesNoSession()
        {
            var account = ApiClient.NewAccount(1m);
            var phone = Start();
            phone.Run("tap RememberMeBox");
            phone.Run("type LoginBox " + account.Login);
            phone.Run("type PasswordBox " + account.Password);
            phone.Run("tap login");

            Assert.IsType<MainPage>(phone.Page);
            Assert.False(SessionSaved());
        }

        [Fact]
        public void WrongPasswordShowsErrorAndStaysOnLoginPage()
        {
            var account = ApiClient.NewAccount(1m);
            var output = new StringWriter();

            var phone = LogIn(new Wallet.Account { Login = account.Login, Password = "wrong" }, output);

            Assert.IsType<LoginPage>(phone.Page);
            Assert.Contains("message box: Ошибка авторизации: Неверный пароль", output.ToString());
        }

        [Fact]
        public void EmptyLoginKeepsLoginButtonDisabled()
        {
            var phone = Start();
            Assert.Contains("app bar: login [disabled]", phone.Describe());
            phone.Run("type LoginBox ");
            phone.Run("type PasswordBox secret");

            Assert.Contains("app bar: login [disabled]", phone.Describe());
        }

        [Fact]
        public void CaptchaAfterRepeatedWrongPasswordsThenAnsweredSignsIn()
        {
            var account = ApiClient.NewAccount(7m);
            var wrong = new Wallet.Account { Login = account.Login, Password = "wrong" };
            var phone = LogIn(wrong);
            phone.Run("tap login");
            phone.Run("tap login");
            Assert.IsType<DialogPage>(phone.Page);

            var output = new StringWriter();
            phone = LogIn(account, output);
            Assert.IsType<DialogPage>(phone.Page);
            // The digits are read off the printed picture: the captcha whose drawing it is.
            var picture = File.ReadAllBytes(Regex.Match(output.ToString(), @"CaptchaImage \(Image\): (\S+)").Groups[1].Value);
            lock (ApiClient.Wallet.Sync)
                phone.Run("type CaptchaAnswerBox " + ApiClient.Wallet.Captchas.Values.First(digits => DigitsImage.Jpeg(digits).SequenceEqual(picture)));
            phone.Run("tap ок");

            Assert.IsType<MainPage>(phone.Page);
        }

        [Fact]
        public void DismissedCaptchaLeavesTheLoginPageReadyToTryAgain()
        {
            var account = ApiClient.NewAccount(7m);
            var phone = LogIn(new Wallet.Account { Login = account.Login, Password = "wrong" });
            phone.Run("tap login");
            phone.Run("tap login");
            Assert.IsType<DialogPage>(phone.Page);

            phone.Run("tap отмена");

            Assert.IsType<LoginPage>(phone.Page);
            Assert.Equal(System.Windows.Visibility.Collapsed, phone.Find("ProgressScreen").Visibility);
        }
    }
}
