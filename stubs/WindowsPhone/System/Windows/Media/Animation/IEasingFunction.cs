// Stands in for Silverlight's System.Windows.Media.Animation.IEasingFunction.
namespace System.Windows.Media.Animation
{
    public interface IEasingFunction
    {
    }
}
