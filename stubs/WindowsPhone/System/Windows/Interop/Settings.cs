// Stands in for Silverlight's System.Windows.Interop.Settings (Host.Settings).
namespace System.Windows.Interop
{
    public sealed class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}
