// Stands in for Silverlight's System.Windows.Threading.DispatcherTimer: Tick runs on the UI queue when due.
namespace System.Windows.Threading
{
    public class DispatcherTimer
    {
        internal DateTime Due;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled { get; private set; }

        public event EventHandler Tick;

        public void Start()
        {
            var timers = Dispatcher.Current.Timers;
            lock (timers)
            {
                Due = DateTime.UtcNow + Interval;
                if (!IsEnabled)
                    timers.Add(this);
                IsEnabled = true;
            }
        }

        public void Stop()
        {
            var timers = Dispatcher.Current.Timers;
            lock (timers)
            {
                timers.Remove(this);
                IsEnabled = false;
            }
        }

        internal void RaiseTick()
        {
            var handler = Tick;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
