using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Yandex.Serialization.Interfaces;

namespace Yandex.Controls.Navigation
{
	/// <summary>
	/// Keeps one state per page of the frame's journal (the last one is the page shown) and gives
	/// each page its state once the frame has navigated to it.
	/// </summary>
	public class NavigationService : INavigationService
	{
		private const string StatesFileName = "NavigationStates.dat";

		private readonly IGenericXmlSerializer<NavigationState[]> _serializer;
		private readonly List<NavigationState> _states = new List<NavigationState>();
		private PhoneApplicationFrame _frame;
		private NavigationState _pendingState;
		private bool _activating;
		private bool _stopped;
		private int _pagesWithoutState;

		public NavigationService(IGenericXmlSerializer<NavigationState[]> serializer)
		{
			_serializer = serializer;
		}

		public bool CanGoBack
		{
			get { return _frame.CanGoBack; }
		}

		/// <summary>A new root frame starts with an empty journal, so no state is kept from another.</summary>
		public void Init(PhoneApplicationFrame frame, NavigationState firstState)
		{
			if (_frame != null)
				_frame.Navigated -= FrameNavigated;
			_states.Clear();
			_pendingState = null;
			_pagesWithoutState = 0;
			_frame = frame;
			_frame.Navigated += FrameNavigated;
			Navigate(firstState);
		}

		public void Navigate(NavigationState state)
		{
			_pendingState = state;
			_frame.Navigate(state.Uri);
		}

		public void GoBack()
		{
			_frame.GoBack();
		}

		public void RemoveBackEntry()
		{
			_frame.RemoveBackEntry();
			if (_states.Count > 1)
				_states.RemoveAt(_states.Count - 2);
		}

		public void SaveStates()
		{
			using (var store = IsolatedStorageFile.GetUserStoreForApplication())
			using (var stream = store.CreateFile(StatesFileName))
			{
				_serializer.Serialize(_states.ToArray(), stream);
			}
		}

		public void LoadStates()
		{
			NavigationState[] states;
			using (var store = IsolatedStorageFile.GetUserStoreForApplication())
			{
				if (!store.FileExists(StatesFileName))
					return;
				using (var stream = store.OpenFile(StatesFileName, FileMode.Open))
				{
					states = _serializer.Deserialize(stream);
				}
			}
			if (states == null || states.Length == 0)
				return;

			// The page shown when the app was left is built again from its state.
			_states.Clear();
			_states.AddRange(states.Take(states.Length - 1));
			_activating = true;
			Navigate(states[states.Length - 1]);
		}

		private void FrameNavigated(object sender, NavigationEventArgs e)
		{
			if (e.NavigationMode == NavigationMode.Back)
			{
				if (_pagesWithoutState > 0)
					_pagesWithoutState--;
				else if (_states.Count > 0)
					_states.RemoveAt(_states.Count - 1);
			}
			else if (_pendingState == null && e.NavigationMode == NavigationMode.New)
			{
				// A page the frame was sent to directly (a picker's page) has no state of its own.
				_pagesWithoutState++;
				return;
			}
			else if (_pendingState != null)
			{
				// A navigation asked for while an earlier one was pending stops that one (the start page
				// when the app is activated): the earlier page gets no state and leaves the journal.
				if (_pendingState.Uri != e.Uri)
				{
					_stopped = true;
					return;
				}
				if (_stopped)
					_frame.RemoveBackEntry();
				_stopped = false;
				_states.Add(_pendingState);
				_pendingState = null;
			}

			var page = e.Content as PhoneApplicationPage;
			if (page != null && _states.Count > 0)
				_states[_states.Count - 1].TryInitialize(page, _activating);
			_activating = false;
		}
	}
}
