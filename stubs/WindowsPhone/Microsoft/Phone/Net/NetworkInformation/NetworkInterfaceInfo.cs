// Stand-in for the phone's Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceInfo.
using System;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public class NetworkInterfaceInfo
    {
        internal NetworkInterfaceInfo(ConnectState state, NetworkInterfaceSubType subtype)
        {
            InterfaceState = state;
            InterfaceSubtype = subtype;
        }

        public ConnectState InterfaceState { get; private set; }

        public NetworkInterfaceSubType InterfaceSubtype { get; private set; }
    }
}
