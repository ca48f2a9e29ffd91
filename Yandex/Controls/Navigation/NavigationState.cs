using System;
using Microsoft.Phone.Controls;

namespace Yandex.Controls.Navigation
{
	/// <summary>
	/// One screen of the app: the page's address and how to set the page up.
	/// </summary>
	public abstract class NavigationState
	{
		public abstract Uri Uri { get; }

		public abstract bool TryInitialize(PhoneApplicationPage page, bool activating);
	}
}
