// Stands in for Silverlight's System.Windows.Controls.Primitives.GeneratorDirection.
namespace System.Windows.Controls.Primitives
{
    public enum GeneratorDirection
    {
        Forward,
        Backward
    }
}
