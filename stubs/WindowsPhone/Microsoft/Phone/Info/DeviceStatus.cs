// Stands in for the phone's Microsoft.Phone.Info.DeviceStatus: the stand-in phone has no hardware keyboard.
namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
        public static bool IsKeyboardPresent
        {
            get { return false; }
        }

        public static bool IsKeyboardDeployed
        {
            get { return false; }
        }
    }
}
