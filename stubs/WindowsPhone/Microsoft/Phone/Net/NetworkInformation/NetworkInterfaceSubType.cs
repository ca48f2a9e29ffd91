// Stand-in for the phone's Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceSubType.
using System;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceSubType
    {
        Unknown,
        Cellular_GPRS,
        Cellular_1XRTT,
        Cellular_EVDO,
        Cellular_EDGE,
        Cellular_3G,
        Cellular_HSPA,
        Cellular_EVDV,
        Desktop_PassThru,
        WiFi,
        Cellular_LTE,
        Cellular_EHRPD
    }
}
