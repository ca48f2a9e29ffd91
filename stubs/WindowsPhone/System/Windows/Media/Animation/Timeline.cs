// Stands in for Silverlight's System.Windows.Media.Animation.Timeline: no rendering, so an animation only sets its end value.
namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }

        /// <summary>Sets the target to the value the animation ends on.</summary>
        internal virtual void ApplyFinal()
        {
        }
    }
}
