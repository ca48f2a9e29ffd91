/*
 * Code-behind for the start page, holding a view model reference that can only be set from
 * outside. When StartPageLoaded runs, it executes the view model's TryRestoreSessionCommand and
 * does nothing if no view model has been assigned.
 */
using Yandex.Money.WP.Ioc;
using Yandex.Money.WP.ViewModel.Interfaces;
using Microsoft.Phone.Controls;
using System.Windows;

namespace Yandex.Money.WP.View
{
    public partial class StartPage : PhoneApplicationPage
    {
        #region Instance Fields

        IStartViewModel _viewModel;

        #endregion

        public StartPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Write-only property, so the page cannot read the view model back.
        /// </summary>
        public IStartViewModel ViewModel
        {
            set
            {
                _viewModel = value;
            }
        }

		#region Private event methods

        /// <summary>
        /// The null check covers a handler call that comes before ViewModel has been set.
        /// </summary>
        private void StartPageLoaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.TryRestoreSessionCommand.Execute(null);
            }
        }

		#endregion
    }
}
