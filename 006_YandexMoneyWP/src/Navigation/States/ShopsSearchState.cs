/*
 * Holds the shop search's category, query text and results across navigation. When the search page
 * is shown, it binds a search view model taken from the container.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Microsoft.Phone.Controls;
using Yandex.Controls.Navigation;
using Yandex.Ioc;
using Yandex.Money.API.DTO;
using Yandex.Money.WP.Ioc;
using Yandex.Money.WP.View;
using Yandex.Money.WP.ViewModel.Interfaces;

namespace Yandex.Money.WP.Navigation.States
{
	public class ShopsSearchState : NavigationState
	{
		public override Uri Uri
		{
			get
			{
				return new Uri("/View/ShopsSearchPage.xaml", UriKind.Relative);
			}
		}

		public override bool TryInitialize([NotNull] PhoneApplicationPage page, bool activating)
		{
			if (page.DataContext == null)
			{
				var shopsSearchPage = (ShopsSearchPage)page;

				var viewModel = IocSingleton<MoneyIocInitializer>.Resolve<IShopsSearchViewModel>();
				shopsSearchPage.ViewModel = viewModel;
				shopsSearchPage.DataContext = viewModel;
				// Init runs after the page is bound and receives this state, so the view model
				// gets the object that holds Category, SearchString and SearchResult.
				viewModel.Init(this);
			}

			return true;
		}

		public ShopsCategory Category { get; set; }

		public string SearchString { get; set; }

		public IList<Shop> SearchResult { get; set; }
	}
}
