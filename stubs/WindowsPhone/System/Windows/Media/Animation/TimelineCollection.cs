// Stands in for Silverlight's System.Windows.Media.Animation.TimelineCollection.
using System.Collections.ObjectModel;

namespace System.Windows.Media.Animation
{
    public sealed class TimelineCollection : Collection<Timeline>
    {
    }
}
