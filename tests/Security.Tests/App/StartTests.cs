using System.IO;
using Xunit;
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
        [Fact]
        public void StartShowsStartPageThenLoginPageWithoutSavedSession()
        {
            var output = new StringWriter();

            var phone = LoginTests.Start(output);

            var shown = output.ToString();
            Assert.Contains("-> StartPage", shown);
            Assert.True(shown.IndexOf("-> StartPage") < shown.IndexOf("-> LoginPage"), shown);
            Assert.IsType<LoginPage>(phone.Page);
            Assert.NotNull(phone.Find("LoginBox"));
        }
    }
}
