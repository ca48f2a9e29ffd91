using System;
using System.Windows.Threading;
using Stubs.Servers;
using Xunit;
using Yandex.Money.API;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Methods;
using Yandex.Money.API.Net;

namespace Security.Tests.Api
{
    [CollectionDefinition("Api", DisableParallelization = true)]
    public class ApiCollection
    {
    }

    /// <summary>
    /// The API client as the app builds it, pointed at the shared stand-in server; the UI queue is run until each
    /// answer has come back.
    /// </summary>
    public sealed class ApiClient
    {
        public static readonly StandInServer Server = StandInServer.Shared;
        public readonly YandexMoneyClient Client;
        public readonly PassportSessionManager Sessions;

        public ApiClient(IYandexMoneyHostsProvider hosts = null)
        {
            Server.UseAsProxy();
            hosts = hosts ?? new RealYandexMoneyHostsProvider();
            Sessions = new PassportSessionManager(hosts);
            Client = new YandexMoneyClient(hosts, new HttpWebRequestPostWebClientFactory(), new HttpWebRequestPostWebClientFactory(), Sessions);
        }

        public static Wallet Wallet
        {
            get { return Server.Wallet; }
        }

        /// <summary>A fresh account with its own number, so tests don't share balances.</summary>
        public static Wallet.Account NewAccount(decimal balance)
        {
            lock (Wallet.Sync)
            {
                var id = Wallet.NextId();
                var account = Wallet.AddAccount("user" + id, "password" + id, "41001" + id.ToString("D9"), balance, "user" + id + "@example.org");
                account.PaymentPassword = "pay" + id;
                return account;
            }
        }

        public PassportAuthorizationError Login(string login, string password, bool remember = false, PassportAuthorizationError previous = null, string captcha = "")
        {
            PassportAuthorizationError result = null;
            LoginCompletedHandler handler = (s, e) => result = e;
            Client.LoginCompleted += handler;
            Client.LoginAsync(login, password, previous, captcha, remember);
            Pump(() => result != null);
            Client.LoginCompleted -= handler;
            return result;
        }

        public PassportAuthorizationError Login(Wallet.Account account, bool remember = false)
        {
            return Login(account.Login, account.Password, remember);
        }

        public YmRequestCompletedEventArgs Perform<T>(YmRequest<T> request) where T : YmResponse, new()
        {
            YmRequestCompletedEventArgs result = null;
            request.CallBackHandler = (s, e) => result = e;
            Client.PerformRequest(request);
            Pump(() => result != null);
            Assert.NotNull(result);
            return result;
        }

        public T Result<T>(YmRequest<T> request) where T : YmResponse, new()
        {
            var args = Perform(request);
            Assert.Null(args.Error);
            return (T)args.Result;
        }

        private static void Pump(Func<bool> done)
        {
            Dispatcher.RunPending(TimeSpan.FromMilliseconds(20), TimeSpan.FromSeconds(30), () => !done());
        }
    }
}
