using System;
using Microsoft.Phone.Controls;
using Yandex.Controls.Navigation;
using Yandex.Ioc;
using Yandex.Money.WP.Ioc;
using Yandex.Money.WP.View;
using Yandex.Money.WP.ViewModel.Interfaces;

namespace Yandex.Money.WP.Navigation.States
{
    /// <summary>
    /// Состояние страницы аутентификации.
    /// </summary>
    public class LoginState : NavigationState
    {
        /// <summary>
        /// Выполняет получение <see cref="Uri"/> заданного <see cref="NavigationState"/>.
        /// </summary>
        public override Uri Uri
        {
            get
            {
                return new Uri("/View/LoginPage.xaml", UriKind.Relative);
            }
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
            if (page.DataContext == null)
            {
                // A direct cast: a page of any other type throws InvalidCastException instead of
                // returning false.
                LoginPage loginPage = (LoginPage)page;
                ILoginViewModel viewModel = IocSingleton<MoneyIocInitializer>.Resolve<ILoginViewModel>();
                // The singleton view model takes this flag each time a new page is set up,
                // replacing the last value.
                viewModel.IsInitialLogin = IsInitialLogin;
                loginPage.ViewModel = viewModel;
                // Setting DataContext marks the page as set up, so later calls skip this block.
                loginPage.DataContext = viewModel;
            }
            return true;
        }

        /// <summary>
        /// Получает или устанавливает значение, обозначающее, выполняется ли авторизация при первом запуске приложения.
        /// </summary>
        public bool IsInitialLogin { get; set; }
    }
}
