using System;
using System.Threading;

namespace Yandex.Threading.Interfaces
{
	/// <summary>
	/// Runs work on the UI thread.
	/// </summary>
	public interface IUiDispatcher
	{
		void BeginInvoke(Action action);

		void Invoke(SendOrPostCallback callback, object state = null);
	}
}
