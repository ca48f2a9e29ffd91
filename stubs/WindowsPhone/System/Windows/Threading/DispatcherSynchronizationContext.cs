// Stands in for Silverlight's System.Windows.Threading.DispatcherSynchronizationContext: posts to the UI queue.
using System.Threading;

namespace System.Windows.Threading
{
    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state)
        {
            Dispatcher.Current.BeginInvoke(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Dispatcher.Current.CheckAccess())
                d(state);
            else
                base.Send(d, state);
        }
    }
}
