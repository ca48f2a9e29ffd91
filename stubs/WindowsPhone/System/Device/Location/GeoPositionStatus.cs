// Stand-in for the phone's System.Device.Location.GeoPositionStatus.
namespace System.Device.Location
{
    public enum GeoPositionStatus
    {
        Ready,
        Initializing,
        NoData,
        Disabled
    }
}
