// Stands in for Silverlight's System.Windows.DataTemplate.
namespace System.Windows
{
    public class DataTemplate : FrameworkTemplate
    {
    }
}
