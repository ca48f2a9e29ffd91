// Stand-in for the phone's Microsoft.Phone.Net.NetworkInformation.NetworkNotificationEventArgs.
using System;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public class NetworkNotificationEventArgs : EventArgs
    {
        public NetworkNotificationEventArgs(NetworkNotificationType notificationType)
        {
            NotificationType = notificationType;
        }

        public NetworkNotificationType NotificationType { get; private set; }
    }
}
