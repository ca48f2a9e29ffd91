// Stands in for Silverlight's System.Windows.Media.Animation.EasingMode.
namespace System.Windows.Media.Animation
{
    public enum EasingMode
    {
        EaseOut,
        EaseIn,
        EaseInOut
    }
}
