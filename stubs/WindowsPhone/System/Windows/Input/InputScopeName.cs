// Stands in for Silverlight's System.Windows.Input.InputScopeName.
namespace System.Windows.Input
{
    public sealed class InputScopeName : DependencyObject
    {
        public InputScopeNameValue NameValue { get; set; }
    }
}
