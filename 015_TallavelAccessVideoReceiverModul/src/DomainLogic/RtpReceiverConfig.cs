using System.Net;

namespace Tallavel.Access.VideoReceiverModule.DomainLogic
{
    /// <summary>
    /// Where a receiver listens; the port comes from the factory's range.
    /// </summary>
    internal class RtpReceiverConfig
    {
        public IPAddress LocalIpAddress { get; set; }

        public int Port { get; set; }
    }
}
