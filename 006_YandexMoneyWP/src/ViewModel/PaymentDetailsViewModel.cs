/*
 * View model for the details of a history operation; it adds change notification to the base
 * class's progress and favorite flags. The page title is derived from the operation's scid.
 * Incoming operations are recognized from the OperationType flags.
 */
using JetBrains.Annotations;
using Yandex.Money.API.DTO;
using Yandex.Money.WP.Database;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.Threading.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
    using System.Linq;
    using System.Windows;

    public class PaymentDetailsViewModel : PaymentParamsBaseViewModel, IPaymentDetailsViewModel
    {
        #region private fields

        private bool _updateInProgress;

        private bool _exclusiveOperationInProgress;

        private bool _isFavorite;

        #endregion

        public OperationType OperationType { get; set; }

        public PaymentDetailsViewModel([NotNull] IUiDispatcher uiDispatcher, [NotNull] INavigationManager navigationManager, 
            [NotNull] IHistoryOperationProcessor historyOperationProcessor) : base(uiDispatcher, navigationManager, historyOperationProcessor)
        {
        }

        /// <summary>
        /// Overridden so that each set raises PropertyChanged, including sets that leave the value
        /// unchanged.
        /// </summary>
        public override bool UpdateInProgress
        {
            get { return _updateInProgress; }
            set
            {
                _updateInProgress = value;
                OnPropertyChanged("UpdateInProgress");
            }
        }

        public override bool ExclusiveOperationInProgress
        {
            get { return _exclusiveOperationInProgress; }
            set
            {
                _exclusiveOperationInProgress = value;
                OnPropertyChanged("ExclusiveOperationInProgress");
            }
        }

        public override bool IsFavorite
        {
            get { return _isFavorite; }
            set
            {
                _isFavorite = value;
                OnPropertyChanged("IsFavorite");
            }
        }

        #region overrided members

        public override string PageTitle
        {
            get
            {
                // Uses the payment title when a scid exists and is not in the P2P list. With no
                // scid, or with a P2P scid, it uses the deposition title. Either title is
                // upper-cased.
                return OperationDetails.Scid.HasValue && !Scids.P2PScids.Any(x => x.Equals(OperationDetails.Scid)) ? 
                    ((string)Application.Current.Resources.MergedDictionaries[1]["PaymentDetails"]).ToUpper() : ((string)Application.Current.Resources.MergedDictionaries[1]["DepositionDetails"]).ToUpper();
            }
        }

        #endregion

        public bool IsIncoming
        {
            // OperationType is a flag set, and any overlap with Incomings marks the operation as
            // incoming.
            get { return (OperationType & OperationType.Incomings) != 0; }
        }
    }
}
