/*
 * Navigation state for the shops page that carries a shop list and category and hands them to the
 * page's view model. TryInitialize resolves an ICategoryShopsViewModel from the container, copies
 * Shops and Category into it, and sets it as both the page's ViewModel and its DataContext.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Controls;
using Yandex.Collections;
using Yandex.Controls.Navigation;
using Yandex.Money.API.DTO;
using Yandex.Money.WP.View;
using Yandex.Money.WP.ViewModel.Interfaces;
using Yandex.Ioc;

namespace Yandex.Money.WP.Navigation.States
{
	public class ShopsState : NavigationState
	{
		public override Uri Uri
		{
			get
			{
				return new Uri("/View/ShopsPage.xaml", UriKind.Relative);
			}
		}

		public IList<Shop> Shops { get; set; }
		public ShopsCategory Category { get; set; }

		public override bool TryInitialize(PhoneApplicationPage page, bool activating)
		{
			// A page that already has a DataContext keeps its view model, so Shops and Category
			// are not applied to it again; the method still reports success.
			if (page.DataContext == null)
			{
				var viewModel = IocSingleton<Ioc.MoneyIocInitializer>.Resolve<ICategoryShopsViewModel>();
				viewModel.Shops = Shops;
				viewModel.Category = Category;
				// The cast throws InvalidCastException if the state is used with a page other than
				// ShopsPage.
				var shopsPage = (ShopsPage) page;
				shopsPage.ViewModel = viewModel;
				shopsPage.DataContext = viewModel;
			}

			return true;
		}
	}
}
