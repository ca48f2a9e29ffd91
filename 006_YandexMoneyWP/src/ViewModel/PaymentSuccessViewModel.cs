/*
 * View model for the page shown after a successful payment. It exposes progress and favorite
 * flags, and each of their setters raises change notifications on every assignment. PageTitle
 * chooses between a payment and a deposit caption from the operation's Scid. FillUiContainerUp
 * turns each parameter of SuccessInfo into a resolved value control and adds it to the given
 * container. For that reason SuccessInfo must be assigned before FillUiContainerUp is called.
 */
using System;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using JetBrains.Annotations;
using Yandex.Ioc;
using Yandex.Money.API.DTO;
using Yandex.Money.API.Methods.Operations;
using Yandex.Money.API.Methods.Payments;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.Money.WP.View.Controls.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
    public class PaymentSuccessViewModel : PaymentParamsBaseViewModel, IPaymentSuccessViewModel
    {
        private bool _updateInProgress;
        private bool _exclusiveOperationInProgress;
        private bool _isFavorite;

	    /// <summary>
	    /// Информация об успешно проведенном платеже
	    /// </summary>
	    public SuccessInfo SuccessInfo { get; set; }

        public PaymentSuccessViewModel([NotNull] Yandex.Threading.Interfaces.IUiDispatcher uiDispatcher, 
            [NotNull] Navigation.Interfaces.INavigationManager navigationManager, 
            [NotNull] IHistoryOperationProcessor historyOperationProcessor)
            : base(uiDispatcher, navigationManager, historyOperationProcessor)
        {
        }

        public override bool UpdateInProgress
        {
            get { return _updateInProgress; }
            // The setter raises a notification even when the value is unchanged.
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

        public override string PageTitle
        {
	        get 
	        {
				// If Scid has a value that is not in P2PScids, the title is the "PaymentSuccess"
				// string. If Scid is null or is a P2P scid, the title is "DepositionSuccess". The
				// text comes from the second merged resource dictionary and is upper-cased.
				if (OperationDetails.Scid.HasValue &&
					!Scids.P2PScids.Any(x => x == OperationDetails.Scid))
					return ((String)Application.Current.Resources.MergedDictionaries[1]["PaymentSuccess"]).ToUpper();
				return ((String) Application.Current.Resources.MergedDictionaries[1]["DepositionSuccess"]).ToUpper();
	        }
        }

        public void FillUiContainerUp(IShopItemsContainer container)
        {
            // With a missing container or missing data the method adds nothing and reports
            // nothing.
            if (container == null ||
                SuccessInfo == null ||
                SuccessInfo.Params == null)
            {
                return;
            }

	        foreach (var successInfo in SuccessInfo.Params)
	        {
                // Resolves one control for each parameter and adds it to the container in the same
                // order as SuccessInfo.Params.
                ISuccessValueControl successValue = IocSingleton<Ioc.MoneyIocInitializer>.Resolve<ISuccessValueControl>();
		        successValue.Promt = successInfo.Promt;
		        if (successInfo.Type == SuccessPaymentValueTypes.Text)
		        {
			        successValue.Value = successInfo.Value;
		        }
                else 
		        {
                    // These handlers are attached before ImageUri is set, so a load that starts
                    // during that assignment is still seen. All image controls share one flag, and
                    // it holds the value from whichever control raised an event last.
                    successValue.ImageLoadingStarted += (s, a) => ExclusiveOperationInProgress = true;
                    successValue.ImageLoadingStopped += (s, a) => ExclusiveOperationInProgress = false;
			        successValue.ImageUri = successInfo.Uri;
		        }

		        container.AddItem(successValue);
	        }
        }
    }
}
