// Stand-in for the phone's Microsoft.Phone.Scheduler.ScheduledTask: the task the scheduler hands to the agent.
using System;

namespace Microsoft.Phone.Scheduler
{
    public class ScheduledTask
    {
        public ScheduledTask(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
