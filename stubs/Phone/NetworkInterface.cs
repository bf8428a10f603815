// Stands in for Microsoft.Phone.Net.NetworkInformation.NetworkInterface (Windows Phone 7): the
// type of network the phone is connected through, read here from this machine's interfaces.
using System;
using OperationalStatus = System.Net.NetworkInformation.OperationalStatus;
using SystemNetworkInterface = System.Net.NetworkInformation.NetworkInterface;
using SystemNetworkInterfaceType = System.Net.NetworkInformation.NetworkInterfaceType;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None,
        Ethernet,
        Wireless80211
    }

    public static class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get
            {
                // The first interface that is up, leaving out loopback, counts as the connection.
                foreach (SystemNetworkInterface nic in SystemNetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != SystemNetworkInterfaceType.Loopback)
                    {
                        return nic.NetworkInterfaceType == SystemNetworkInterfaceType.Wireless80211 ? NetworkInterfaceType.Wireless80211 : NetworkInterfaceType.Ethernet;
                    }
                }
                return NetworkInterfaceType.None;
            }
        }
    }
}
