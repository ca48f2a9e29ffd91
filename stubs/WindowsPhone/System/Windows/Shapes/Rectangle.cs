// Stands in for Silverlight's System.Windows.Shapes.Rectangle.
namespace System.Windows.Shapes
{
    public sealed class Rectangle : Shape
    {
    }
}
