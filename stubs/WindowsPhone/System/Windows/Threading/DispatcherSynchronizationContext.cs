// Stands in for Silverlight's System.Windows.Threading.DispatcherSynchronizationContext: the UI thread's context; posts go to the UI queue, and the async operations started under it (BackgroundWorker, WebClient) are counted until they complete.
using System.Threading;

namespace System.Windows.Threading
{
    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state)
        {
            Dispatcher.Current.BeginInvoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref Dispatcher.Current.PendingOperations);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref Dispatcher.Current.PendingOperations);
        }

        /// <summary>Makes it the current thread's context (the UI thread: where App is created and the queue runs).</summary>
        internal static void Install()
        {
            if (!(Current is DispatcherSynchronizationContext))
                SetSynchronizationContext(new DispatcherSynchronizationContext());
        }
    }
}
