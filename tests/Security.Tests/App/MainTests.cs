using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Tasks;
using Security.Tests.Api;
using Xunit;
using Yandex.Money.WP.View;

namespace Security.Tests.App
{
    /// <summary>The main page's jobs, from the app's start through the phone host.</summary>
    [Collection("App")]
    public class MainTests
    {
        [Fact]
        public void CopyAccountNumberPutsNumberWithoutSpacesOnClipboard()
        {
            var account = ApiClient.NewAccount(1m);
            var phone = LoginTests.LogIn(account);

            phone.Run("tap CopyAccountNumberMenuItem");

            Assert.Equal(account.Number, Clipboard.GetText());
        }

        [Fact]
        public void BrowserLinksOpenWalletPages()
        {
            var phone = LoginTests.LogIn(ApiClient.NewAccount(1m));
            int shown = WebBrowserTask.Shown.Count;

            phone.Run("tap deposit");
            phone.Run("tap help");
            phone.Run("tap IdentifyAccountMenuItem");

            var opened = WebBrowserTask.Shown.Skip(shown).Select(u => u.ToString()).ToList();
            Assert.Equal(new[] { "https://money.yandex.ru/in/", "https://money.yandex.ru/help", "https://money.yandex.ru/security/identification/" }, opened);
        }

        [Fact]
        public void AppBarFollowsPanoramaSection()
        {
            var phone = LoginTests.LogIn(ApiClient.NewAccount(1m));

            phone.Run("tap MainPanorama 1");
            Assert.Contains("app bar: add | refresh", phone.Describe());
            phone.Run("tap MainPanorama 2");
            Assert.Contains("app bar: search", phone.Describe());
            phone.Run("tap MainPanorama 0");
            Assert.Contains("app bar: transfer | history | deposit", phone.Describe());
        }

        [Fact]
        public void ChosenAvatarIsSavedPerAccount()
        {
            var account = ApiClient.NewAccount(1m);
            var phone = LoginTests.LogIn(account);
            var picture = Path.GetTempFileName();
            File.WriteAllBytes(picture, new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 });

            phone.Run("photo " + picture);
            phone.Run("tap AvatarButton");

            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var saved = store.OpenFile("Images\\" + account.Number + ".jpg", FileMode.Open))
                Assert.Equal(7, saved.Length);
        }

        [Fact]
        public void LogoutReturnsToLoginPageAndForgetsSession()
        {
            var phone = LoginTests.LogIn(ApiClient.NewAccount(1m));

            phone.Run("tap exit");

            Assert.IsType<LoginPage>(phone.Page);
            Assert.False(LoginTests.SessionSaved());
        }

        [Fact]
        public void RemovingFavouriteUpdatesServerAndList()
        {
            var account = ApiClient.NewAccount(500m);
            Stubs.Servers.Wallet.Operation operation;
            lock (ApiClient.Wallet.Sync)
                operation = ApiClient.Wallet.AddOperation(account, "shop", 10m, "Любимый магазин", System.DateTime.Now, false, 1);
            operation.Favorite = true;
            var phone = LoginTests.LogIn(account);
            Assert.Contains("[0] 10,00 руб. | Любимый магазин", phone.Describe());

            phone.Run("hold FavoritesList 0");
            phone.Run("tap DeleteFavoriteMenuItem");

            Assert.False(operation.Favorite);
            Assert.DoesNotContain("Любимый магазин", phone.Describe());
        }
    }
}
