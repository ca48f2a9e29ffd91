using System;
using System.Windows;
using Xunit;

namespace Security.Tests.App
{
    /// <summary>App's unhandled-exception path: the message is shown and the app keeps running.</summary>
    [Collection("App")]
    public class UnhandledTests
    {
        [Fact]
        public void AnUnhandledExceptionShowsItsMessageAndTheAppKeepsRunning()
        {
            var phone = LoginTests.Start();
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
