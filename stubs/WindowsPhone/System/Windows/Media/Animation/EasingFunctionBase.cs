// Stands in for Silverlight's System.Windows.Media.Animation.EasingFunctionBase.
namespace System.Windows.Media.Animation
{
    public abstract class EasingFunctionBase : DependencyObject, IEasingFunction
    {
        public EasingMode EasingMode { get; set; }
    }
}
