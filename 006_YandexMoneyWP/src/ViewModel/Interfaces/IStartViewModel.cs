/*
 * Start screen contract exposing one command that tries to restore a session.
 */
using Yandex.MVVM.Interfaces;
using Yandex.MVVM;
using Yandex.Money.WP.Navigation.Interfaces;

namespace Yandex.Money.WP.ViewModel.Interfaces
{
    public interface IStartViewModel : IViewModelBase
    {
        RelayCommand TryRestoreSessionCommand { get; }
    }
}
