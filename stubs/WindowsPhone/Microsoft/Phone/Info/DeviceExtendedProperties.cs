// Stands in for the phone's Microsoft.Phone.Info.DeviceExtendedProperties: the device's named properties.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        /// <summary>
        /// DeviceUniqueId is 20 bytes, stable for this machine and user; an unknown name throws as on the phone.
        /// </summary>
        public static object GetValue(string propertyName)
        {
            switch (propertyName)
            {
                case "DeviceUniqueId":
                    using (var sha1 = SHA1.Create())
                        return sha1.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                case "DeviceName":
                    return "Stand-in phone";
                case "DeviceManufacturer":
                    return "Stand-in";
                case "DeviceFirmwareVersion":
                case "DeviceHardwareVersion":
                    return "1.0";
            }
            throw new ArgumentOutOfRangeException("propertyName");
        }
    }
}
