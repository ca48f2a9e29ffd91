using System.ComponentModel;

namespace Yandex.MVVM.Interfaces
{
	/// <summary>
	/// A view model the views bind to; the page tells it when it is shown and left.
	/// </summary>
	public interface IViewModelBase : INotifyPropertyChanged
	{
		RelayCommand HandleNavigatedTo { get; }

		RelayCommand HandleNavigatedFrom { get; }
	}
}
