/*
 * Page navigation contract used by view models. There is one method per destination page, each
 * taking the data that page needs, such as operation details with an OperationType, a shop list
 * with its category, or an XFormWrapper with a shop name. Back-stack methods are included too.
 */
using System.Collections.Generic;
using Yandex.Money.API.DTO;
using Yandex.Money.WP.Database;
using Shop = Yandex.Money.API.DTO.Shop;

namespace Yandex.Money.WP.Navigation.Interfaces
{
    public interface INavigationManager
    {
        void NavigateToLogin(bool initialLogin);
        void NavigateToMain();
        void NavigateToDialog();
        void NavigateToPaymentDetails(OperationInfo operationDetails, OperationType operationType);
        void NavigateToSuccess(OperationInfo operationDetails, SuccessInfo successInfo);
        void NavigateToAbout();
        void NavigateToApplications();
        void NavigateToDirectPayment(DirectPaymentParams paymentParams);
        void NavigateToProtectedPayment(OperationInfo operationDetails);
        void NavigateToShops(IList<Shop> shops, ShopsCategory category);
        void NavigateToShopsSearch(ShopsCategory category);
        void NavigateToShop(API.XFormWrapper xFormWrapper, string shopName);
        /// <summary>
        /// The protected-payments count is nullable, so history can be opened without one.
        /// </summary>
        void NavigateToHistory(string accountId, int? protectedPaymentsCount);
        void NavigateToExternalUrl(string externalUri);
        void RemoveBackHistory(int stepCount = 0);
        void GoBack();
    }
}
