/*
 * Network helpers that find the local IPv4 address that routes to a server and resolve a host name
 * to a single address. Resolution errors are logged through the inherited logger.
 */
using System.Net;
using System.Net.Sockets;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.ComponentModel;

namespace Tallavel.Access.DomainLogic.Miscellaneous
{
    public class DomainLogicHelper : LoggingBase
    {
        public DomainLogicHelper(ILogger logger) : base(logger)
        {
        }

        public bool TryGetLocalIpAddress(IPAddress serverAddress, out IPAddress localAddress)
        {
            localAddress = IPAddress.None;

            // Connecting a UDP socket sends no packet; it only binds the socket to the local
            // interface the OS would route through, which LocalEndPoint then reports. The socket
            // is IPv4, so serverAddress must be IPv4, and errors from Connect reach the caller.
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
            {
                socket.Connect(serverAddress, 65530);

                if (!(socket.LocalEndPoint is IPEndPoint endPoint))
                {
                    return false;
                }

                localAddress = endPoint.Address;

                return true;
            }
        }

        public bool TryResolveDnsName(string hostName, out IPAddress resolvedAddress)
        {
            resolvedAddress = IPAddress.None;

            if (string.IsNullOrEmpty(hostName))
            {
                return false;
            }

            try
            {
                var ipHostInfo = Dns.GetHostEntry(hostName);

                foreach (var item in ipHostInfo.AddressList)
                {
                    // The first IPv4 address wins at once; an IPv6 address is kept only while
                    // nothing has been found yet, so [v6a, v6b, v4] yields v4 and [v6a, v6b]
                    // yields v6a.
                    if (item.AddressFamily == AddressFamily.InterNetwork)
                    {
                        resolvedAddress = item;

                        break;
                    }

                    if (resolvedAddress.Equals(IPAddress.None) && item.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        resolvedAddress = item;
                    }
                }
            }
            catch (SocketException ex)
            {
                Logger.Error(ex, "Unable to resolve the hostname [{0}]", hostName);
            }

            return resolvedAddress.Equals(IPAddress.None) == false;
        }
    }
}
