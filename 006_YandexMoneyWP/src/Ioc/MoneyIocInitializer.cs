/*
 * Registers the application's services, view models, shop form controls and history lists in the
 * IoC container, each mapped from its interface to an implementation in one fluent chain. Other
 * code gets these objects through IocSingleton<MoneyIocInitializer>, as the navigation states do
 * for the login and shop view models. Most entries pass registerAsSing: true, so each resolve of
 * such an interface returns one shared instance that keeps its state between page visits. The
 * processors, the shop field controls, SuccessValueControl and the three virtual lists are
 * registered without that flag.
 */
using System.Collections.Generic;
using Yandex.Controls.Navigation;
using Yandex.Ioc;
using Yandex.Money.API;
using Yandex.Money.API.BrowserUriProviders;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Net;
using Yandex.Money.WP.Converters;
using Yandex.Money.WP.Database;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.Money.WP.Navigation;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.Serialization;
using Yandex.Money.WP.View;
using Yandex.Money.WP.View.Controls;
using Yandex.Money.WP.View.Controls.Interfaces;
using Yandex.Money.WP.ViewModel;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.MVVM;
using Yandex.Serialization.Interfaces;
using Yandex.Threading;
using Yandex.Threading.Interfaces;

namespace Yandex.Money.WP.Ioc
{
    /// <summary>
    /// Инициализатор контейнера сервисов вьюмоделей и сервисов сетевого взаимодействия.
    /// </summary>
    public class MoneyIocInitializer : IocInitializer
    {
        #region Private

        /// <summary>
        /// Производит инициализацию контейнера.
        /// </summary>
        protected override void Initialize()
        {
            // NavigationState arrays are serialized with the encrypted binary SharpSerializer
            // variant. YandexMoneyClient gets explicit constructor injection: the dictionary keys
            // are its constructor parameter names, and each key gets its own
            // HttpWebRequestPostWebClientFactory instance. The deposition, incoming and outgoing
            // operation view models are singletons, so HistoryViewModel, which takes all three in
            // its constructor, shares those instances with every other consumer.
            Container
                .Register<IUiDispatcher, UiDispatcher>(registerAsSing: true)
                .Register<IGenericXmlSerializer<NavigationState[]>, SharpEncryptedBinarySerializer<NavigationState[]>>(registerAsSing: true)
                .Register<INavigationService, NavigationService>(registerAsSing: true)
                .Register<INavigationManager, NavigationManager>(registerAsSing: true)
                .Register<IYandexMoneyHostsProvider, RealYandexMoneyHostsProvider>(registerAsSing: true)
                .Register<IPassportSessionManager, PassportSessionManager>(registerAsSing: true)
                .Register<IYandexMoneyClient, YandexMoneyClient>(registerAsSing: true,
                                                                 iocMembers: new IIocInjectionMember[]
                                                                     {
                                                                         new IocInjectionConstructor(
                                                                             new Dictionary<string, object>
                                                                                 {
                                                                                     {
                                                                                         "passportPostWebClientFactory",
                                                                                         new HttpWebRequestPostWebClientFactory
                                                                                             ()
                                                                                         },
                                                                                     {
                                                                                         "zenladorPostWebClientFactory",
                                                                                         new HttpWebRequestPostWebClientFactory
                                                                                             ()
                                                                                         }
                                                                                 })
                                                                     })
                .Register<IYandexMoneyBrowserUriProvider, RealYandexMoneyBrowserUriProvider>(registerAsSing: true)
                .Register<IStorageManager, StorageManager>(registerAsSing: true)
                .Register<IStartViewModel, StartViewModel>(registerAsSing: true)
                .Register<ILoginViewModel, LoginViewModel>(registerAsSing: true)
                .Register<IAccountInfoViewModel, AccountInfoViewModel>(registerAsSing: true)
                .Register<IMainViewModel, MainViewModel>(registerAsSing: true)
                .Register<IPaymentDetailsViewModel, PaymentDetailsViewModel>(registerAsSing: true)
                .Register<IPaymentProcessor, PaymentProcessor>()
                .Register<IDirectPaymentViewModel, DirectPaymentViewModel>(registerAsSing: true)
                .Register<IProtectedPaymentViewModel, ProtectedPaymentViewModel>(registerAsSing: true)
                .Register<IShopsCategoriesViewModel, ShopsCategoriesViewModel>(registerAsSing: true)
                .Register<ICategoryShopsViewModel, CategoryShopsViewModel>(registerAsSing: true)
                .Register<IShopsSearchViewModel, ShopsSearchViewModel>(registerAsSing: true)
                .Register<IShopViewModel, ShopViewModel>(registerAsSing: true)
                .Register<IShopItemsContainer, ShopItemsContainerControl>()
                .Register<IShopChoiceField, ShopChoiceControl>()
                .Register<IShopInputField, ShopInputControl>()
                .Register<IShopInputCurrencyField, ShopInputCurrencyControl>()
                .Register<IShopLabel, ShopLabelControl>()
                .Register<IShopPhoneNumberField, ShopPhoneNumberControl>()
                .Register<IDepositionsVirtualList, DepositionsList>()
                .Register<IDepositionOperationsViewModel, DepositionOperationsViewModel>(registerAsSing: true)
                .Register<IOutgoingsVirtualList, OutgoingsList>()
                .Register<IOutgoingOperationsViewModel, OutgoingOperationsViewModel>(registerAsSing: true)
                .Register<IIncomingsVirtualList, IncomingsList>()
                .Register<IIncomingOperationsViewModel, IncomingOperationsViewModel>(registerAsSing: true)
                .Register<IHistoryOperationProcessor, HistoryOperationProcessor>()
                .Register<IFavoritesViewModel, FavoritesViewModel>(registerAsSing: true)
                .Register<IHistoryViewModel, HistoryViewModel>(registerAsSing: true)
                .Register<IPaymentSuccessViewModel, PaymentSuccessViewModel>(registerAsSing:true)
                .Register<ISuccessValueControl, SuccessValueControl>();
        }

        #endregion
    }
}
