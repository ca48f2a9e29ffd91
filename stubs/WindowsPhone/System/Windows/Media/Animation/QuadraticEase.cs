// Stands in for Silverlight's System.Windows.Media.Animation.QuadraticEase.
namespace System.Windows.Media.Animation
{
    public sealed class QuadraticEase : EasingFunctionBase
    {
    }
}
