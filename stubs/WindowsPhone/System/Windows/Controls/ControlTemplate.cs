// Stands in for Silverlight's System.Windows.Controls.ControlTemplate.
namespace System.Windows.Controls
{
    public sealed class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }
}
