/*
 * History screen with pivot tabs for depositions, outgoing and incoming operations, each backed by
 * a sub-view-model of IHistoryViewModel. The ViewModel setter chooses the starting tab.
 * OnNavigatedTo subscribes once to each sub-view-model's PropertyChanged and then forwards every
 * arrival to its HandleNavigatedTo command. OnNavigatedFrom, on back navigation only, detaches
 * list sources, releases operation contexts and unsubscribes before forwarding
 * HandleNavigatedFrom. The property handlers turn UpdateInProgress into a per-list loading strip
 * and ExclusiveOperationInProgress into a page-wide progress screen; tap and menu handlers pass
 * the chosen Operation to the matching command.
 */
using System;
using System.ComponentModel;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Yandex.Money.WP.Database;
using Yandex.Money.WP.View.Controls;
using Yandex.Money.WP.ViewModel;
using Yandex.Money.WP.ViewModel.Interfaces;
using System.Windows.Controls;

namespace Yandex.Money.WP.View
{
    public partial class HistoryPage : YandexMoneyPageBase
    {
        // ViewModel для экрана истории
        private bool _viewModelInitialized;
        /// <summary>
        /// Set only through ViewModel. The flag declared just above is true only while the three
        /// PropertyChanged handlers are attached to this instance's sub-view-models, so repeated
        /// OnNavigatedTo calls never subscribe twice.
        /// </summary>
        private IHistoryViewModel _viewModel;

        // Макс. высота списка операций, когда история обновляется
        private const double LoadingListMaxHeight = 480;

        // Макс. высота списка операций, когда история не обновляется
        private const double NormalListMaxHeight = 531;

        // Макс. высота списка входящих операций, когда история обновляется
        private const double LoadingIncomingsListMaxHeight = 383;

        // Макс. высота списка входящих операций, когда история не обновляется
        private const double NormalIncomingsListMaxHeight = 434;

        /// <summary>
        /// Write-only. Assigning the same instance does nothing; a new instance clears the flag so
        /// that the next OnNavigatedTo subscribes to it.
        /// </summary>
        public IHistoryViewModel ViewModel
        {
            set
            {
                if (ReferenceEquals(_viewModel, value))
                    return;

                _viewModel = value;
                _viewModelInitialized = false;

                // With a null view model the pivot is left as it is, and both navigation overrides
                // return early.
                if (_viewModel == null)
                    return;

                // если нет входящиз, то прячем tab с входящими и открываем исходящие
                if (_viewModel.ProtectedPaymentsCount == 0)
                {
                    // With no protected payments the incoming tab is removed from the pivot, not
                    // just hidden, and the outgoing tab is selected; otherwise the incoming tab
                    // opens first.
                    HistoryPivot.Items.Remove(IncomingsPivotItem);
                    HistoryPivot.SelectedItem = OutgoingsPivotItem;
                }
                else
                {
                    HistoryPivot.SelectedItem = IncomingsPivotItem;
                }
            }
        }

        public HistoryPage()
        {
            InitializeComponent();
        }
        
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (_viewModel == null)
                return;

            // Subscription happens at most once per view model instance, on the first arrival
            // after ViewModel was set or after a back-navigation teardown.
            if (!_viewModelInitialized)
            {
                _viewModelInitialized = true;

                // подписываемся на изменения viewmodel'ей для списков с историей
                if (_viewModel.Depositions != null)
                    _viewModel.Depositions.PropertyChanged += DepositionsPropertyChangedHandler;

                if (_viewModel.Outgoings != null)
                    _viewModel.Outgoings.PropertyChanged += OutgoingsPropertyChangedHandler;

                if (_viewModel.Incomings != null)
                    _viewModel.Incomings.PropertyChanged += IncomingsPropertyChangedHandler;
            }

            // This runs on every arrival, after subscription, so any UpdateInProgress or
            // ExclusiveOperationInProgress change raised by these commands already reaches the
            // handlers. Each null sub-view-model is skipped independently.
            if (_viewModel.Depositions != null)
                _viewModel.Depositions.HandleNavigatedTo.Execute(null);

            if (_viewModel.Outgoings != null)
                _viewModel.Outgoings.HandleNavigatedTo.Execute(null);

            if (_viewModel.Incomings != null)
                _viewModel.Incomings.HandleNavigatedTo.Execute(null);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            if (_viewModel == null)
                return;

            // Only back navigation away from the page tears down state; forward navigation keeps
            // handlers and list sources attached. Clearing the flag at the end lets a later
            // OnNavigatedTo subscribe again.
            if (e.NavigationMode == NavigationMode.Back && _viewModelInitialized)
            {
                // The list sources are detached before ReleaseOperationsContext runs, so these
                // lists are no longer bound when the contexts are released.
                DepositionsList.ItemsSource = null;
                OutgoingsList.ItemsSource = null;

                if (_viewModel.Depositions != null)
                {
                    // Each sub-view-model releases its context and loses its handler together, so
                    // later changes from it no longer update this page.
                    _viewModel.Depositions.ReleaseOperationsContext();
                    _viewModel.Depositions.PropertyChanged -= DepositionsPropertyChangedHandler;
                }

                if (_viewModel.Outgoings != null)
                {
                    _viewModel.Outgoings.ReleaseOperationsContext();
                    _viewModel.Outgoings.PropertyChanged -= OutgoingsPropertyChangedHandler;
                }

                if (_viewModel.Incomings != null)
                {
                    _viewModel.Incomings.ReleaseOperationsContext();
                    _viewModel.Incomings.PropertyChanged -= IncomingsPropertyChangedHandler;
                }

                _viewModelInitialized = false;
            }

            // viewmodel'и для списков с историей могут себя отключить
            if (_viewModel.Depositions != null)
                _viewModel.Depositions.HandleNavigatedFrom.Execute(null);

            if (_viewModel.Outgoings != null)
                _viewModel.Outgoings.HandleNavigatedFrom.Execute(null);

            if (_viewModel.Incomings != null)
                _viewModel.Incomings.HandleNavigatedFrom.Execute(null);
        }

        // ручное обновление истории
        private void DepositionsUpdate(object sender, EventArgs e)
        {
            // Manual refresh. It is ignored while no view model or sub-view-model is set. The
            // loading strip follows through UpdateInProgress and the handler below, not from here.
            if (_viewModel != null && _viewModel.Depositions != null)
                _viewModel.Depositions.UpdateCommand.Execute(null);
        }

        private void OutgoingssUpdate(object sender, EventArgs e)
        {
            if (_viewModel != null && _viewModel.Outgoings != null)
                _viewModel.Outgoings.UpdateCommand.Execute(null);
        }

        private void IncomingsUpdate(object sender, EventArgs e)
        {
            if (_viewModel != null && _viewModel.Incomings != null)
                _viewModel.Incomings.UpdateCommand.Execute(null);
        }

        #region History Events

        // обработчик событий на изменение UpdateInProgress и ExclusiveOperationInProgress
        // для истории операций с пополнений счета

        // транслирует изменения в ViewModel в ввиде различных визуальных 
        // изменений на интерфейсе
        private void DepositionsPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Only two property names matter. UpdateInProgress toggles this list's own loading
            // strip, and ExclusiveOperationInProgress toggles the page-wide progress screen; any
            // other name is ignored.
            if (_viewModel == null || _viewModel.Depositions == null)
                return;

            if (e.PropertyName == "UpdateInProgress")
            {
                if (_viewModel.Depositions.UpdateInProgress)
                    ShowOperationsLoadingIndicator(OperationType.Deposition);
                else
                    HideOperationsLoadingIndicator(OperationType.Deposition);

                return;
            }

            // The progress screen is shared by all three lists, so whichever Show or Hide call
            // comes last decides its state.
            if (e.PropertyName != "ExclusiveOperationInProgress")
                return;

            if (_viewModel.Depositions.ExclusiveOperationInProgress)
                ShowProgressIndicator();
            else
                HideProgressIndicator();
        }

        // аналогично для исходящих операций
        private void OutgoingsPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Same routing as the depositions handler, using OperationType.Outgoing and the
            // Outgoings flags.
            if (_viewModel == null || _viewModel.Outgoings == null)
                return;

            if (e.PropertyName == "UpdateInProgress")
            {
                if (_viewModel.Outgoings.UpdateInProgress)
                    ShowOperationsLoadingIndicator(OperationType.Outgoing);
                else
                    HideOperationsLoadingIndicator(OperationType.Outgoing);

                return;
            }

            if (e.PropertyName != "ExclusiveOperationInProgress")
                return;

            if (_viewModel.Outgoings.ExclusiveOperationInProgress)
                ShowProgressIndicator();
            else
                HideProgressIndicator();
        }

        // аналогично для входящих
        private void IncomingsPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Same routing as the depositions handler, using OperationType.Incoming and the
            // Incomings flags.
            if (_viewModel == null || _viewModel.Incomings == null)
                return;

            if (e.PropertyName == "UpdateInProgress")
            {
                if (_viewModel.Incomings.UpdateInProgress)
                    ShowOperationsLoadingIndicator(OperationType.Incoming);
                else
                    HideOperationsLoadingIndicator(OperationType.Incoming);

                return;
            }

            if (e.PropertyName != "ExclusiveOperationInProgress")
                return;

            if (_viewModel.Incomings.ExclusiveOperationInProgress)
                ShowProgressIndicator();
            else
                HideProgressIndicator();
        }

        // показывает индикатор обновления операций
        private void ShowOperationsLoadingIndicator(OperationType operationType)
        {
            // Showing the strip lowers the list's max height by 51 so the list and strip share
            // space: 531 to 480 for depositions and outgoing, and 434 to 383 for incoming.
            // Operation types not listed change nothing.
            switch (operationType)
            {
                case OperationType.Deposition:
                    DepositionsLoading.Visibility = System.Windows.Visibility.Visible;
                    DepositionsList.MaxHeight = LoadingListMaxHeight;
                    break;

                case OperationType.Outgoing:
                    OutgoingsLoading.Visibility = System.Windows.Visibility.Visible;
                    OutgoingsList.MaxHeight = LoadingListMaxHeight;
                    break;

                case OperationType.Incoming:
                    IncomingsLoading.Visibility = System.Windows.Visibility.Visible;
                    IncomingsList.MaxHeight = LoadingIncomingsListMaxHeight;
                    break;
            }
        }

        // скрывает индикатор обновлениях операций
        private void HideOperationsLoadingIndicator(OperationType operationType)
        {
            // Restores the heights that the show method lowered, 480 back to 531 and 383 back to
            // 434, and collapses the strip.
            switch (operationType)
            {
                case OperationType.Deposition:
                    DepositionsLoading.Visibility = System.Windows.Visibility.Collapsed;
                    DepositionsList.MaxHeight = NormalListMaxHeight;
                    break;

                case OperationType.Outgoing:
                    OutgoingsLoading.Visibility = System.Windows.Visibility.Collapsed;
                    OutgoingsList.MaxHeight = NormalListMaxHeight;
                    break;

                case OperationType.Incoming:
                    IncomingsLoading.Visibility = System.Windows.Visibility.Collapsed;
                    IncomingsList.MaxHeight = NormalIncomingsListMaxHeight;
                    break;
            }
        }

        // показывает прогресс на панели уведомления + прогресс бар на странице
        // блокирует элементы управления
        private void ShowProgressIndicator()
        {
            // The system tray indicator is touched only if one is set. The application bar is
            // hidden while the progress screen is up and restored by HideProgressIndicator.
            if (SystemTray.ProgressIndicator != null)
                SystemTray.ProgressIndicator.IsVisible = true;

            ProgressScreen.Visibility = System.Windows.Visibility.Visible;

            if (ApplicationBar != null)
                ApplicationBar.IsVisible = false;
        }

        // убирает прогресс на панели уведомления + прогресс бар на странице
        // разблокирует элементы управления
        private void HideProgressIndicator()
        {
            // This reverses every step of ShowProgressIndicator, including showing the application
            // bar again.
            if (SystemTray.ProgressIndicator != null)
                SystemTray.ProgressIndicator.IsVisible = false;

            ProgressScreen.Visibility = System.Windows.Visibility.Collapsed;

            if (ApplicationBar != null)
                ApplicationBar.IsVisible = true;
        }

        #endregion

        #region Local UI Events

        // сменяем appbar при смене элемента
        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var hp = (Pivot) sender;
            // The application bar comes from the page resources by selected tab index: 0 gives
            // Deps, 1 gives Out and 2 gives In. Any other index keeps the current bar.
            switch (hp.SelectedIndex)
            {
                case 0:
                    ApplicationBar = (ApplicationBar)Resources["Deps"];
                    break;

                case 1:
                    ApplicationBar = (ApplicationBar)Resources["Out"];
                    break;

                case 2:
                    ApplicationBar = (ApplicationBar)Resources["In"];
                    break;
            }
        }

        private void MiShowPaymentDetailsClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Context menu items carry their Operation in DataContext. A sender that is not a
            // MenuItem, or a DataContext that is not an Operation, is ignored.
            var menuItem = sender as MenuItem;
            if (menuItem == null)
                return;

            var operation = menuItem.DataContext as Operation;
            if (operation == null)
                return;

            // Unlike the update handlers, there is no null check here, so _viewModel and Outgoings
            // must be set whenever this menu can appear.
            _viewModel.Outgoings.ShowDetailsCommand.Execute(operation);
        }

        private void MiRepeatPaymentClick(object sender, System.Windows.RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null)
                return;

            var operation = menuItem.DataContext as Operation;
            if (operation == null)
                return;

            // Same DataContext lookup as above; it hands the operation to the repeat command.
            _viewModel.Outgoings.RepeatCommand.Execute(operation);
        }

        private void MiDeleteFavoriteClick(object sender, System.Windows.RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null)
                return;

            var operation = menuItem.DataContext as Operation;
            if (operation == null)
                return;

            // Same lookup; it asks Outgoings to drop the operation from favorites.
            _viewModel.Outgoings.RemoveFavoriteOperationCommand.Execute(operation);
        }

        // пометка операции как избранной
        private void MiAddAsFavoriteClick(object sender, System.Windows.RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null)
                return;

            var operation = menuItem.DataContext as Operation;
            if (operation == null)
                return;

            // Same lookup; it asks Outgoings to mark the operation as a favorite.
            _viewModel.Outgoings.AddFavoriteOperationCommand.Execute(operation);
        }

        // попытка подтвердить перевод для входящих операций
        private void AcceptPaymentTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Uses the list's SelectedItem rather than the tap source, so a tap with no selection
            // does nothing.
            var operation = IncomingsList.SelectedItem as Operation;
            if (operation == null)
                return;

            _viewModel.Incomings.ShowDetailsCommand.Execute(operation);
        }

        // показ детальных сведений об исходящей операции
        private void OutgoingTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Same SelectedItem lookup as for incoming, routed to the Outgoings details command.
            var operation = OutgoingsList.SelectedItem as Operation;
            if (operation == null)
                return;

            _viewModel.Outgoings.ShowDetailsCommand.Execute(operation);
        }
        
        // показ детальных сведений об операции пополнения
        private void DepositionsTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Same SelectedItem lookup, routed to the Depositions details command.
            var operation = DepositionsList.SelectedItem as Operation;
            if (operation == null)
                return;

            _viewModel.Depositions.ShowDetailsCommand.Execute(operation);
        }

        #endregion
    }
}
