using Yandex.Money.WP.ViewModel.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
    public interface IDepositionOperationsViewModel : IHistoryOperationsViewModel
    {
    }
}
