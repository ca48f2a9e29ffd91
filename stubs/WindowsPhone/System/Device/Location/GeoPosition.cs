// Stand-in for the phone's System.Device.Location.GeoPosition<T>.
namespace System.Device.Location
{
    public class GeoPosition<T>
    {
        public GeoPosition(DateTimeOffset timestamp, T location)
        {
            Location = location;
        }

        public T Location { get; private set; }
    }
}
