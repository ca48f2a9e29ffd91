// Stands in for Silverlight's System.Windows.Interop.SilverlightHost (Application.Current.Host).
namespace System.Windows.Interop
{
    public sealed class SilverlightHost
    {
        public SilverlightHost()
        {
            Settings = new Settings();
            Content = new Content();
        }

        public Settings Settings { get; private set; }

        public Content Content { get; private set; }
    }
}
