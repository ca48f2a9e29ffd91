// Stands in for Silverlight's System.Windows.Duration.
namespace System.Windows
{
    public struct Duration
    {
        readonly TimeSpan? _timeSpan;

        public Duration(TimeSpan timeSpan)
        {
            _timeSpan = timeSpan;
        }

        public static Duration Automatic
        {
            get { return new Duration(); }
        }

        public TimeSpan TimeSpan
        {
            get { return _timeSpan ?? TimeSpan.Zero; }
        }

        public static implicit operator Duration(TimeSpan timeSpan)
        {
            return new Duration(timeSpan);
        }
    }
}
