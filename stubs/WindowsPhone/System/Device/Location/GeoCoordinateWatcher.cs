// Stand-in for the phone's System.Device.Location.GeoCoordinateWatcher: no fix, Position stays unknown.
namespace System.Device.Location
{
    public class GeoCoordinateWatcher
    {
        public double MovementThreshold { get; set; }

        public GeoPosition<GeoCoordinate> Position { get; } = new GeoPosition<GeoCoordinate>(DateTimeOffset.MinValue, GeoCoordinate.Unknown);

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        /// <summary>
        /// Returns false: no fix comes within any timeout.
        /// </summary>
        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout)
        {
            return false;
        }
    }
}
