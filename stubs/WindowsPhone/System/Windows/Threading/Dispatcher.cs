// Stands in for Silverlight's System.Windows.Threading.Dispatcher: a queue that the UI thread (the phone host) runs.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        static readonly Dispatcher _current = new Dispatcher();

        /// <summary>The shortest time between two ticks of a timer, as the phone ticks no faster than its frames.</summary>
        static readonly TimeSpan Frame = TimeSpan.FromMilliseconds(16);

        readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
        readonly AutoResetEvent _queued = new AutoResetEvent(false);
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

        /// <summary>Async operations started on the UI thread and not yet completed (see DispatcherSynchronizationContext).</summary>
        internal int PendingOperations;
        Thread _uiThread;

        Dispatcher()
        {
        }

        internal static Dispatcher Current
        {
            get { return _current; }
        }

        public bool CheckAccess()
        {
            return _uiThread == null || _uiThread == Thread.CurrentThread;
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            _queue.Enqueue(a);
            _queued.Set();
            return new DispatcherOperation();
        }

        /// <summary>
        /// The phone's UI loop, called by the phone host on its UI thread: runs what is queued and the timers that
        /// are due, until nothing has been queued for <paramref name="quiet"/> (work on other threads, such as web
        /// requests, queues its answers back here) or <paramref name="timeout"/> has passed. Exceptions from queued
        /// work go to Application.UnhandledException as on the phone. Returns the number of items run.
        /// While async operations started on the UI thread are pending, or <paramref name="busy"/> says that work is
        /// still going on elsewhere, the quiet time starts again.
        /// </summary>
        public static int RunPending(TimeSpan quiet, TimeSpan timeout, Func<bool> busy)
        {
            var d = _current;
            d._uiThread = Thread.CurrentThread;
            DispatcherSynchronizationContext.Install();
            return d.RunUntilQuiet(quiet, timeout, busy);
        }

        int RunUntilQuiet(TimeSpan quiet, TimeSpan timeout, Func<bool> busy)
        {
            int count = 0;
            var end = DateTime.UtcNow + timeout;
            var quietEnd = DateTime.UtcNow + quiet;
            while (DateTime.UtcNow < end)
            {
                Action action;
                if (_queue.TryDequeue(out action))
                {
                    count++;
                    Run(action);
                    quietEnd = DateTime.UtcNow + quiet;
                    continue;
                }
                if (RunDueTimer())
                {
                    count++;
                    continue;
                }
                var now = DateTime.UtcNow;
                if (now >= quietEnd && (Volatile.Read(ref PendingOperations) > 0 || busy != null && busy()))
                    quietEnd = now + quiet;
                else if (now >= quietEnd)
                    break;
                var wait = quietEnd < end ? quietEnd - now : end - now;
                var timerDue = NextTimerDue();
                if (timerDue.HasValue && timerDue.Value - now < wait)
                    wait = timerDue.Value - now;
                if (wait > TimeSpan.Zero)
                    _queued.WaitOne(wait);
            }
            return count;
        }

        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (e is System.Reflection.TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                if (!Application.RaiseUnhandledException(e))
                    throw;
            }
        }

        bool RunDueTimer()
        {
            DispatcherTimer due = null;
            lock (Timers)
            {
                var now = DateTime.UtcNow;
                foreach (var timer in Timers)
                {
                    if (timer.Due <= now)
                    {
                        due = timer;
                        break;
                    }
                }
                if (due != null)
                    due.Due = now + (due.Interval > Frame ? due.Interval : Frame);
            }
            if (due == null)
                return false;
            Run(due.RaiseTick);
            return true;
        }

        DateTime? NextTimerDue()
        {
            lock (Timers)
            {
                DateTime? next = null;
                foreach (var timer in Timers)
                {
                    if (!next.HasValue || timer.Due < next.Value)
                        next = timer.Due;
                }
                return next;
            }
        }
    }
}
