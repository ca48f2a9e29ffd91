// Stands in for Silverlight's System.Windows.Interop.Content (Host.Content): the phone's screen size.
namespace System.Windows.Interop
{
    public sealed class Content
    {
        public double ActualWidth
        {
            get { return 480; }
        }

        public double ActualHeight
        {
            get { return 800; }
        }
    }
}
