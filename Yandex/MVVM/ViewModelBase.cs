using System.ComponentModel;
using Yandex.MVVM.Interfaces;
using Yandex.Threading.Interfaces;

namespace Yandex.MVVM
{
	/// <summary>
	/// Base view model: raises PropertyChanged, keeps the UI dispatcher and hands the page's
	/// navigation on to NavigatedToHandler/NavigatedFromHandler.
	/// </summary>
	public class ViewModelBase : IViewModelBase
	{
		protected readonly IUiDispatcher _uiDispatcher;
		private RelayCommand _handleNavigatedTo;
		private RelayCommand _handleNavigatedFrom;

		protected ViewModelBase(IUiDispatcher uiDispatcher)
		{
			_uiDispatcher = uiDispatcher;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public RelayCommand HandleNavigatedTo
		{
			get { return _handleNavigatedTo ?? (_handleNavigatedTo = new RelayCommand(NavigatedToHandler)); }
		}

		public RelayCommand HandleNavigatedFrom
		{
			get { return _handleNavigatedFrom ?? (_handleNavigatedFrom = new RelayCommand(NavigatedFromHandler)); }
		}

		protected virtual void NavigatedToHandler()
		{
		}

		protected virtual void NavigatedFromHandler()
		{
		}

		protected void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
