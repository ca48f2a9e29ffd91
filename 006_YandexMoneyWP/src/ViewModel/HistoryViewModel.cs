/*
 * View model for the history screen. It holds the deposition, incoming and outgoing operation view
 * models passed in through its constructor and exposes the stored account id. AccountId reads and
 * writes go straight to the storage manager while holding a lock on that manager object.
 */
using JetBrains.Annotations;
using Yandex.Money.WP.Database.Interfaces;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.MVVM.Interfaces;
using Yandex.Threading.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
    public class HistoryViewModel : YandexMoneyViewModelBase, IHistoryViewModel
    {
        private readonly IStorageManager _storageManager;

        public HistoryViewModel(
            IUiDispatcher uiDispatcher,
            [NotNull] IStorageManager storageManager, 
            [NotNull] IDepositionOperationsViewModel depositions, 
            [NotNull] IIncomingOperationsViewModel incomings, 
            [NotNull] IOutgoingOperationsViewModel outgoings,
            [NotNull] INavigationManager navigationManager)

            : base(uiDispatcher, navigationManager)
        {
            _storageManager = storageManager;
            Depositions = depositions;
            Incomings = incomings;
            Outgoings = outgoings;
        }

        public IDepositionOperationsViewModel Depositions { get; private set; }
        public IIncomingOperationsViewModel Incomings { get; private set; }
        public IOutgoingOperationsViewModel Outgoings { get; private set; }
        public int ProtectedPaymentsCount { get; set; }

        public string AccountId
        {
            get
            {
                // Locking on the manager instance serializes this access with any other code that
                // locks the same object; the value is not cached here.
                lock (_storageManager)
                {
                    return _storageManager.AccountId;
                }
            }
            set
            {
                lock (_storageManager)
                {
                    _storageManager.AccountId = value;
                }
            }
        }
    }
}
