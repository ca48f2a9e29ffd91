/*
 * Chooses the first screen at start-up. The command asks the client to restore the saved session.
 * A restored session goes to the main page and a failed restoration goes to the login page.
 * Otherwise the command logs in again with the returned login and password, and routes on that
 * login's outcome.
 */
namespace Yandex.Money.WP.ViewModel
{
  using API;
  using API.Interfaces;
  using JetBrains.Annotations;
  using MVVM;
  using Navigation.Interfaces;
  using Threading.Interfaces;
  using Yandex.Money.WP.ViewModel.Interfaces;

  public class StartViewModel : YandexMoneyViewModelBase, IStartViewModel
  {
    private readonly IYandexMoneyClient _yandexMoneyClient;

    private RelayCommand _tryRestoreSessionCommand;

    public StartViewModel([NotNull] IUiDispatcher uiDispatcher, [NotNull] IYandexMoneyClient yandexMoneyClient, [NotNull] INavigationManager navigationManager)
      : base(uiDispatcher, navigationManager)
    {
      _yandexMoneyClient = yandexMoneyClient;
    }

    public RelayCommand TryRestoreSessionCommand
    {
      get
      {
        return _tryRestoreSessionCommand
          ?? (_tryRestoreSessionCommand = new RelayCommand(
            () =>
              {
                string login;
                string privatePassword;
                // login and privatePassword are used only in the ReloginRequired case.
                var restoreSessionResult = _yandexMoneyClient.TryRestoreSession(out login, out privatePassword);

                switch (restoreSessionResult)
                {
                  case SessionRestorationResult.RestorationFailed:
                    NavigationManager.NavigateToLogin(true);
                    break;
                  case SessionRestorationResult.ReloginRequired:
                    // The handler is attached before LoginAsync starts. It unsubscribes itself on
                    // completion, so a later login does not trigger this navigation again.
                    _yandexMoneyClient.LoginCompleted += YandexMoneyClientReloginCompleted;
                    _yandexMoneyClient.LoginAsync(login, privatePassword, null, "", true);
                    break;
                  case SessionRestorationResult.Restored:
                    NavigationManager.NavigateToMain();
                    break;
                }

              }
                 ));
      }
    }

    void YandexMoneyClientReloginCompleted(object sender, PassportAuthorizationError error)
    {
      _yandexMoneyClient.LoginCompleted -= YandexMoneyClientReloginCompleted;
      // Any status other than "ok" sends the user back to the login page.
      if (error.Status == "ok")
        NavigationManager.NavigateToMain();
      else
        NavigationManager.NavigateToLogin(true);
    }
  }
}
