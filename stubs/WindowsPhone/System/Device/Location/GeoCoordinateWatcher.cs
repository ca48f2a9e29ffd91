// Stand-in for the phone's System.Device.Location.GeoCoordinateWatcher: the phone is at the position set in PhonePosition, else it has no fix and Position stays unknown.
namespace System.Device.Location
{
    public class GeoCoordinateWatcher
    {
        /// <summary>The phone's position, set by the process; none (null) leaves every watcher without a fix.</summary>
        public static GeoCoordinate PhonePosition { get; set; }

        public double MovementThreshold { get; set; }

        public GeoPosition<GeoCoordinate> Position { get; private set; } = new GeoPosition<GeoCoordinate>(DateTimeOffset.MinValue, GeoCoordinate.Unknown);

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        /// <summary>Starts watching: with a phone position, the watcher becomes Ready at once, as in TryStart.</summary>
        public void Start()
        {
            TryStart(false, TimeSpan.Zero);
        }

        /// <summary>
        /// With a phone position, the watcher becomes Ready and reports that position at once; with none, no fix
        /// comes within any timeout and it returns false.
        /// </summary>
        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout)
        {
            GeoCoordinate location = PhonePosition;
            if (location == null)
                return false;
            Position = new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, location);
            if (StatusChanged != null)
                StatusChanged(this, new GeoPositionStatusChangedEventArgs(GeoPositionStatus.Ready));
            if (PositionChanged != null)
                PositionChanged(this, new GeoPositionChangedEventArgs<GeoCoordinate>(Position));
            return true;
        }
    }
}
