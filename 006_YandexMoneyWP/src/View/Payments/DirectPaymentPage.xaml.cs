/*
 * Code-behind for a payment entry page that forwards navigation and button presses to an injected
 * view model and reflects its state in the UI. The view model must be set before the first
 * navigation, because OnNavigatedTo dereferences it. While an input box has focus, the layout
 * grows by a fixed keyboard height so covered content can be scrolled into view.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using Yandex.Money.WP.View.Dialogs;
using Yandex.Money.WP.ViewModel.Interfaces;

namespace Yandex.Money.WP.View.Payments
{
	public partial class DirectPaymentPage
	{
		/// <summary>
		/// True while the page's handlers are attached to the current view model. Assigning a
		/// different view model resets it, so the next navigation subscribes to the new one.
		/// </summary>
		private bool _viewModelInitialized;
		private IDirectPaymentViewModel _viewModel;

		public IDirectPaymentViewModel ViewModel
		{
			set
			{
				if (_viewModel == value) return;
				_viewModel = value;
				_viewModelInitialized = false;
			}
		}

		/// <summary>
		/// Fixed estimate of the portrait software keyboard height in layout units, added to the
		/// layout height while a box has focus.
		/// </summary>
		private const double PortraitKeyboardHeight = 339;
		
		public DirectPaymentPage()
		{
			InitializeComponent();
			PayeeBox.GotFocus += KeyboardAppeared;
			PayeeBox.LostFocus += KeyboardDisappeared;
			PaymentSumBox.GotFocus += KeyboardAppeared;
			PaymentSumBox.LostFocus += KeyboardDisappeared;
			PaymentSumWithFeeBox.GotFocus += KeyboardAppeared;
			PaymentSumWithFeeBox.LostFocus += KeyboardDisappeared;
		}

		protected override void OnNavigatedTo(NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);
			// The payee box gets focus only when the page is freshly opened, not on returning to
			// it. The Loaded handler removes itself after its one run.
			if (e.NavigationMode == NavigationMode.New && e.IsNavigationInitiator)
			{
				Loaded += DirectPaymentPageLoaded;
			}
			((IApplicationBarMenuItem)ApplicationBar.Buttons[0]).IsEnabled = _viewModel.RequestPaymentCommand.CanExecute(null);
			if (!_viewModelInitialized)
			{
				_viewModel.PropertyChanged += ViewModelPropertyChangedHandler;
				_viewModel.RequestPaymentCommand.CanExecuteChanged += RequestPaymentCommandCanExecuteChangedHandler;
				_viewModelInitialized = true;
			}
			// This runs after subscribing, so property changes raised while the view model handles
			// navigation reach the page.
			_viewModel.HandleNavigatedTo.Execute(null);
		}

		protected override void OnNavigatedFrom(NavigationEventArgs e)
		{
			base.OnNavigatedFrom(e);
			// Handlers stay attached on forward navigation so the page still reacts when the user
			// returns. Only back navigation, which removes the page, detaches them.
			if (_viewModelInitialized && e.NavigationMode == NavigationMode.Back)
			{
				_viewModel.PropertyChanged -= ViewModelPropertyChangedHandler;
				_viewModel.RequestPaymentCommand.CanExecuteChanged -= RequestPaymentCommandCanExecuteChangedHandler;
				_viewModelInitialized = false;
			}
			_viewModel.HandleNavigatedFrom.Execute(null);
		}

		private void DirectPaymentPageLoaded(object sender, RoutedEventArgs e)
		{
			Loaded -= DirectPaymentPageLoaded;
			PayeeBox.Focus();
		}

		private void ShowProgressIndicator()
		{
			SystemTray.ProgressIndicator.IsVisible = true;
			// Taking focus away from the text boxes closes the software keyboard before the
			// progress screen covers the form.
			Focus();
			ProgressScreen.Visibility = Visibility.Visible;
			ApplicationBar.IsVisible = false;
		}

		private void HideProgressIndicator()
		{
			SystemTray.ProgressIndicator.IsVisible = false;
			ProgressScreen.Visibility = Visibility.Collapsed;
			ApplicationBar.IsVisible = true;
		}

		private void RefreshProtectionCodeButtonClick(object sender, RoutedEventArgs e)
		{
			_viewModel.GetNewProtectionCodeCommand.Execute(null);
			ProtectionCodeButton.Focus();
		}

		/// <summary>
		/// One helper serves both the comment and description dialogs. Each opener subscribes its
		/// own close handler, which unsubscribes itself, so a result reaches only the field that
		/// opened the dialog.
		/// </summary>
		private readonly DialogHelper<TextBoxDialog> _textBoxDialogHelper = new DialogHelper<TextBoxDialog>(DialogButtons.SaveCancelRemove);

		private void AddPaymentCommentButtonClick(object sender, RoutedEventArgs e)
		{
			_textBoxDialogHelper.DialogClosed += CommentDialogClosed;
			_textBoxDialogHelper.OpenDialog((string)Application.Current.Resources.MergedDictionaries[1]["DirectPaymentCommentDialogHeader"],
				(string)Application.Current.Resources.MergedDictionaries[1]["DirectPaymentComment"], PaymentComment.Text);
		}

		private void CommentDialogClosed(object sender, DialogClosedEventArgs e)
		{
			_textBoxDialogHelper.DialogClosed -= CommentDialogClosed;
			// The field changes only when the dialog returns a result. A null or empty result
			// clears it to an empty string.
			if (e.ResultPresent)
			{
				PaymentComment.Text = string.IsNullOrEmpty((string)e.Result) ? "" : (string)e.Result;
			}
		}

		private void AddPaymentDescriptionButtonClick(object sender, RoutedEventArgs e)
		{
			_textBoxDialogHelper.DialogClosed += DescriptionDialogClosed;
			_textBoxDialogHelper.OpenDialog((string)Application.Current.Resources.MergedDictionaries[1]["DirectPaymentDescriptionDialogHeader"],
				(string)Application.Current.Resources.MergedDictionaries[1]["DirectPaymentDescription"], PaymentDescription.Text);
		}

		private void DescriptionDialogClosed(object sender, DialogClosedEventArgs e)
		{
			_textBoxDialogHelper.DialogClosed -= DescriptionDialogClosed;
			if (e.ResultPresent)
			{
				PaymentDescription.Text = string.IsNullOrEmpty((string)e.Result) ? "" : (string)e.Result;
			}
		}

		private void ProtectionCodeSwitchChanged(object sender, RoutedEventArgs e)
		{
			Focus();
		}

		private void PayeeBoxKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				PaymentSumBox.Focus();
			}
		}

		private void ApplicationBarPayIconClick(object sender, EventArgs e)
		{
			_viewModel.RequestPaymentCommand.Execute(null);
		}

		private void KeyboardAppeared(object sender, RoutedEventArgs e)
		{
			// No padding is added when a hardware keyboard is present and slid out, because no
			// software keyboard covers the page.
			if (DeviceStatus.IsKeyboardPresent && DeviceStatus.IsKeyboardDeployed) return;
			// Example: a desired height of 700 becomes 700 + 339 = 1039.
			LayoutRoot.Height = LayoutRoot.DesiredSize.Height + PortraitKeyboardHeight;
		}

		private void KeyboardDisappeared(object sender, RoutedEventArgs e)
		{
			// NaN means no padding is in place, for example when a hardware keyboard was out.
			// There is then nothing to undo and no scroll reset is flagged.
			if (double.IsNaN(LayoutRoot.Height)) return;
			LayoutRoot.Height = double.NaN;
			LayoutRoot.Measure(new Size(LayoutRoot.DesiredSize.Width, double.MaxValue));
			_keyboardDisappeared = true;
		}

		/// <summary>
		/// Set when padding is removed and consumed by the next page GotFocus.
		/// </summary>
		private bool _keyboardDisappeared;

		private void DirectPaymentPageGotFocus(object sender, RoutedEventArgs e)
		{
			// The page scrolls to the top only after padding was removed and focus did not move on
			// to another text box. The finally block clears the flag even on the early returns.
			try
			{
				if (!_keyboardDisappeared) return;
				var focused = FocusManager.GetFocusedElement();
				if (focused is TextBox) return;
				Scroll.ScrollToVerticalOffset(0);
			}
			finally
			{
				_keyboardDisappeared = false;
			}
		}

		private void ViewModelPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			// Only PaymentInProgress matters: true shows the progress overlay and hides the app
			// bar, and false restores them.
			if (e.PropertyName != "PaymentInProgress") return;
			if (_viewModel.PaymentInProgress)
			{
				ShowProgressIndicator();
				return;
			}
			HideProgressIndicator();
		}

		/// <summary>
		/// Keeps the first app bar button enabled only while a payment can be requested.
		/// </summary>
		private void RequestPaymentCommandCanExecuteChangedHandler(object sender, EventArgs e)
		{
			((IApplicationBarMenuItem)ApplicationBar.Buttons[0]).IsEnabled = _viewModel.RequestPaymentCommand.CanExecute(null);
		}
	}
}
