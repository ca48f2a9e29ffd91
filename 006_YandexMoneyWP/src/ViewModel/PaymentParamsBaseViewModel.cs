/*
 * Base view model for pages that show a completed or historical payment operation. Setting
 * OperationDetails builds a parallel Operation from it and keeps IsFavorite in step with that
 * Operation. The favorite, repeat and create-payment commands act on that Operation through the
 * history operation processor. The processor's start and stop events drive
 * ExclusiveOperationInProgress. Display properties read from OperationDetails and return null
 * while it is unset.
 */
namespace Yandex.Money.WP.ViewModel
{
    using System;

    using JetBrains.Annotations;

    using MVVM.Interfaces;

    using Navigation.Interfaces;

    using Yandex.MVVM;
    using Yandex.Threading.Interfaces;

    using API.DTO;

    using System.ComponentModel;

    using Database;

    using Interfaces;

    using System.Linq;


    using System.Windows;

    public class PaymentParamsBaseViewModel : YandexMoneyViewModelBase, IPaymentParamsViewModel
    {
        #region privated fields

        /// <summary>
        /// Operation rebuilt from each OperationDetails value. It is null when the details are null
        /// or the payment id is not a long, and the operation commands then return null.
        /// </summary>
        private Operation _operation;

        private OperationInfo _operationInfo;

        private readonly IHistoryOperationProcessor _operationProcessor;

        private RelayCommand _addToFavoriteCommand;

        private RelayCommand _removeFromFavorite;

        private RelayCommand _repeatPaymentCommand;

        private RelayCommand _returnToMainPageCommand;

        private RelayCommand _newPaymentCommand;

        private RelayCommand _handleLoaded;
        #endregion

        public OperationInfo OperationDetails
        {
            get { return _operationInfo; }
            set
            {
                _operationInfo = value;
                // _operationInfo is assigned first because the conversion reads OperationDetails,
                // not just its argument.
                _operation = OperationByOperationInfo(_operationInfo);
                if (_operation != null)
                {
                    IsFavorite = _operation.IsFavorite;
                    // Any property change on the Operation copies its favorite flag back to both
                    // the details and this view model's IsFavorite.
                    _operation.PropertyChanged += (s, a) =>
                    {
                        OperationDetails.IsFavorite = _operation.IsFavorite;
                        IsFavorite = _operation.IsFavorite;
                    };
                }
            }
        }

        private Operation OperationByOperationInfo(OperationInfo info)
        {
            if (info == null)
            {
                return null;
            }
            long id;
            // Only a numeric payment id yields an Operation. For example, "123" gives id 123,
            // while an empty or non-numeric id gives null.
            if(!long.TryParse(OperationDetails.PaymentId, out id))
            {
                return null;
            }
            // Copies the id, scid, sum, description, time and the repeat and favorite flags;
            // comment and payee are not carried over.
            return new Operation
                       {
                           Id = id,
                           Scid = OperationDetails.Scid,
                           Sum = OperationDetails.Sum,
                           Description = OperationDetails.Description,
                           OperationTime = OperationDetails.OpetationTime,
                           IsRepeat = OperationDetails.IsRepeat,
                           IsFavorite = OperationDetails.IsFavorite

                       };
        }

        public bool IsPaymentResult { get; set; }

        public PaymentParamsBaseViewModel([NotNull] IUiDispatcher uiDispatcher, [NotNull] INavigationManager navigationManager,
            [NotNull] IHistoryOperationProcessor historyOperationProcessor) : base(uiDispatcher, navigationManager)
        {
            _operationProcessor = historyOperationProcessor;
            // Processor events set and clear the exclusive flag; subclasses override the flag to
            // notify the view.
            _operationProcessor.OperationProcessingStarted += (s, a) => ExclusiveOperationInProgress = true;
            _operationProcessor.OperationProcessingStopped += (s, a) => ExclusiveOperationInProgress = false;
        }

        /// <summary>
        /// Plain virtual auto-properties here, which subclasses override to raise change
        /// notifications.
        /// </summary>
        public virtual bool UpdateInProgress { get; set; }

        public virtual bool ExclusiveOperationInProgress { get; set; }

        public virtual bool IsFavorite { get; set; }

        public RelayCommand AddToFavoriteCommand
        {
            get
            {
                // Returns null while no Operation exists. Otherwise the command is created once
                // and kept, and it reads the _operation field when run, so it acts on the current
                // Operation.
                return _operation == null ? null : _addToFavoriteCommand ?? (_addToFavoriteCommand = new RelayCommand(() =>
                {
                    _operationProcessor.AddFavoriteOperation(_operation);
                }));
            }
        }

        public RelayCommand RemoveFromFavorite
        {
            get
            {
                return _operation == null ? null :  _removeFromFavorite ?? (_removeFromFavorite = new RelayCommand(() =>
                {
                    _operationProcessor.RemoveFavoriteOperation(_operation);
                }));
            }
        }

        public RelayCommand RepeatPaymentCommand
        {
            get
            {
                return _operation == null ? null :  _repeatPaymentCommand ?? (_repeatPaymentCommand = new RelayCommand(() =>
                {
                    _operationProcessor.RepeatOperation(_operation);
                }));
            }
        }

        public RelayCommand ReturnToMainPageCommand
        {
            get
            {
                // Available even without an Operation, unlike the operation commands.
                return _returnToMainPageCommand ?? (_returnToMainPageCommand = new RelayCommand(() =>
                {
                    NavigationManager.NavigateToMain();
                }));
            }
        }

        public RelayCommand CreatePaymentCommand
        {
            get
            {
                return _operation == null ? null : _newPaymentCommand ?? (_newPaymentCommand = new RelayCommand(() =>
                {
                    // Starts a new operation that carries only the scid of the shown one.
                    _operationProcessor.CreateOperation(new Operation { Scid = OperationDetails.Scid });
                }));

            }
        }

        public RelayCommand HandleLoaded
        {
            get
            {
                return _handleLoaded ?? (_handleLoaded = new RelayCommand(() =>
                {
                    // On load, removes one entry from the back history.
                    NavigationManager.RemoveBackHistory(1);
                }));
            }
        }

        public virtual string PageTitle
        {
            // No title in the base class; subclasses supply one.
            get { return null; }
        }

        public string Description
        {
            get
            {
                return OperationDetails == null ? null : OperationDetails.Description;
            }
        }

        public string Comment
        {
            get
            {
                return OperationDetails == null ? null : OperationDetails.Comment;
            }
        }

        public string PayeeAccount
        {
            get
            {
                return OperationDetails == null ? null : OperationDetails.PayeeAccount;
            }
        }

        public DateTime? OperationTime
        {
            get { return OperationDetails == null ? default(DateTime?) : OperationDetails.OpetationTime; }
        }

        public string Sum
        {
            get
            {
                if (OperationDetails == null) return null;
                return OperationDetails.Sum;
            }
        }

        public bool? IsP2P
        {
            get {
                // Null without details. Otherwise it is true when there is no scid or the scid is
                // in the P2P list, so a missing scid counts as P2P.
                return OperationDetails == null ? default(bool?) : !OperationDetails.Scid.HasValue || Scids.P2PScids.Any(x => x.Equals(OperationDetails.Scid));
            }
        }
    }
}
