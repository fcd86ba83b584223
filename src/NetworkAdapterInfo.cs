/*
 * Lists the machine's IPv4 addresses on interfaces whose status is Up, one NetworkAdapter per
 * address, so an interface with two IPv4 addresses yields two entries.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Dorvoza
{
    /// <summary>
    /// The machine's network interfaces that are up and have an IPv4 address.
    /// </summary>
    public static class NetworkAdapterInfo
    {
        /// <summary>
        /// Builds a new list on every read, so it shows the interfaces as they are at that moment.
        /// </summary>
        public static List<NetworkAdapter> Adapters
        {
            get
            {
                var result = new List<NetworkAdapter>();
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != OperationalStatus.Up) continue;
                    foreach (var ip in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                        result.Add(new NetworkAdapter(nic, ip.Address, ip.IPv4Mask));
                    }
                }
                return result;
            }
        }
    }
}
