// Stands in for Silverlight's System.Windows.Media.Animation.EasingFunctionBase.
namespace System.Windows.Media.Animation
{
    public abstract class EasingFunctionBase : DependencyObject, IEasingFunction
    {
        public EasingMode EasingMode { get; set; }

        public double Ease(double normalizedTime)
        {
            switch (EasingMode)
            {
                case EasingMode.EaseIn:
                    return EaseInCore(normalizedTime);
                case EasingMode.EaseOut:
                    return 1.0 - EaseInCore(1.0 - normalizedTime);
                default:
                    return normalizedTime < 0.5 ? EaseInCore(normalizedTime * 2.0) / 2.0 : (1.0 - EaseInCore((1.0 - normalizedTime) * 2.0)) / 2.0 + 0.5;
            }
        }

        protected abstract double EaseInCore(double normalizedTime);
    }
}
