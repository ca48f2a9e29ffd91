using Microsoft.Phone.Controls;

namespace Yandex.Controls.Navigation
{
	/// <summary>
	/// Navigates the root frame by states and keeps them for saving and restoring.
	/// </summary>
	public interface INavigationService
	{
		bool CanGoBack { get; }

		void Init(PhoneApplicationFrame frame, NavigationState firstState);

		void Navigate(NavigationState state);

		void GoBack();

		void RemoveBackEntry();

		void SaveStates();

		void LoadStates();
	}
}
