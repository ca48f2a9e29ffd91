/*
 * Runs as a scheduled background agent that reads the account balance and shows it on the back of
 * the app's first active tile. OnInvoke builds a client and restores the saved session, either
 * continuing at once or logging in again. Both paths meet in ClientLoginCompleted, which requests
 * account info. The response handler updates the tile and calls NotifyComplete. The _client field
 * carries the client across these asynchronous callbacks, and failures end the run through Abort.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Linq;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Yandex.Money.API;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Net;
using Yandex.Money.API.Methods;
using Yandex.Money.API.Methods.Account;

namespace Yandex.Money.TileAgent
{
    public class TileUpdateAgent : ScheduledTaskAgent
    {
        /// <summary>
        /// Static and volatile, so the unhandled-exception hook is attached only once per process,
        /// however many agent instances are created.
        /// </summary>
        private static volatile bool _classInitialized;

        public TileUpdateAgent()
        {
            if (!_classInitialized)
            {
                _classInitialized = true;
                // The subscription is posted to the UI dispatcher, so it happens after the
                // constructor returns rather than inside it.
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    Application.Current.UnhandledException += TileUpdateAgent_UnhandledException;
                });
            }
        }

        /// <summary>
        /// Only breaks into an attached debugger and does not mark the exception handled.
        /// </summary>
        private void TileUpdateAgent_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        private ScheduledTask _task;
        private IYandexMoneyClient _client;

        protected override void OnInvoke(ScheduledTask task)
        {
            try
            {
                _task = task;
                // The client is made as the app makes it, so it finds the session the app saved.
                var hostsProvider = new RealYandexMoneyHostsProvider();
                _client = new YandexMoneyClient(hostsProvider, new HttpWebRequestPostWebClientFactory(), new HttpWebRequestPostWebClientFactory(), new PassportSessionManager(hostsProvider));
                // Subscribed before any login starts, so the completion of LoginAsync below always
                // reaches the handler.
                _client.LoginCompleted += ClientLoginCompleted;
                string login, password;
                // Any result other than Restored or ReloginRequired aborts the run.
                switch (_client.TryRestoreSession(out login, out password))
                {
                    case SessionRestorationResult.Restored:
                        // A restored session skips login and calls the handler directly with a
                        // null error, so both paths continue the same way.
                        ClientLoginCompleted(_client, null);
                        break;
                    case SessionRestorationResult.ReloginRequired:
                        _client.LoginAsync(login, password, null, null, false);
                        break;
                    default:
                        Abort();
                        break;
                }
            }
            catch (Exception)
            {
                Abort();
            }

        }

        private void ClientLoginCompleted(object sender, PassportAuthorizationError error)
        {
            // A login that went through still reports its status as an error with status "ok".
            if (error != null && error.Status != "ok")
            {
                Abort();
                return;
            }
            _client.PerformRequest(new AccountInfoRequest<AccountInfoResponse> { CallBackHandler = AccountInfoResponseHandler });
        }

        private void AccountInfoResponseHandler(object sender, YmRequestCompletedEventArgs args)
        {
            try
            {
                if (args == null || args.Error != null)
                {
                    Abort();
                    return;
                }

                var accountInfoResponse = args.Result as AccountInfoResponse;
                if (accountInfoResponse == null)
                {
                    return;
                }

                // First throws when there are no active tiles, and the catch below turns that into
                // Abort.
                var shellTile = ShellTile.ActiveTiles.First();
                if (shellTile != null)
                {
                    var oTileData = new StandardTileData
                    {
                        BackBackgroundImage = new Uri("Resources\\Images\\TileBack.PNG", UriKind.Relative),
                        BackTitle = "Яндекс.Деньги",
                        BackContent = accountInfoResponse.Sum
                    };
                    shellTile.Update(oTileData);
                }

                // Tells the scheduler this run finished successfully.
                NotifyComplete();
            }
            catch (Exception)
            {
                Abort();
            }
        }
    }
}
