// Stands in for Silverlight's System.Windows.Media.Animation.Storyboard: no rendering, so Begin completes at once.
namespace System.Windows.Media.Animation
{
    public sealed class Storyboard : DependencyObject
    {
        static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard), null);
        static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);

        public Storyboard()
        {
            Children = new TimelineCollection();
        }

        public TimelineCollection Children { get; private set; }

        public static void SetTarget(Timeline timeline, DependencyObject value)
        {
            timeline.SetValue(TargetProperty, value);
        }

        internal static DependencyObject GetTarget(Timeline timeline)
        {
            return (DependencyObject)timeline.GetValue(TargetProperty);
        }

        public static void SetTargetProperty(Timeline timeline, PropertyPath path)
        {
            timeline.SetValue(TargetPropertyProperty, path);
        }

        public static PropertyPath GetTargetProperty(Timeline timeline)
        {
            return (PropertyPath)timeline.GetValue(TargetPropertyProperty);
        }

        public event EventHandler Completed;

        public void Pause()
        {
        }

        public void Begin()
        {
            foreach (var child in Children)
                child.ApplyFinal();
            if (Completed != null)
                Completed(this, EventArgs.Empty);
        }
    }
}
