/*
 * Shows a dialog of control type T by sending the root phone frame to a dialog page, and raises
 * DialogClosed with that page's result once the frame leaves it. OpenDialog saves the current
 * page, clears its navigation transitions, hooks frame events and asks the navigation manager for
 * the dialog page. The first IDialogPage the frame reaches gets the buttons and a new T built from
 * the open arguments. Returning to the saved page, or a stopped or failed navigation, runs
 * CloseDialog, which restores transitions, unhooks events and reports the result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Yandex.Ioc;
using Yandex.Money.WP.Ioc;
using Yandex.Money.WP.Navigation.Interfaces;

namespace Yandex.Money.WP.View.Dialogs
{
    public class DialogHelper<T> where T : DialogControlBase
    {
        private PhoneApplicationFrame _frame;
        /// <summary>
        /// The page showing when the dialog opened; navigating back to this same object, compared
        /// by reference, is what closes the dialog.
        /// </summary>
        private object _frameContentWhenOpened;
        private NavigationInTransition _savedNavigationInTransition;
        private NavigationOutTransition _savedNavigationOutTransition;
        private readonly INavigationManager _navigationManager;

        private IDialogPage _dialogPage;
        private readonly DialogButtons _dialogButtons;
        private object[] _dialogArgs;

        public DialogHelper(DialogButtons dialogButtons)
        {
            _navigationManager = IocSingleton<MoneyIocInitializer>.Resolve<INavigationManager>();
            _dialogButtons = dialogButtons;
        }

        public event EventHandler<DialogClosedEventArgs> DialogClosed;

        private void OnDialogClosed(DialogClosedEventArgs e)
        {
            if (DialogClosed != null)
            {
                DialogClosed(this, e);
            }
        }

        /// <summary>
        /// Does nothing while a dialog is already open or when the root visual is not a
        /// PhoneApplicationFrame. args go to T's constructor, so their count and types must match
        /// one of its constructors or creation throws.
        /// </summary>
        public void OpenDialog(params object[] args)
        {
            if (_frame != null)
            {
                return;
            }

            _frame = System.Windows.Application.Current.RootVisual as PhoneApplicationFrame;

            if (_frame == null)
            {
                return;
            }

            _dialogArgs = args;

            _frameContentWhenOpened = _frame.Content;
            var uiElement = _frameContentWhenOpened as UIElement;

            // Transitions are removed so the page neither animates out to the dialog nor back in;
            // CloseDialog puts the saved ones back.
            if (uiElement != null)
            {
                _savedNavigationInTransition = TransitionService.GetNavigationInTransition(uiElement);
                TransitionService.SetNavigationInTransition(uiElement, null);
                _savedNavigationOutTransition = TransitionService.GetNavigationOutTransition(uiElement);
                TransitionService.SetNavigationOutTransition(uiElement, null);
            }

            _frame.Navigated += OnFrameNavigated;

            if (_frame.GetType() == typeof(PhoneApplicationFrame))
            {
                _frame.NavigationStopped += OnFrameNavigationStoppedOrFailed;
            }

            _frame.NavigationFailed += OnFrameNavigationStoppedOrFailed;
            _navigationManager.NavigateToDialog();
        }

        /// <summary>
        /// Frame cleanup runs only if a dialog was opened; DialogClosed fires only if a dialog page
        /// was actually reached, so a navigation that fails earlier raises no event.
        /// </summary>
        private void CloseDialog()
        {
            if (_frame != null)
            {
                _frame.Navigated -= OnFrameNavigated;
                _frame.NavigationStopped -= OnFrameNavigationStoppedOrFailed;
                _frame.NavigationFailed -= OnFrameNavigationStoppedOrFailed;
                var uiElement = _frameContentWhenOpened as UIElement;

                if (uiElement != null)
                {
                    TransitionService.SetNavigationInTransition(uiElement, _savedNavigationInTransition);
                    _savedNavigationInTransition = null;
                    TransitionService.SetNavigationOutTransition(uiElement, _savedNavigationOutTransition);
                    _savedNavigationOutTransition = null;
                }

                _frame = null;
                _frameContentWhenOpened = null;
            }

            if (_dialogPage == null)
            {
                return;
            }

            OnDialogClosed(new DialogClosedEventArgs { ResultPresent = _dialogPage.ResultPresent, Result = _dialogPage.Result });
            _dialogPage = null;
        }

        private void OnFrameNavigated(object sender, NavigationEventArgs e)
        {
            if (e.Content == _frameContentWhenOpened)
            {
                CloseDialog();
                return;
            }

            // Pages reached before an IDialogPage are skipped, and once one is configured, later
            // pages inside the dialog are left alone.
            if (_dialogPage == null)
            {
                _dialogPage = e.Content as IDialogPage;
                if (_dialogPage != null)
                {
                    _dialogPage.DialogButtons = _dialogButtons;
                    _dialogPage.DialogControl = (T)Activator.CreateInstance(typeof(T), _dialogArgs);
                }
            }
        }

        private void OnFrameNavigationStoppedOrFailed(object sender, EventArgs e)
        {
            CloseDialog();
        }
    }
}
