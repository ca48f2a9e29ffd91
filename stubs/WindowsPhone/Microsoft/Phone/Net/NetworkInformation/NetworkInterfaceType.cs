// Stand-in for the phone's Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceType (the kinds a phone reports).
using System;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None = 0,
        Ethernet = 6,
        Wireless80211 = 71,
        MobileBroadbandGsm = 145,
        MobileBroadbandCdma = 146
    }
}
