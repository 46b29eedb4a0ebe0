using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Tallavel.Access.BusinessLogic.ConfigurationHandling
{
    /// <summary>
    /// A network card the user can log on through, with its first IPv4 address.
    /// </summary>
    public class NetworkInterfaceWrapper
    {
        public NetworkInterfaceWrapper(NetworkInterface networkInterface)
        {
            Id = networkInterface.Id;
            Name = networkInterface.Name;
            IpAddress = networkInterface.GetIPProperties().UnicastAddresses
                .FirstOrDefault(ua => ua.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString() ?? string.Empty;
        }

        public string Id { get; }

        public string Name { get; }

        /// <summary>
        /// The card's IPv4 address as text, empty when it has none.
        /// </summary>
        public string IpAddress { get; }

        /// <summary>
        /// Name and address for the card list, for example "Ethernet (192.168.0.12)".
        /// </summary>
        public string DisplayValue => $"{Name} ({IpAddress})";

        public override string ToString() => DisplayValue;
    }
}
