using System.IO;
using PhoneHost;
using Security.Tests.Api;
using Xunit;
using Yandex.Money.API;
using Yandex.Money.WP.View;

namespace Security.Tests.App
{
    /// <summary>The about page and the applications page it opens.</summary>
    [Collection("App")]
    public class AboutTests
    {
        [Fact]
        public void AboutPageShowsTheVersionOfTheAppManifest()
        {
            var account = ApiClient.NewAccount(10m);
            var sessions = new PassportSessionManager(new RealYandexMoneyHostsProvider());
            sessions.ClearSession();
            sessions.SaveSession(account.Login, account.Password);
            var phone = new Phone(TextWriter.Null);
            phone.Launch();

            phone.Run("tap about");

            Assert.IsType<AboutPage>(phone.Page);
            Assert.Contains("VersionText (TextBlock): \"1.0.0.0\"", phone.Describe());
            phone.Run("tap ApplicationsButton");
            Assert.IsType<PhoneApp1.ApplicationsPage>(phone.Page);
        }
    }
}
