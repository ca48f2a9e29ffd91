using System;
using Microsoft.Phone.Controls;
using Yandex.Controls.Navigation;
using Yandex.Ioc;
using Yandex.Money.API;
using Yandex.Money.WP.Ioc;
using Yandex.Money.WP.View;
using Yandex.Money.WP.ViewModel.Interfaces;

namespace Yandex.Money.WP.Navigation.States
{
    /// <summary>
    /// Состояние страницы реквизитов магазина.
    /// </summary>
    public class ShopState : NavigationState
    {
        /// <summary>
        /// Выполняет получение <see cref="Uri"/> заданного <see cref="NavigationState"/>.
        /// </summary>
        public override Uri Uri
        {
            get { return new Uri("/Shop", UriKind.Relative); }
        }

        /// <summary>
        /// Выполняет инстанцирование заданного <see cref="PhoneApplicationPage"/>.
        /// </summary>
        /// <param name="page">
        /// Объект страницы для инстанцирования
        /// </param>
        /// <param name="activating">в процессе поднятия/деактивации страницы/></param>
        /// <returns>true если инициализация выполнена успешно, в противном случае false</returns>
        public override bool TryInitialize(PhoneApplicationPage page, bool activating)
        {
            // Runs setup only when the page has no data context yet, so a page already set up
            // keeps its view model on return.
            if (page.DataContext == null)
            {
                ShopPage shopPage = page as ShopPage;
                // The page may be of another type; false reports that this state cannot set it up.
                if( shopPage == null)
                {
                    return false;
                }

                IShopViewModel viewModel = IocSingleton<MoneyIocInitializer>.Resolve<IShopViewModel>();
                // The view model is a shared singleton, so these values overwrite whatever the
                // last shop page left.
                viewModel.ShopName = ShopName;
                viewModel.XFormWrapper = XFormWrapper;
                // Unlike LoginState, DataContext is not set here, so the page must set it when
                // given the view model.
                shopPage.ViewModel = viewModel;
            }

            return true;
        }

        public XFormWrapper XFormWrapper { get; set; }

        public string ShopName { get; set; }
    }
}
