// Stands in for Silverlight's System.Windows.Media.Animation.DoubleAnimation: Begin sets the target property to From, then To.
using System.Reflection;

namespace System.Windows.Media.Animation
{
    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }

        public double? To { get; set; }

        public IEasingFunction EasingFunction { get; set; }

        internal override void ApplyFinal()
        {
            var target = Storyboard.GetTarget(this);
            var path = Storyboard.GetTargetProperty(this);
            var value = To ?? From;
            if (target == null || path == null || value == null)
                return;
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(path.Path + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly);
                var dp = field == null ? null : field.GetValue(null) as DependencyProperty;
                if (dp != null)
                {
                    // It runs from From to To: here it jumps there, through From.
                    if (From.HasValue)
                        target.SetValue(dp, From.Value);
                    target.SetValue(dp, value.Value);
                    return;
                }
            }
        }
    }
}
