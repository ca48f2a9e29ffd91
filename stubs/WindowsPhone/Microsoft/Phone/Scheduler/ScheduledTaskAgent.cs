// Stand-in for the phone's Microsoft.Phone.Scheduler.ScheduledTaskAgent: Invoke runs OnInvoke as the scheduler does and NotifyComplete/Abort are recorded.
using System;

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledTaskAgent
    {
        public bool Completed { get; private set; }

        public bool Aborted { get; private set; }

        /// <summary>True once the agent has called NotifyComplete or Abort.</summary>
        public bool Ended
        {
            get { return Completed || Aborted; }
        }

        /// <summary>The scheduler's call.</summary>
        public void Invoke(ScheduledTask task)
        {
            OnInvoke(task);
        }

        protected internal abstract void OnInvoke(ScheduledTask task);

        protected void NotifyComplete()
        {
            Completed = true;
        }

        protected void Abort()
        {
            Aborted = true;
        }
    }
}
