/*
 * Forwards taps and context-menu clicks on the account panel to commands on the main view model,
 * which the host supplies through ViewModel. It also lets the user pick an avatar photo. The photo
 * chooser is created once in the constructor, and when a pick succeeds its Completed handler
 * passes the chosen photo stream to the account view model's SetAvatarImageCommand. Only the
 * chooser callback checks the view model for null, so it must be assigned before any gesture or
 * menu handler runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Tasks;
using Yandex.Common;
using Yandex.Money.WP.ViewModel.Interfaces;

namespace Yandex.Money.WP.View.Controls
{
    public partial class AccountInfoControl : UserControl
    {
        /// <summary>
        /// A single chooser instance with a single Completed subscription serves every avatar
        /// click.
        /// </summary>
        private readonly PhotoChooserTask _photoChooser; 

        private IMainViewModel _viewModel;

		
        /// <summary>
        /// Write-only: the hosting page assigns the view model, and there is no getter to read it
        /// back.
        /// </summary>
        public IMainViewModel ViewModel
        {
            set { _viewModel = value; }
        }

        
        public AccountInfoControl()
		{
			InitializeComponent();

		    _photoChooser = new PhotoChooserTask();
            _photoChooser.Completed += (s, e) =>
            {
                // Cancelled or failed picks are dropped, and so are results that arrive before a
                // view model is set.
                if (e.TaskResult != TaskResult.OK || _viewModel == null)
                {
                    return;
                }
                _viewModel.AccountInfoViewModel.SetAvatarImageCommand.Execute(e.ChosenPhoto);
            };
		}


        private void AvatarClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // Show can throw InvalidOperationException. It is logged and swallowed so that a tap
            // cannot crash the control.
            try
            {
                _photoChooser.Show();
            }
            catch(InvalidOperationException ex)
            {
                Logger.TrackException(ex);
            }
        }


        private void SumTap(object sender, GestureEventArgs e)
        {
            // Tapping the balance runs the same update command as the update menu item.
            _viewModel.AccountInfoViewModel.UpdateCommand.Execute(null);
        }


        private void LoginTap(object sender, GestureEventArgs e)
        {
            _viewModel.ShowIdentificationInfoCommand.Execute(null);
        }


        private void MenuItemUpdateAccountInfoClick(object sender, RoutedEventArgs e)
        {
            _viewModel.AccountInfoViewModel.UpdateCommand.Execute(null);
        }


        private void MenuItemDepositClick(object sender, RoutedEventArgs e)
        {
            _viewModel.DepositCommand.Execute(null);
        }


        private void MenuItemDirectPaymentClick(object sender, RoutedEventArgs e)
        {
            _viewModel.CreateDirectPaymentCommand.Execute(null);
        }


        private void MenuItemCopyAccountNumberClick(object sender, RoutedEventArgs e)
        {
            _viewModel.AccountInfoViewModel.CopyAccountNumberCommand.Execute(null);
        }


        private void MenuItemLogoutClick(object sender, RoutedEventArgs e)
        {
            _viewModel.LogoutCommand.Execute(null);
        }
        
        
        private void MenuItemIdentifyAccountClick(object sender, RoutedEventArgs e)
        {
            _viewModel.IdentifyAccountCommand.Execute(null);
        }
	}
}
