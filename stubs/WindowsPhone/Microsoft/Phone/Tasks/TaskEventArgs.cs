// Stands in for the phone's Microsoft.Phone.Tasks.TaskEventArgs: how a chooser ended.
using System;

namespace Microsoft.Phone.Tasks
{
    public class TaskEventArgs : EventArgs
    {
        public TaskEventArgs(TaskResult taskResult)
        {
            TaskResult = taskResult;
        }

        public TaskResult TaskResult { get; private set; }
    }
}
