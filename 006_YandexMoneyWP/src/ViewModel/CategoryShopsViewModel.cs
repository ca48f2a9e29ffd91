/*
 * Shop list view model for one category: it adds a Category set from outside and a search command
 * that navigates to the shops search for that category. The command is created once on first
 * access and reads Category each time it runs, so later changes to Category are still used.
 */
namespace Yandex.Money.WP.ViewModel
{
    using JetBrains.Annotations;

    using Yandex.Money.API.DTO;
    using Yandex.Money.API.Interfaces;
    using Yandex.Money.WP.Navigation.Interfaces;
    using Yandex.Money.WP.ViewModel.Interfaces;
    using Yandex.MVVM;
    using Yandex.Threading.Interfaces;

    public class CategoryShopsViewModel : ShopsViewModel, ICategoryShopsViewModel
    {
        private readonly INavigationManager _navigationManager;

        private RelayCommand _searchCommand;

        public CategoryShopsViewModel([NotNull] IUiDispatcher uiDispatcher, [NotNull] INavigationManager navigationManager, [NotNull] IYandexMoneyClient yandexMoneyClient)
            : base(uiDispatcher, navigationManager, yandexMoneyClient)
        {
            _navigationManager = navigationManager;
        }

        public ShopsCategory Category { get; set; }

        public RelayCommand SearchCommand
        {
            get
            {
                return _searchCommand ?? (_searchCommand = new RelayCommand(() => _navigationManager.NavigateToShopsSearch(Category)));
            }
        }
    }
}
