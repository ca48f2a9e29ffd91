// Stands in for Silverlight's System.Windows.Media.Stretch.
namespace System.Windows.Media
{
    public enum Stretch
    {
        None = 0,
        Fill = 1,
        Uniform = 2,
        UniformToFill = 3
    }
}
