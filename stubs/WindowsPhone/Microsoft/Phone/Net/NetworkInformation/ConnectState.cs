// Stand-in for the phone's Microsoft.Phone.Net.NetworkInformation.ConnectState.
using System;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum ConnectState
    {
        Disconnected,
        Connected
    }
}
