// Stands in for Silverlight's System.Windows.Controls.ItemsPanelTemplate: the XAML of an ItemsControl's items host.
namespace System.Windows.Controls
{
    public sealed class ItemsPanelTemplate : FrameworkTemplate
    {
    }
}
