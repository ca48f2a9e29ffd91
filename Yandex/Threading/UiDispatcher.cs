using System;
using System.Threading;
using System.Windows;
using Yandex.Threading.Interfaces;

namespace Yandex.Threading
{
	/// <summary>
	/// The UI thread's dispatcher of the running application.
	/// </summary>
	public class UiDispatcher : IUiDispatcher
	{
		public void BeginInvoke(Action action)
		{
			Deployment.Current.Dispatcher.BeginInvoke(action);
		}

		public void Invoke(SendOrPostCallback callback, object state = null)
		{
			var dispatcher = Deployment.Current.Dispatcher;
			if (dispatcher.CheckAccess())
			{
				callback(state);
				return;
			}
			using (var done = new ManualResetEvent(false))
			{
				dispatcher.BeginInvoke(() =>
				{
					try
					{
						callback(state);
					}
					finally
					{
						done.Set();
					}
				});
				done.WaitOne();
			}
		}
	}
}
