// Stand-in for the phone's Microsoft.Phone.Net.NetworkInformation.NetworkNotificationType.
namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkNotificationType
    {
        InterfaceConnected,
        InterfaceDisconnected,
        CharacteristicUpdate
    }
}
