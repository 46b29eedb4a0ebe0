// Stand-in for the PortSIP SDK (newer generation, used by 016), written for this project from its
// callers, no network. The generation-specific part: constructor, initialize, setUser and the
// callbacks in this generation's SIPCallbackEvents shape; the rest is PortSIPLib.Common.cs.
// The transport and log level are the enums of 016's own src/PortSIP/PortSipSdkConstants.cs; 016
// references this assembly, so they are taken as Enum here instead of naming those types.
using System;
using System.Text;

namespace PortSIP
{
    public partial class PortSIPLib
    {
        public PortSIPLib(SIPCallbackEvents callbackEvents)
        {
            events = callbackEvents;
        }

        /// <summary>
        /// audioDeviceLayer 0 is the system's audio devices (none here), 1 the SDK's virtual devices
        /// (one playout and one recording device). The transport and log level are accepted as given.
        /// </summary>
        public int initialize(Enum transportType, string localIP, int localSIPPort, Enum logLevel, string logFilePath, int maxCallLines, string sipAgent,
            int audioDeviceLayer, int videoDeviceLayer, string tlsCertificatesRootPath, string tlsCipherList, bool verifyTLSCertificate)
        {
            if (localSIPPort <= 0 || localSIPPort > 65535)
                return PortSIP_Errors.ECorePortOutOfRange;
            // localIP, logFilePath, sipAgent, videoDeviceLayer and the three TLS arguments are
            // ignored here, whereas the PortSIP SDK uses them to bind its SIP listener, write its
            // log, name its user agent, open video devices and set up TLS.
            return InitializeCore(maxCallLines, audioDeviceLayer);
        }

        public int setUser(string userName, string displayName, string authName, string password, string userDomain, string sipServer, int sipServerPort,
            string stunServer, int stunServerPort, string outboundServer, int outboundServerPort)
        {
            // stunServer, stunServerPort, outboundServer and outboundServerPort are dropped here,
            // whereas the SDK uses them for STUN discovery and to route requests through an
            // outbound proxy.
            return SetUserCore(userName, displayName, authName, password, userDomain, sipServer, sipServerPort);
        }

        partial void RaiseRegisterSuccess(string statusText, int statusCode, string sipMessage)
        {
            if (Hooked) events.onRegisterSuccess(statusText, statusCode, Text(sipMessage));
        }

        partial void RaiseRegisterFailure(string statusText, int statusCode, string sipMessage)
        {
            if (Hooked) events.onRegisterFailure(statusText, statusCode, Text(sipMessage));
        }

        partial void RaiseInviteIncoming(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo, string sipMessage)
        {
            if (Hooked) events.onInviteIncoming(sessionId, callerDisplayName, caller, calleeDisplayName, callee, audioCodecNames, videoCodecNames, existsAudio, existsVideo, Text(sipMessage));
        }

        partial void RaiseInviteTrying(int sessionId)
        {
            if (Hooked) events.onInviteTrying(sessionId);
        }

        partial void RaiseInviteRinging(int sessionId, string statusText, int statusCode, string sipMessage)
        {
            if (Hooked) events.onInviteRinging(sessionId, statusText, statusCode, Text(sipMessage));
        }

        partial void RaiseInviteAnswered(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo, string sipMessage)
        {
            if (Hooked) events.onInviteAnswered(sessionId, callerDisplayName, caller, calleeDisplayName, callee, audioCodecNames, videoCodecNames, existsAudio, existsVideo, Text(sipMessage));
        }

        partial void RaiseInviteFailure(int sessionId, string reason, int code, string sipMessage)
        {
            if (Hooked) events.onInviteFailure(sessionId, reason, code, Text(sipMessage));
        }

        partial void RaiseInviteConnected(int sessionId)
        {
            if (Hooked) events.onInviteConnected(sessionId);
        }

        partial void RaiseInviteClosed(int sessionId)
        {
            if (Hooked) events.onInviteClosed(sessionId);
        }

        partial void RaiseReceivedRefer(int sessionId, int referId, string to, string from, string referSipMessage)
        {
            if (Hooked) events.onReceivedRefer(sessionId, referId, to, from, Text(referSipMessage));
        }

        partial void RaiseReferAccepted(int sessionId)
        {
            if (Hooked) events.onReferAccepted(sessionId);
        }

        partial void RaiseTransferTrying(int sessionId)
        {
            if (Hooked) events.onTransferTrying(sessionId);
        }

        partial void RaiseTransferRinging(int sessionId)
        {
            if (Hooked) events.onTransferRinging(sessionId);
        }

        partial void RaiseACTVTransferSuccess(int sessionId)
        {
            if (Hooked) events.onACTVTransferSuccess(sessionId);
        }

        partial void RaiseReceivedSignaling(int sessionId, string signaling)
        {
            if (Hooked) events.onReceivedSignaling(sessionId, Text(signaling));
        }

        partial void RaiseSendingSignaling(int sessionId, string signaling)
        {
            if (Hooked) events.onSendingSignaling(sessionId, Text(signaling));
        }

        partial void RaiseRecvOutOfDialogMessage(string fromDisplayName, string from, string toDisplayName, string to, string mimeType, string subMimeType, byte[] messageData, int messageDataLength)
        {
            if (Hooked) events.onRecvOutOfDialogMessage(fromDisplayName, from, toDisplayName, to, mimeType, subMimeType, messageData, messageDataLength);
        }

        partial void RaiseSendOutOfDialogMessageSuccess(int messageId, string fromDisplayName, string from, string toDisplayName, string to)
        {
            if (Hooked) events.onSendOutOfDialogMessageSuccess(messageId, fromDisplayName, from, toDisplayName, to);
        }

        partial void RaiseSendOutOfDialogMessageFailure(int messageId, string fromDisplayName, string from, string toDisplayName, string to, string reason, int code)
        {
            if (Hooked) events.onSendOutOfDialogMessageFailure(messageId, fromDisplayName, from, toDisplayName, to, reason, code);
        }
    }
}
