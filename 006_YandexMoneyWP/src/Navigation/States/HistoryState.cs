/*
 * Builds the history page's view model when navigation reaches it. TryInitialize accepts only a
 * HistoryPage. On a page with no DataContext yet, it resolves an IHistoryViewModel from the
 * container, copies ProtectedPaymentsCount and AccountId into it, and sets it as both ViewModel
 * and DataContext.
 */
namespace Yandex.Money.WP.Navigation.States
{
  using System;
  using Ioc;
  using Microsoft.Phone.Controls;
  using View;
  using Yandex.Controls.Navigation;
  using Yandex.Ioc;
  using Yandex.Money.WP.ViewModel;

  public class HistoryState : NavigationState
  {
    public override Uri Uri
    {
      get { return new Uri("/History", UriKind.Relative); }
    }

    public int? ProtectedPaymentsCount { get; set; }

    public string AccountId { get; set; }

    public override bool TryInitialize(PhoneApplicationPage page, bool activating)
    {
      var historyPage = page as HistoryPage;
      if (historyPage == null)
        return false;
      // When the page already has a DataContext, the properties set on this state are ignored and
      // the existing view model is kept.
      if (historyPage.DataContext == null)
      {
        var vm = IocSingleton<MoneyIocInitializer>.Resolve<IHistoryViewModel>();
        if (ProtectedPaymentsCount != null)
        {
          vm.ProtectedPaymentsCount = ProtectedPaymentsCount.Value;
          vm.Incomings.SetProtectedPaymentsCount(ProtectedPaymentsCount.Value);
        }
        vm.AccountId = AccountId;
        historyPage.ViewModel = vm;
        historyPage.DataContext = vm;
      }
      return true;
    }
  }
}
