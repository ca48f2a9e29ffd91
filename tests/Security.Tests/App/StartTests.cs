using System.IO;
using PhoneHost;
using Security.Tests.Api;
using Xunit;
using Yandex.Money.API;
using Yandex.Money.WP.View;

namespace Security.Tests.App
{
    /// <summary>App tests share the app's statics and the saved session, so they run alone.</summary>
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection
    {
    }

    /// <summary>The app's start, through the phone host as the phone runs it.</summary>
    [Collection("App")]
    public class StartTests
    {
        private readonly PassportSessionManager _sessions = new PassportSessionManager(new RealYandexMoneyHostsProvider());

        [Fact]
        public void StartShowsStartPageThenLoginPageWithoutSavedSession()
        {
            _sessions.ClearSession();
            var output = new StringWriter();
            var phone = new Phone(output);

            phone.Launch();

            var shown = output.ToString();
            Assert.Contains("-> StartPage", shown);
            Assert.True(shown.IndexOf("-> StartPage") < shown.IndexOf("-> LoginPage"), shown);
            Assert.IsType<LoginPage>(phone.Page);
            Assert.NotNull(phone.Find("LoginBox"));
        }

        [Fact]
        public void StartWithRememberedLoginSignsInAgainAndShowsMainPage()
        {
            var account = ApiClient.NewAccount(10m);
            _sessions.ClearSession();
            _sessions.SaveSession(account.Login, account.Password);
            var phone = new Phone(TextWriter.Null);

            phone.Launch();

            Assert.IsType<MainPage>(phone.Page);
        }
    }
}
