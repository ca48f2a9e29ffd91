// Stands in for Silverlight's System.Windows.Threading.DispatcherOperation (the handle BeginInvoke returns).
namespace System.Windows.Threading
{
    public class DispatcherOperation
    {
    }
}
