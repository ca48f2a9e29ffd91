using System;
using System.IO;
using System.Windows;
using PhoneHost;
using Xunit;
using Yandex.Money.API;

namespace Security.Tests.App
{
    /// <summary>App's unhandled-exception path: the message is shown and the app keeps running.</summary>
    [Collection("App")]
    public class UnhandledTests
    {
        [Fact]
        public void AnUnhandledExceptionShowsItsMessageAndTheAppKeepsRunning()
        {
            new PassportSessionManager(new RealYandexMoneyHostsProvider()).ClearSession();
            var phone = new Phone(TextWriter.Null);
            phone.Launch();
            var page = phone.Page;

            Deployment.Current.Dispatcher.BeginInvoke(() => { throw new InvalidOperationException("no answer from the wallet"); });
            phone.Pump();

            Assert.Contains("message box: no answer from the wallet", phone.Describe());
            Assert.True(phone.IsRunning);
            Assert.Same(page, phone.Page);
            phone.Run("type LoginBox demo");
            Assert.Contains("LoginBox (TextBox): \"demo\"", phone.Describe());
        }
    }
}
