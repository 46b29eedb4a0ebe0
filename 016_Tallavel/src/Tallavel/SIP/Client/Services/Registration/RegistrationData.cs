using System.Net;
using System.Security;

namespace Tallavel.SIP.Client.Services.Registration
{
    /// <summary>
    /// Everything one SIP register needs: the account, the server and how to reach it, where the
    /// stack logs, and the audio devices to use.
    /// </summary>
    public class RegistrationData
    {
        /// <summary>
        /// The SIP account; it is the user name, display name and authentication name at once.
        /// </summary>
        public string AuthId { get; set; } = string.Empty;

        public SecureString Password { get; set; }

        /// <summary>
        /// The SIP server's address and port; the address is the account's domain as well.
        /// </summary>
        public IPEndPoint Domain { get; set; }

        public TransportType TransportType { get; set; } = TransportType.Udp;

        public string LogFolder { get; set; } = string.Empty;

        public SipLogLevel LogLevel { get; set; } = SipLogLevel.Error;

        /// <summary>
        /// The SIP stack's index of the recording device. Unused with simulated devices.
        /// </summary>
        public int CaptureDeviceId { get; set; }

        /// <summary>
        /// The SIP stack's index of the playout device. Unused with simulated devices.
        /// </summary>
        public int RenderDeviceId { get; set; }

        /// <summary>
        /// Makes the stack use its virtual audio devices instead of the system's.
        /// </summary>
        public bool UseSimulatedDevices { get; set; }
    }
}
