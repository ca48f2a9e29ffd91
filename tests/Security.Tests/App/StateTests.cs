using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using PhoneHost;
using Security.Tests.Api;
using Xunit;
using Yandex.Controls.Navigation;
using Yandex.Ioc;
using Yandex.Money.API;
using Yandex.Money.WP.Ioc;
using Yandex.Money.WP.Navigation.States;
using Yandex.Money.WP.View;
using Yandex.Money.WP.ViewModel;
using Yandex.Serialization.Interfaces;

namespace Security.Tests.App
{
    /// <summary>Saving the navigation states when the phone sends the app away, and coming back to them in a new process.</summary>
    [Collection("App")]
    public class StateTests
    {
        [Fact]
        public void DeactivateThenActivateShowsTheHistoryPageOfTheAccountAgainInANewApp()
        {
            new PassportSessionManager(new RealYandexMoneyHostsProvider()).ClearSession();
            var account = ApiClient.NewAccount(300m);
            var output = new StringWriter();
            var phone = new Phone(output);
            phone.Launch();
            phone.Run("type LoginBox " + account.Login);
            phone.Run("type PasswordBox " + account.Password);
            phone.Run("tap login");
            phone.Run("tap history");
            Assert.IsType<HistoryPage>(phone.Page);
            var before = phone.App;
            // The other tests go on in the app's first container (its view models keep what they loaded): put it back after.
            var container = typeof(IocSingleton<MoneyIocInitializer>).GetField("_container", BindingFlags.NonPublic | BindingFlags.Static);
            var first = container.GetValue(null);
            try
            {
                phone.Run("deactivate");
                phone.Run("activate");

                Assert.NotSame(before, phone.App);
                Assert.NotSame(first, container.GetValue(null));
                var page = Assert.IsType<HistoryPage>(phone.Page);
                Assert.Equal(account.Number, ((HistoryViewModel)page.DataContext).AccountId.Replace(" ", ""));
                Assert.DoesNotContain("error:", output.ToString());
            }
            finally
            {
                container.SetValue(null, first);
            }
        }

        [Fact]
        public void StatesAreWrittenProtectedAndReadBack()
        {
            var serializer = IocSingleton<MoneyIocInitializer>.Resolve<IGenericXmlSerializer<NavigationState[]>>();
            var stream = new MemoryStream();

            serializer.Serialize(new NavigationState[] { new MainState(), new HistoryState { AccountId = "410019876543210", ProtectedPaymentsCount = 3 } }, stream);

            Assert.DoesNotContain("410019876543210", Encoding.UTF8.GetString(stream.ToArray()));
            stream.Position = 0;
            var states = serializer.Deserialize(stream);
            Assert.IsType<MainState>(states[0]);
            var history = Assert.IsType<HistoryState>(states.Single(s => s is HistoryState));
            Assert.Equal("410019876543210", history.AccountId);
            Assert.Equal(3, history.ProtectedPaymentsCount);
        }
    }
}
