using System;
using System.Linq;
using PhoneHost;
using Security.Tests.Api;
using Stubs.Servers;
using Xunit;
using Yandex.Ioc;
using Yandex.Money.API.Methods.Operations;
using Yandex.Money.WP.Database;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.Money.WP.Ioc;
using Yandex.Money.WP.View;
using Yandex.Money.WP.View.Payments;

namespace Security.Tests.App
{
    /// <summary>The history page's jobs through the phone host, and the storage rules its lists rest on.</summary>
    [Collection("App")]
    public class HistoryTests
    {
        private static Wallet.Account AccountWith(int deposits, out Wallet.Operation outgoing, out Wallet.Operation waiting)
        {
            var account = ApiClient.NewAccount(1000m);
            var friend = ApiClient.NewAccount(1000m);
            lock (ApiClient.Wallet.Sync)
            {
                for (int i = 0; i < deposits; i++)
                    ApiClient.Wallet.AddOperation(account, "bank", 10m + i, "Пополнение " + i, DateTime.Now.AddMinutes(-i - 10), true, null);
                outgoing = ApiClient.Wallet.Transfer(account, friend, 20m, 0m, "Перевод другу", "", null, DateTime.Now.AddMinutes(-2));
                waiting = ApiClient.Wallet.Transfer(friend, account, 150m, 0m, "Перевод с кодом", "", "4321", DateTime.Now.AddMinutes(-1)).Counterpart;
            }
            return account;
        }

        private static Phone OpenHistory(Wallet.Account account)
        {
            var phone = LoginTests.LogIn(account);
            phone.Run("tap history");
            Assert.IsType<HistoryPage>(phone.Page);
            return phone;
        }

        private static int Count(Phone phone, string list)
        {
            return ((System.Windows.Controls.ItemsControl)phone.Find(list)).Items.Count;
        }

        [Fact]
        public void HistoryShowsDepositsOutgoingsAndWaitingIncomings()
        {
            Wallet.Operation outgoing, waiting;
            var phone = OpenHistory(AccountWith(1, out outgoing, out waiting));

            var shown = phone.Describe();
            Assert.Contains("[0] 10,00 руб. | Пополнение 0", shown);
            Assert.Contains("[0] 20,00 руб. | Перевод другу", shown);
            Assert.Contains("[0] 150,00 руб. | Перевод с кодом", shown);
        }

        [Fact]
        public void ScrollingToBottomLoadsNextPageUntilTheEnd()
        {
            Wallet.Operation outgoing, waiting;
            var phone = OpenHistory(AccountWith(25, out outgoing, out waiting));
            Assert.Equal(10, Count(phone, "DepositionsList"));

            phone.Run("scroll DepositionsList bottom");
            Assert.Equal(20, Count(phone, "DepositionsList"));
            phone.Run("scroll DepositionsList top");
            phone.Run("scroll DepositionsList bottom");
            Assert.Equal(25, Count(phone, "DepositionsList"));
            phone.Run("scroll DepositionsList top");
            phone.Run("scroll DepositionsList bottom");
            Assert.Equal(25, Count(phone, "DepositionsList"));
        }

        [Fact]
        public void DetailsAskPaymentAuthorizationFirst()
        {
            Wallet.Operation outgoing, waiting;
            var account = AccountWith(0, out outgoing, out waiting);
            var phone = OpenHistory(account);

            phone.Run("tap OutgoingsList 0");
            Assert.Contains("ChallengeControl", phone.Describe());
            phone.Run("type PasswordBox " + account.PaymentPassword);
            phone.Run("tap ок");

            Assert.IsType<PaymentDetailsPage>(phone.Page);
        }

        [Fact]
        public void DepositionDetailsOfferHomeButNoRepeat()
        {
            Wallet.Operation outgoing, waiting;
            var account = AccountWith(1, out outgoing, out waiting);
            account.PaymentsAuthorized = true;
            var phone = OpenHistory(account);

            phone.Run("tap DepositionsList 0");

            Assert.IsType<PaymentDetailsPage>(phone.Page);
            Assert.Contains("app bar: home\n", phone.Describe().Replace("\r", ""));
        }

        [Fact]
        public void FavouriteOnAndOffFromOutgoingsMenu()
        {
            Wallet.Operation outgoing, waiting;
            var phone = OpenHistory(AccountWith(0, out outgoing, out waiting));

            phone.Run("hold OutgoingsList 0");
            phone.Run("tap AddAsFavoriteMenuItem");
            Assert.True(outgoing.Favorite);
            phone.Run("hold OutgoingsList 0");
            phone.Run("tap DeleteFavoriteMenuItem");
            Assert.False(outgoing.Favorite);
        }

        [Fact]
        public void RepeatingTransferOpensDirectPaymentAfterAuthorization()
        {
            Wallet.Operation outgoing, waiting;
            var account = AccountWith(0, out outgoing, out waiting);
            outgoing.Scid = Yandex.Money.WP.ViewModel.Scids.P2PScid;
            outgoing.Params = new System.Collections.Generic.Dictionary<string, string> { { "to", outgoing.Payee }, { "sum", "20.10" } };
            var phone = OpenHistory(account);

            phone.Run("hold OutgoingsList 0");
            phone.Run("tap RepeatPaymentMenuItem");
            phone.Run("type PasswordBox " + account.PaymentPassword);
            phone.Run("tap ок");

            Assert.IsType<DirectPaymentPage>(phone.Page);
        }

        [Fact]
        public void WaitingIncomingOpensProtectedPaymentPage()
        {
            Wallet.Operation outgoing, waiting;
            var account = AccountWith(0, out outgoing, out waiting);
            var phone = OpenHistory(account);

            phone.Run("tap IncomingsList 0");
            phone.Run("type PasswordBox " + account.PaymentPassword);
            phone.Run("tap ок");

            Assert.IsType<ProtectedPaymentPage>(phone.Page);
            Assert.Contains("150,00", phone.Describe());
        }

        [Fact]
        public void StorageKeepsEachOperationOnceAndCachesWindowAroundIndex()
        {
            var storage = IocSingleton<MoneyIocInitializer>.Resolve<IStorageManager>();
            lock (storage)
            {
                storage.AccountId = "test" + Guid.NewGuid().ToString("N");
                var operations = Enumerable.Range(0, 600).Select(i => new HistoryOperation
                {
                    PaymentId = i, Sum = i.ToString(), Description = "op " + i, OperationTime = new DateTime(2013, 1, 1).AddMinutes(i)
                }).ToList();
                Assert.Equal(0, storage.OperationsCount(OperationType.Deposition));
                storage.SaveOperations(operations, OperationType.Deposition);
                storage.SaveOperations(operations.Take(10), OperationType.Deposition);

                Assert.Equal(600, storage.OperationsCount(OperationType.Deposition));
                Assert.Equal(0, storage.GetMinTimeOperation(OperationType.Deposition).Id);
                var cache = storage.UpdateOperationsCache(550, OperationType.Deposition);
                Assert.Equal(550, cache.Keys.Count);
                CacheItem<Operation> newest, oldestInWindow;
                Assert.True(cache.TryGetValue(50, out oldestInWindow) && cache.TryGetValue(599, out newest));
                Assert.Equal(549, oldestInWindow.Item.Id);
                Assert.False(cache.TryGetValue(49, out newest));
            }
        }
    }
}
