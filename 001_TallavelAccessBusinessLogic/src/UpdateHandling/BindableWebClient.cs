using System.Net;
using System.Net.Sockets;

namespace Tallavel.Access.BusinessLogic.UpdateHandling
{
    public class BindableWebClient : WebClient
    {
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
                request.Timeout = this.Timeout * 1000;

                return request;
            }

            var request2 = (HttpWebRequest)base.GetWebRequest(address);
            request2.ServicePoint.BindIPEndPointDelegate = new BindIPEndPoint(BindIpEndPointCallback);
            request2.Timeout = this.Timeout * 1000;

            return request2;
        }

        private static IPEndPoint BindIpEndPointCallback(ServicePoint servicePoint, IPEndPoint remoteEndPoint, int retryCount)
        {
            if (remoteEndPoint.AddressFamily != AddressFamily.InterNetwork)
            {
                return null;
            }

            return new IPEndPoint(LocalIpAddress, 0);
        }
    }
}
