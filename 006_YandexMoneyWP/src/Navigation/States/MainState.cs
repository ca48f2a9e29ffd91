/*
 * Gives the main page's relative address and, when that page is shown, attaches a main view model
 * resolved from the application container unless the page already has one.
 */
using System;
using JetBrains.Annotations;
using Microsoft.Phone.Controls;
using Yandex.Controls.Navigation;
using Yandex.Ioc;
using Yandex.Money.WP.Ioc;
using Yandex.Money.WP.View;
using Yandex.Money.WP.ViewModel.Interfaces;

namespace Yandex.Money.WP.Navigation.States
{
	public class MainState : NavigationState
	{
		public override Uri Uri
		{
			get
			{
				return new Uri("/View/MainPage.xaml", UriKind.Relative);
			}
		}

		public override bool TryInitialize([NotNull] PhoneApplicationPage page, bool activating)
		{
			var ymMainPage = (MainPage) page;
			// A page that already has a DataContext keeps its existing view model, so nothing is
			// resolved again.
			if (ymMainPage.DataContext == null)
			{
				var viewModel = IocSingleton<MoneyIocInitializer>.Resolve<IMainViewModel>();
				ymMainPage.ViewModel = viewModel;
				ymMainPage.DataContext = viewModel;
			}
			return true;
		}
	}
}
