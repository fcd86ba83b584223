using System.Net;
using System.Net.NetworkInformation;

namespace Dorvoza
{
    /// <summary>
    /// A network interface that is up, with its IPv4 address; the finders search from that address.
    /// </summary>
    public class NetworkAdapter
    {
        public string Name { get; private set; }
        public string Description { get; private set; }
        public IPAddress Address { get; private set; }
        public IPAddress Mask { get; private set; }

        public NetworkAdapter(NetworkInterface nic, IPAddress address, IPAddress mask)
        {
            Name = nic.Name;
            Description = nic.Description;
            Address = address;
            Mask = mask;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Name, Address);
        }
    }
}
