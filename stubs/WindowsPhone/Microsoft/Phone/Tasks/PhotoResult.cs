// Stands in for the phone's Microsoft.Phone.Tasks.PhotoResult: the photo a chooser returned.
using System.IO;

namespace Microsoft.Phone.Tasks
{
    public class PhotoResult : TaskEventArgs
    {
        public PhotoResult(TaskResult taskResult)
            : base(taskResult)
        {
        }

        public Stream ChosenPhoto { get; set; }

        public string OriginalFileName { get; set; }
    }
}
