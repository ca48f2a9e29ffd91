/*
 * Backs a shop list: choosing a shop requests that shop's showcase parameters. If the showcase
 * needs no additional authorization and has a form, it opens the shop page with that form.
 * GetSingleShopCommand starts the request and sets GettingSingleShopInProgress, and
 * GetShopResponseHandler handles the reply and clears the flag in its finally block. The chosen
 * shop's name is kept between the two calls as a fallback page title.
 */
using System.Collections.Generic;
using System.Windows;
using JetBrains.Annotations;
using Yandex.Money.API;
using Yandex.Money.API.DTO;
using Yandex.Money.API.Interfaces;
using Yandex.Money.API.Methods;
using Yandex.Money.API.Methods.Payments;
using Yandex.Money.WP.Navigation.Interfaces;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.MVVM;
using Yandex.Threading.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
	public class ShopsViewModel : YandexMoneyViewModelBase, IShopsViewModel
	{
		// Нужен для того, чтобы перейти на страницу магазина с остальной информацией
		private readonly IYandexMoneyClient _yandexMoneyClient;

		/// <summary>
		/// Set just before the request is sent; used as the page title when the showcase has no
		/// name.
		/// </summary>
		private string _chosenShopName;
		private IList<Shop> _shops;
		private RelayCommand<Shop> _getSingleShopCommand;
		private bool _gettingSingleShopInProgress;

		public ShopsViewModel([NotNull] IUiDispatcher uiDispatcher, [NotNull] INavigationManager navigationManager, 
			[NotNull] IYandexMoneyClient yandexMoneyClient)
			: base(uiDispatcher, navigationManager)
		{
			_yandexMoneyClient = yandexMoneyClient;
		}

		/// <summary>
		/// Выполняет запрос информации о магазине по его идентификатору.
		/// Если не удалось определить магазин, показывет сообщение об ошибке.
		/// </summary>
		public RelayCommand<Shop> GetSingleShopCommand
		{
			get
			{
				return _getSingleShopCommand ?? (_getSingleShopCommand = new RelayCommand<Shop>(
					shop =>
					{
						// Taps are ignored while an earlier request is pending, so this command
						// sends at most one request at a time.
						if (GettingSingleShopInProgress)
						{
							return;
						}
						// A null shop or a zero Scid sends nothing and shows nothing.
						if (shop == null || shop.Scid == 0)
						{
							return;
						}
						// The Skype shop is not requested; a hint dialog is shown instead.
						if (shop.Scid == Scids.SkypeScid)
						{
							SendDialogMessage((string) Application.Current.Resources.MergedDictionaries[1]["SkypeHint"],
								(string) Application.Current.Resources.MergedDictionaries[1]["SingleShopError"]);
							return;
						}

						_chosenShopName = shop.ShopName;

						GettingSingleShopInProgress = true;
						_yandexMoneyClient.PerformRequest(new ShowcaseParametersRequest<ShowcaseParametersResponse>(shop.Scid)
							{
								CallBackHandler = GetShopResponseHandler
							});
					}));
			}
		}

		public IList<Shop> Shops
		{
			get
			{
				return _shops;
			}
			set
			{
				_shops = value;
				OnPropertyChanged("Shops");
			}
		}

		public bool GettingSingleShopInProgress
		{
			get
			{
				return _gettingSingleShopInProgress;
			}
			private set
			{
				_gettingSingleShopInProgress = value;
				OnPropertyChanged("GettingSingleShopInProgress");
			}
		}


		private void GetShopResponseHandler(object sender, YmRequestCompletedEventArgs args)
		{
			try
			{
				// When the shared response check returns false, the handler stops; the flag is
				// still cleared in the finally block.
				if (!PerformCommonYmResponseProcessing(args, (string) Application.Current.Resources.MergedDictionaries[1]["SingleShopError"],
					typeof(ShowcaseParametersResponse), true))
				{
					return;
				}
				var result = (ShowcaseParametersResponse)args.Result;

				// Any additional authorization type other than Unknown stops here with an error
				// dialog.
				if (result.Showcase.AdditionalAuthorization != ShowcaseAdditionalAuthorizationType.Unknown)
				{
					SendDialogMessage((string)Application.Current.Resources.MergedDictionaries[1]["AdditionalAuthSingleShopError"],
						(string)Application.Current.Resources.MergedDictionaries[1]["SingleShopError"]);
					return;
				}
				if (result.Showcase.XForm == null)
				{
					SendDialogMessage((string)Application.Current.Resources.MergedDictionaries[1]["SingleShopXformEmpty"],
						(string)Application.Current.Resources.MergedDictionaries[1]["SingleShopXformEmptyCaption"]);
					return;
				}
				// For example, a showcase Name of "" with a chosen name of "Shop A" gives the
				// title "Shop A"; a non-empty Name always takes precedence.
				string shopTitle = string.IsNullOrEmpty(result.Showcase.Name) ? _chosenShopName : result.Showcase.Name;
				NavigationManager.NavigateToShop(result.Showcase.XForm, shopTitle);
			}
			finally
			{
				GettingSingleShopInProgress = false;
			}
		}
	}
}
