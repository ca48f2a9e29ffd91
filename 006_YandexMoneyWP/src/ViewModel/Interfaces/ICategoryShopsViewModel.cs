/*
 * Shop list for one settable category, adding a search command to the shared shop members.
 */
using Yandex.Money.API.DTO;
using Yandex.MVVM;
using Yandex.MVVM.Interfaces;

namespace Yandex.Money.WP.ViewModel.Interfaces
{
    public interface ICategoryShopsViewModel : IShopsViewModel, IViewModelBase
    {
        ShopsCategory Category { get; set; }

        RelayCommand SearchCommand { get; }
    }
}
