// Stands in for the phone's Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation: the network is available.
using System;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class DeviceNetworkInformation
    {
        private static bool _isNetworkAvailable = true;

        /// <summary>The phone host may switch the network off, as the phone's flight mode would.</summary>
        public static bool IsNetworkAvailable
        {
            get { return _isNetworkAvailable; }
            set
            {
                _isNetworkAvailable = value;
                if (NetworkAvailabilityChanged != null)
                    NetworkAvailabilityChanged(null, new NetworkNotificationEventArgs(value ? NetworkNotificationType.InterfaceConnected : NetworkNotificationType.InterfaceDisconnected));
            }
        }

        public static event EventHandler<NetworkNotificationEventArgs> NetworkAvailabilityChanged;

        public static string CellularMobileOperator
        {
            get { return "Stand-in operator"; }
        }
    }
}
