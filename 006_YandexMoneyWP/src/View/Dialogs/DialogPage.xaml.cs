/*
 * Hosts a dialog control on a full page and turns the application bar into its confirm, cancel and
 * optional delete buttons. Callers set DialogButtons and DialogControl before the page is shown.
 * On a new navigation the page adds the delete button when it applies, enables the confirm button
 * from the control's HasResult and plays the Open visual state. Every way of closing sets
 * ResultPresent and Result, then plays the Closed state. Result null with ResultPresent true means
 * delete.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Microsoft.Phone.Shell;

namespace Yandex.Money.WP.View.Dialogs
{
    public partial class DialogPage : IDialogPage
    {
        private DialogControlBase _dialogControl;
        private DialogButtons _dialogButtons;

        public DialogPage()
        {
            InitializeComponent();
        }

        public DialogButtons DialogButtons
        {
            set 
            {
                // The value is stored even when there is no application bar, because OnNavigatedTo
                // checks it when deciding on the delete button.
                _dialogButtons = value;

                if (ApplicationBar == null)
                {
                    return;
                }

                // The confirm button is always added first, since UpdateButtonsState treats
                // Buttons[0] as the button to enable or disable.
                ApplicationBar.Buttons.Clear();

                ApplicationBarIconButton okButton;
                switch (value)
                {
                    case DialogButtons.OkCancel:
                        okButton = new ApplicationBarIconButton
                                       {
                                           IconUri = new Uri("/Resources/Images/appbar.check.rest.png", UriKind.Relative),
                                           Text = (string)Application.Current.Resources.MergedDictionaries[1]["OK"]
                                       };
                        break;
                    case DialogButtons.SaveCancel:
                    case DialogButtons.SaveCancelRemove:
                        okButton = new ApplicationBarIconButton
                        {
                            IconUri = new Uri("/Resources/Images/appbar.save.rest.png", UriKind.Relative),
                            Text = (string)Application.Current.Resources.MergedDictionaries[1]["Save"]
                        };
                        break;
                    default:
                        // Any other value leaves the bar empty after the Clear, and
                        // UpdateButtonsState then does nothing.
                        return;
                }

                okButton.Click += ApplicationBarSaveIconButtonClick;
                ApplicationBar.Buttons.Add(okButton);

                ApplicationBarIconButton cancelButton = new ApplicationBarIconButton
                                 {
                                     IconUri = new Uri("/Resources/Images/appbar.close.rest.png", UriKind.Relative),
                                     Text = (string)Application.Current.Resources.MergedDictionaries[1]["Cancel"]
                                 };
                cancelButton.Click += ApplicationBarCancelIconButtonClick;
                ApplicationBar.Buttons.Add(cancelButton);
            }
        }

        public DialogControlBase DialogControl
        {
            set
            {
                _dialogControl = value;
                // Adds the control to LayoutRoot and wires its events: ControlClosed can close the
                // dialog, and ResultChanged refreshes the confirm button.
                LayoutRoot.Children.Add(_dialogControl);
                _dialogControl.ControlClosed += DialogControlClosed;
                _dialogControl.ResultChanged += DialogResultChanged;
            }
        }

        public bool ResultPresent { get; private set; }

        public object Result { get; private set; }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Returning to this page through Back means a page above it was closed, so the page
            // goes back again instead of showing the dialog anew.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }

                return;
            }

            if (e.NavigationMode != System.Windows.Navigation.NavigationMode.New)
            {
                return;
            }

            // The delete button is added only when the control already reports a result at open
            // time and the buttons are SaveCancelRemove. It goes after Cancel, so Buttons[0] stays
            // the confirm button.
            if (ApplicationBar != null && _dialogControl != null
                && _dialogControl.HasResult && _dialogButtons == DialogButtons.SaveCancelRemove)
            {
                ApplicationBarIconButton removeButton = new ApplicationBarIconButton
                {
                    IconUri = new Uri("/Resources/Images/appbar.delete.rest.png", UriKind.Relative),
                    Text = (string)Application.Current.Resources.MergedDictionaries[1]["Delete"]
                };
                removeButton.Click += ApplicationBarRemoveIconButtonClick;
                ApplicationBar.Buttons.Add(removeButton);
            }

            UpdateButtonsState();

            VisualStateManager.GoToState(this, "Open", true);
        }

        private void CloseDialog()
        {
            // Focusing the page takes focus away from the dialog's input boxes before the Closed
            // state starts.
            Focus();
            VisualStateManager.GoToState(this, "Closed", true);
        }

        /// <summary>
        /// Navigation back happens here, not in CloseDialog, which only starts the Closed state.
        /// </summary>
        private void OnClosedStoryboardCompleted(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // The default back navigation is cancelled so the dialog leaves through CloseDialog,
            // treated as a cancel.
            e.Cancel = true;
            ResultPresent = false;
            CloseDialog();
        }

        private void ApplicationBarSaveIconButtonClick(object sender, EventArgs e)
        {
            ResultPresent = true;
            Result = _dialogControl.Result;
            CloseDialog();
        }

        private void ApplicationBarCancelIconButtonClick(object sender, EventArgs e)
        {
            ResultPresent = false;
            CloseDialog();
        }

        private void ApplicationBarRemoveIconButtonClick(object sender, EventArgs e)
        {
            ResultPresent = true;
            // ResultPresent true with a null Result is how removal is told apart from cancel,
            // which leaves ResultPresent false.
            Result = null;
            CloseDialog();
        }

        private void DialogControlClosed(object sender, EventArgs eventArgs)
        {
            // The control may ask to close before it is complete, and the request is ignored in
            // that case.
            if (!_dialogControl.HasResult)
            {
                return;
            }

            ResultPresent = true;
            Result = _dialogControl.Result;
            CloseDialog();
        }

        private void DialogResultChanged(object sender, EventArgs e)
        {
            UpdateButtonsState();
        }

        private void UpdateButtonsState()
        {
            // There is nothing to update until DialogButtons has filled the bar.
            if (ApplicationBar == null || ApplicationBar.Buttons.Count == 0)
            {
                return;
            }

            if (_dialogControl == null)
            {
                // Without a dialog control, every button, Cancel included, is disabled.
                foreach (IApplicationBarIconButton iconButton in ApplicationBar.Buttons)
                {
                    iconButton.IsEnabled = false;
                }

                return;
            }

            IApplicationBarIconButton okButton = ApplicationBar.Buttons[0] as IApplicationBarIconButton;
            if (okButton == null)
            {
                return;
            }

            // Only the confirm button follows HasResult; Cancel and Delete stay enabled.
            okButton.IsEnabled = _dialogControl.HasResult;
        }
    }
}
