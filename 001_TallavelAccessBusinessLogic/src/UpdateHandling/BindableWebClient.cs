/*
 * A WebClient whose requests get a timeout set in seconds and, unless the shared LocalIpAddress is
 * IPAddress.Any, are sent from that local IPv4 address through a bind callback on the request's
 * service point.
 */
using System.Net;
using System.Net.Sockets;

namespace Tallavel.Access.BusinessLogic.UpdateHandling
{
    public class BindableWebClient : WebClient
    {
        /// <summary>
        /// Static and shared by every instance, so setting it affects all later requests; it must
        /// be set before any request, because GetWebRequest calls Equals on it.
        /// </summary>
        public static IPAddress LocalIpAddress { get; set; }

        /// <summary>
        /// In seconds.
        /// </summary>
        public int Timeout { get; set; } = 15;

        protected override WebRequest GetWebRequest(System.Uri address)
        {
            if (LocalIpAddress.Equals(IPAddress.Any))
            {
                var request = (HttpWebRequest)base.GetWebRequest(address);
                // HttpWebRequest.Timeout is in milliseconds, so the default of 15 seconds becomes
                // 15000.
                request.Timeout = this.Timeout * 1000;

                return request;
            }

            var boundRequest = (HttpWebRequest)base.GetWebRequest(address);
            boundRequest.ServicePoint.BindIPEndPointDelegate = new BindIPEndPoint(BindIpEndPointCallback);
            boundRequest.Timeout = this.Timeout * 1000;

            return boundRequest;
        }

        private static IPEndPoint BindIpEndPointCallback(ServicePoint servicePoint, IPEndPoint remoteEndPoint, int retryCount)
        {
            // Only IPv4 remotes are bound to LocalIpAddress; port 0 lets the system choose the
            // local port.
            if (remoteEndPoint.AddressFamily != AddressFamily.InterNetwork)
            {
                return null;
            }

            return new IPEndPoint(LocalIpAddress, 0);
        }
    }
}
