// Stands in for Silverlight's System.Windows.SetterBase.
namespace System.Windows
{
    public abstract class SetterBase : DependencyObject
    {
    }
}
