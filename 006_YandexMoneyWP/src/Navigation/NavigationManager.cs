/*
 * Turns the app's navigation requests into page state objects and passes them to the injected
 * navigation service. Each NavigateTo method builds one state object, copies its arguments onto it
 * and calls Navigate. External URLs go to the phone's web browser task instead, and errors from
 * showing it are logged rather than thrown. The back-stack helpers check CanGoBack first, so they
 * do nothing once the history is empty.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Microsoft.Phone.Tasks;
using Yandex.Common;
using Yandex.Controls.Navigation;
using Yandex.Money.API;
using Yandex.Money.API.DTO;
using Yandex.Money.WP.Database;
using Shop = Yandex.Money.API.DTO.Shop;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.Navigation.States;

namespace Yandex.Money.WP.Navigation
{
    public class NavigationManager : INavigationManager
    {
        /// <summary>
        /// All navigation goes through this service; the manager keeps no other state.
        /// </summary>
        private readonly INavigationService _navigationService;

        public NavigationManager([NotNull] INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void NavigateToLogin(bool initialLogin)
        {
            // The flag is passed through unchanged as IsInitialLogin on the login page state.
            _navigationService.Navigate(new LoginState { IsInitialLogin = initialLogin });
        }

        public void NavigateToMain()
        {
            _navigationService.Navigate(new MainState());
        }

        public void NavigateToDialog()
        {
            _navigationService.Navigate(new DialogState());
        }

        public void NavigateToPaymentDetails(OperationInfo operationDetails, OperationType operationType)
        {
            _navigationService.Navigate(new PaymentDetailsState
            {
                OperationDetails = operationDetails,
                OperationType = operationType
            });
        }

        public void NavigateToSuccess(OperationInfo operationDetails, SuccessInfo successInfo)
        {
            _navigationService.Navigate(new PaymentSuccessState
            {
                OperationDetails = operationDetails,
                SuccessInfo = successInfo
            });
        }

        public void NavigateToAbout()
        {
            _navigationService.Navigate(new AboutState());
        }

        public void NavigateToApplications()
        {
            _navigationService.Navigate(new ApplicationsState());
        }

        public void NavigateToDirectPayment(DirectPaymentParams paymentParams)
        {
            _navigationService.Navigate(new DirectPaymentState
            {
                PaymentParams = paymentParams
            });
        }

        public void NavigateToProtectedPayment(OperationInfo operationDetails)
        {
            _navigationService.Navigate(new ProtectedPaymentState
            {
                OperationDetails = operationDetails
            });
        }

        public void NavigateToShops(IList<Shop> shops, ShopsCategory category)
        {
            _navigationService.Navigate(new ShopsState
            {
                Shops = shops,
                Category = category
            });
        }

        public void NavigateToShopsSearch(ShopsCategory category)
        {
            _navigationService.Navigate(new ShopsSearchState
            {
                Category = category
            });
        }

        public void NavigateToShop(XFormWrapper xFormWrapper, string shopName)
        {
            _navigationService.Navigate(new ShopState
            {
                XFormWrapper = xFormWrapper,
                ShopName = shopName
            });
        }

        /// <summary>
        /// A null protectedPaymentsCount is passed on as null; the manager does not check or
        /// replace it.
        /// </summary>
        public void NavigateToHistory(string accountId, int? protectedPaymentsCount)
        {
            _navigationService.Navigate(new HistoryState
            {
                AccountId = accountId,
                ProtectedPaymentsCount = protectedPaymentsCount
            });
        }

        public void NavigateToExternalUrl(string externalUri)
        {
            // The Uri is built outside the try block, so a string that Uri cannot parse throws to
            // the caller. Only exceptions from Show are caught and logged.
            WebBrowserTask task = new WebBrowserTask
            {
                Uri = new Uri(externalUri)
            };
            try
            {
                task.Show();
            }
            catch (Exception exc)
            {
                Logger.TrackException(exc);
            }
        }

        /// <summary>
        /// A stepCount of 0 clears the whole back stack. A positive value removes at most that many
        /// entries, for example 2 entries out of 5, or just 1 if only one exists. A negative value
        /// removes nothing, because count &lt; stepCount is false from the start.
        /// </summary>
        public void RemoveBackHistory(int stepCount = 0)
        {
            int count = 0;
            while (_navigationService.CanGoBack && (stepCount == 0 || count < stepCount))
            {
                _navigationService.RemoveBackEntry();
                count++;
            }
        }

        public void GoBack()
        {
            // When there is no back entry the call is silently ignored instead of reaching the
            // service.
            if(_navigationService.CanGoBack)
                _navigationService.GoBack();
        }
    }
}
