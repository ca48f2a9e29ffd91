using System;
using System.Linq;
using System.Windows.Controls;
using Security.Tests.Api;
using Yandex.Money.API.DTO;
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
        public void LastUpdateTimeOfACategoryIsThatOfItsOwnShops()
        {
            var storage = IocSingleton<MoneyIocInitializer>.Resolve<IStorageManager>();
            lock (storage)
            {
                storage.SaveShops(new[]
                {
                    new Shop { Scid = 9101, ShopName = "Старый", Category1 = "41", LastUpdateTime = "2013-01-01 10:00:00" },
                    new Shop { Scid = 9102, ShopName = "Новый", Category2 = "42", LastUpdateTime = "2013-02-01 10:00:00" }
                });

                Assert.Equal(new DateTime(2013, 1, 1, 10, 0, 0), storage.GetLastUpdateTimeByShopsCategoryId(41));
                Assert.Null(storage.GetLastUpdateTimeByShopsCategoryId(43));
            }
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
