using System.Linq;
using System.Windows.Controls;
using Security.Tests.Api;
using Xunit;
using Yandex.Ioc;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.Money.WP.Ioc;
using Yandex.Money.WP.View;

namespace Security.Tests.App
{
    /// <summary>Shop categories, a category's shops and the shop search, from the main page through the phone host.</summary>
    [Collection("App")]
    public class ShopTests
    {
        [Fact]
        public void CategoryShowsItsShopsAndAllCategoriesAreSavedInTheBackground()
        {
            var phone = PaymentTests.LogIn(ApiClient.NewAccount(10m));

            phone.Run("tap CategoriesList 0");

            Assert.IsType<ShopsPage>(phone.Page);
            Assert.Equal("Мобильная связь", ((TextBlock)phone.Find("CategoryTitle")).Text);
            Assert.Equal(2, ((ListBox)phone.Find("ShopsList")).Items.Count);
            var storage = IocSingleton<MoneyIocInitializer>.Resolve<IStorageManager>();
            Assert.Equal("Игровая карта", storage.GetShopsByCategoryId(3).Single().ShopName);
        }

        [Fact]
        public void SearchFindsShopsByTypedTextAndOpensTheShopForm()
        {
            var phone = PaymentTests.LogIn(ApiClient.NewAccount(10m));
            phone.Run("tap CategoriesList 0");
            phone.Run("tap search");

            phone.Run("type SearchStringBox другой");
            phone.Run("key SearchStringBox Enter");
            phone.Run("tap ShopsList 0");

            Assert.IsType<ShopPage>(phone.Page);
            Assert.Equal("Другой оператор", ((TextBlock)phone.Find("PageTitle")).Text);
            Assert.IsType<TextBox>(phone.Find("PhoneNumber"));
        }
    }
}
