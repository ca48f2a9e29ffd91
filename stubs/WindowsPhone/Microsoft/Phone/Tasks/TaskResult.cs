// Stands in for the phone's Microsoft.Phone.Tasks.TaskResult.
namespace Microsoft.Phone.Tasks
{
    public enum TaskResult
    {
        None,
        OK,
        Cancel
    }
}
