using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Security.Tests.Api;
using Xunit;
using Yandex.Controls.Navigation;
using Yandex.Ioc;
using Yandex.Money.WP.Ioc;
using Yandex.Money.WP.Navigation.States;
using Yandex.Money.WP.View;
using Yandex.Money.WP.View.Payments;
using Yandex.Money.WP.ViewModel;
using Yandex.Serialization.Interfaces;

namespace Security.Tests.App
{
    /// <summary>Saving the navigation states when the phone sends the app away, and coming back to them in a new process.</summary>
    [Collection("App")]
    public class StateTests : IDisposable
    {
        // Activating makes the app a new container; the other tests go on in the first one (its view models keep what
        // they loaded), so it is put back after each test.
        private static readonly FieldInfo Container = typeof(IocSingleton<MoneyIocInitializer>).GetField("_container", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly object _firstContainer = Container.GetValue(null);
        private readonly StringWriter _output = new StringWriter();

        public void Dispose()
        {
            Container.SetValue(null, _firstContainer);
        }

        [Fact]
        public void DeactivateThenActivateShowsTheHistoryPageOfTheAccountAgainInANewApp()
        {
            var account = ApiClient.NewAccount(300m);
            var phone = LoginTests.LogIn(account, _output);
            phone.Run("tap history");
            Assert.IsType<HistoryPage>(phone.Page);
            var before = phone.App;

            phone.Run("deactivate");
            phone.Run("activate");

            Assert.NotSame(before, phone.App);
            Assert.NotSame(_firstContainer, Container.GetValue(null));
            var page = Assert.IsType<HistoryPage>(phone.Page);
            Assert.Equal(account.Number, ((HistoryViewModel)page.DataContext).AccountId.Replace(" ", ""));
            Assert.DoesNotContain("error:", _output.ToString());
            phone.Run("back");
            Assert.IsType<MainPage>(phone.Page);
            Assert.Contains("300,00", phone.Describe());
        }

        [Fact]
        public void PickerPageTakesNoStateSoThePageUnderItIsTheOneRestored()
        {
            var phone = LoginTests.LogIn(ApiClient.NewAccount(300m), _output);
            phone.Run("tap transfer");
            phone.Run("tap ProtectionCodeSwitch");
            phone.Run("tap ProtectionCodePeriodPicker");
            phone.Run("back");
            Assert.IsType<DirectPaymentPage>(phone.Page);

            phone.Run("deactivate");
            phone.Run("activate");

            Assert.IsType<DirectPaymentPage>(phone.Page);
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
