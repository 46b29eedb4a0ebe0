// Stand-in for the PortSIP SDK (older generation, used by 009), written for this project from its
// callers, no network. The generation-specific part: constructor, initialize, setUser and the
// callbacks in this generation's SIPCallbackEvents shape (each carrying the constructor's
// callbackIndex and callbackObject); the rest is ../PortSIP/PortSIPLib.Common.cs, linked.
using System;
using System.Text;

namespace PortSIP
{
    public partial class PortSIPLib
    {
        private readonly int callbackIndex;
        private readonly int callbackObject;

        public PortSIPLib(int callbackIndex, int callbackObject, SIPCallbackEvents callbackEvents)
        {
            this.callbackIndex = callbackIndex;
            this.callbackObject = callbackObject;
            events = callbackEvents;
        }

        /// <summary>
        /// audioDeviceLayer 0 is the system's audio devices (none here), 1 the SDK's virtual devices
        /// (one playout and one recording device). The transport and log level are accepted as given.
        /// </summary>
        public int initialize(TRANSPORT_TYPE transportType, PORTSIP_LOG_LEVEL logLevel, string logFilePath, int maxCallLines, string sipAgent,
            int audioDeviceLayer, int videoDeviceLayer)
        {
            return InitializeCore(maxCallLines, audioDeviceLayer);
        }

        /// <summary>This generation takes the local address and SIP port here rather than in initialize.</summary>
        public int setUser(string userName, string displayName, string authName, string password, string localIP, int localSIPPort, string userDomain,
            string sipServer, int sipServerPort, string stunServer, int stunServerPort, string outboundServer, int outboundServerPort)
        {
            // localIP, stunServer, stunServerPort, outboundServer and outboundServerPort are
            // ignored here, and localSIPPort is only range-checked. No socket is bound, whereas
            // the SDK listens for SIP on that local address and port.
            if (localSIPPort <= 0 || localSIPPort > 65535)
                return PortSIP_Errors.ECorePortOutOfRange;
            return SetUserCore(userName, displayName, authName, password, userDomain, sipServer, sipServerPort);
        }

        partial void RaiseRegisterSuccess(string statusText, int statusCode, string sipMessage)
        {
            if (Hooked) events.onRegisterSuccess(callbackIndex, callbackObject, statusText, statusCode);
        }

        partial void RaiseRegisterFailure(string statusText, int statusCode, string sipMessage)
        {
            if (Hooked) events.onRegisterFailure(callbackIndex, callbackObject, statusText, statusCode);
        }

        partial void RaiseInviteIncoming(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo, string sipMessage)
        {
            if (Hooked) events.onInviteIncoming(callbackIndex, callbackObject, sessionId, callerDisplayName, caller, calleeDisplayName, callee, audioCodecNames, videoCodecNames, existsAudio, existsVideo);
        }

        partial void RaiseInviteTrying(int sessionId)
        {
            if (Hooked) events.onInviteTrying(callbackIndex, callbackObject, sessionId);
        }

        partial void RaiseInviteRinging(int sessionId, string statusText, int statusCode, string sipMessage)
        {
            if (Hooked) events.onInviteRinging(callbackIndex, callbackObject, sessionId, statusText, statusCode);
        }

        partial void RaiseInviteAnswered(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo, string sipMessage)
        {
            if (Hooked) events.onInviteAnswered(callbackIndex, callbackObject, sessionId, callerDisplayName, caller, calleeDisplayName, callee, audioCodecNames, videoCodecNames, existsAudio, existsVideo);
        }

        partial void RaiseInviteFailure(int sessionId, string reason, int code, string sipMessage)
        {
            if (Hooked) events.onInviteFailure(callbackIndex, callbackObject, sessionId, reason, code);
        }

        partial void RaiseInviteConnected(int sessionId)
        {
            if (Hooked) events.onInviteConnected(callbackIndex, callbackObject, sessionId);
        }

        partial void RaiseInviteClosed(int sessionId)
        {
            if (Hooked) events.onInviteClosed(callbackIndex, callbackObject, sessionId);
        }

        partial void RaiseReceivedRefer(int sessionId, int referId, string to, string from, string referSipMessage)
        {
            if (Hooked) events.onReceivedRefer(callbackIndex, callbackObject, sessionId, referId, to, from, referSipMessage);
        }

        partial void RaiseReferAccepted(int sessionId)
        {
            if (Hooked) events.onReferAccepted(callbackIndex, callbackObject, sessionId);
        }

        partial void RaiseTransferTrying(int sessionId)
        {
            if (Hooked) events.onTransferTrying(callbackIndex, callbackObject, sessionId);
        }

        partial void RaiseTransferRinging(int sessionId)
        {
            if (Hooked) events.onTransferRinging(callbackIndex, callbackObject, sessionId);
        }

        partial void RaiseACTVTransferSuccess(int sessionId)
        {
            if (Hooked) events.onACTVTransferSuccess(callbackIndex, callbackObject, sessionId);
        }

        partial void RaiseReceivedSignaling(int sessionId, string signaling)
        {
            if (Hooked) events.onReceivedSignaling(callbackIndex, callbackObject, sessionId, Text(signaling));
        }

        partial void RaiseSendingSignaling(int sessionId, string signaling)
        {
            if (Hooked) events.onSendingSignaling(callbackIndex, callbackObject, sessionId, Text(signaling));
        }

        partial void RaiseRecvOutOfDialogMessage(string fromDisplayName, string from, string toDisplayName, string to, string mimeType, string subMimeType, byte[] messageData, int messageDataLength)
        {
            if (Hooked) events.onRecvOutOfDialogMessage(callbackIndex, callbackObject, fromDisplayName, from, toDisplayName, to, mimeType, subMimeType, messageData, messageDataLength);
        }

        partial void RaiseSendOutOfDialogMessageSuccess(int messageId, string fromDisplayName, string from, string toDisplayName, string to)
        {
            if (Hooked) events.onSendOutOfDialogMessageSuccess(callbackIndex, callbackObject, messageId, fromDisplayName, from, toDisplayName, to);
        }

        partial void RaiseSendOutOfDialogMessageFailure(int messageId, string fromDisplayName, string from, string toDisplayName, string to, string reason, int code)
        {
            if (Hooked) events.onSendOutOfDialogMessageFailure(callbackIndex, callbackObject, messageId, fromDisplayName, from, toDisplayName, to, reason, code);
        }
    }
}
