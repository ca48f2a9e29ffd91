// Stand-in for the phone's Microsoft.Phone.Net.NetworkInformation.NetworkInterface: the phone is on Wi-Fi.
using System;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get { return NetworkInterfaceType.Wireless80211; }
        }
    }
}
