// Stands in for Silverlight's System.Windows.Deployment (Deployment.Current.Dispatcher).
namespace System.Windows
{
    public sealed class Deployment : DependencyObject
    {
        static readonly Deployment _current = new Deployment();

        public static Deployment Current
        {
            get { return _current; }
        }
    }
}
