// Stand-in for the phone's Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceList: one connected Wi-Fi interface.
using System;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public class NetworkInterfaceList
    {
        private readonly NetworkInterfaceInfo[] _interfaces = { new NetworkInterfaceInfo(ConnectState.Connected, NetworkInterfaceSubType.WiFi) };
        private int _index = -1;

        public NetworkInterfaceInfo Current
        {
            get { return _interfaces[_index]; }
        }

        public bool MoveNext()
        {
            return ++_index < _interfaces.Length;
        }

        public void Reset()
        {
            _index = -1;
        }

        public void Dispose()
        {
        }
    }
}
