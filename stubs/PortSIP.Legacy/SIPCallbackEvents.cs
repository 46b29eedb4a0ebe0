// Stand-in for the PortSIP SDK (older generation, used by 009), written for this project from its callers, no network.
// The callback sink the application implements and hands to PortSIPLib; every method returns 0.
// Every callback carries the callbackIndex and callbackObject given to the PortSIPLib constructor.
using System;
using System.Text;

namespace PortSIP
{
    public interface SIPCallbackEvents
    {
        int onRegisterSuccess(int callbackIndex, int callbackObject, string statusText, int statusCode);
        int onRegisterFailure(int callbackIndex, int callbackObject, string statusText, int statusCode);
        int onInviteIncoming(int callbackIndex, int callbackObject, int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo);
        int onInviteTrying(int callbackIndex, int callbackObject, int sessionId);
        int onInviteSessionProgress(int callbackIndex, int callbackObject, int sessionId, string audioCodecNames, string videoCodecNames, bool existsEarlyMedia, bool existsAudio, bool existsVideo);
        int onInviteRinging(int callbackIndex, int callbackObject, int sessionId, string statusText, int statusCode);
        int onInviteAnswered(int callbackIndex, int callbackObject, int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo);
        int onInviteFailure(int callbackIndex, int callbackObject, int sessionId, string reason, int code);
        int onInviteUpdated(int callbackIndex, int callbackObject, int sessionId, string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo);
        int onInviteConnected(int callbackIndex, int callbackObject, int sessionId);
        int onInviteBeginingForward(int callbackIndex, int callbackObject, string forwardTo);
        int onInviteClosed(int callbackIndex, int callbackObject, int sessionId);
        int onRemoteHold(int callbackIndex, int callbackObject, int sessionId);
        int onRemoteUnHold(int callbackIndex, int callbackObject, int sessionId, string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo);
        int onReceivedRefer(int callbackIndex, int callbackObject, int sessionId, int referId, string to, string from, string referSipMessage);
        int onReferAccepted(int callbackIndex, int callbackObject, int sessionId);
        int onReferRejected(int callbackIndex, int callbackObject, int sessionId, string reason, int code);
        int onTransferTrying(int callbackIndex, int callbackObject, int sessionId);
        int onTransferRinging(int callbackIndex, int callbackObject, int sessionId);
        int onACTVTransferSuccess(int callbackIndex, int callbackObject, int sessionId);
        int onACTVTransferFailure(int callbackIndex, int callbackObject, int sessionId, string reason, int code);
        int onReceivedSignaling(int callbackIndex, int callbackObject, int sessionId, StringBuilder signaling);
        int onSendingSignaling(int callbackIndex, int callbackObject, int sessionId, StringBuilder signaling);
        int onWaitingVoiceMessage(int callbackIndex, int callbackObject, string messageAccount, int urgentNewMessageCount, int urgentOldMessageCount, int newMessageCount, int oldMessageCount);
        int onWaitingFaxMessage(int callbackIndex, int callbackObject, string messageAccount, int urgentNewMessageCount, int urgentOldMessageCount, int newMessageCount, int oldMessageCount);
        int onRecvDtmfTone(int callbackIndex, int callbackObject, int sessionId, int tone);
        int onRecvOptions(int callbackIndex, int callbackObject, StringBuilder optionsMessage);
        int onRecvInfo(int callbackIndex, int callbackObject, StringBuilder infoMessage);
        int onPresenceRecvSubscribe(int callbackIndex, int callbackObject, int subscribeId, string fromDisplayName, string from, string subject);
        int onPresenceOnline(int callbackIndex, int callbackObject, string fromDisplayName, string from, string stateText);
        int onPresenceOffline(int callbackIndex, int callbackObject, string fromDisplayName, string from);
        int onRecvMessage(int callbackIndex, int callbackObject, int sessionId, string mimeType, string subMimeType, byte[] messageData, int messageDataLength);
        int onRecvOutOfDialogMessage(int callbackIndex, int callbackObject, string fromDisplayName, string from, string toDisplayName, string to, string mimeType, string subMimeType, byte[] messageData, int messageDataLength);
        int onSendMessageSuccess(int callbackIndex, int callbackObject, int sessionId, int messageId);
        int onSendMessageFailure(int callbackIndex, int callbackObject, int sessionId, int messageId, string reason, int code);
        int onSendOutOfDialogMessageSuccess(int callbackIndex, int callbackObject, int messageId, string fromDisplayName, string from, string toDisplayName, string to);
        int onSendOutOfDialogMessageFailure(int callbackIndex, int callbackObject, int messageId, string fromDisplayName, string from, string toDisplayName, string to, string reason, int code);
        int onPlayAudioFileFinished(int callbackIndex, int callbackObject, int sessionId, string fileName);
        int onPlayVideoFileFinished(int callbackIndex, int callbackObject, int sessionId);
        int onReceivedRtpPacket(IntPtr callbackObject, int sessionId, bool isAudio, byte[] rtpPacket, int packetSize);
        int onSendingRtpPacket(IntPtr callbackObject, int sessionId, bool isAudio, byte[] rtpPacket, int packetSize);
        int onAudioRawCallback(IntPtr callbackObject, int sessionId, int callbackType, byte[] data, int dataLength, int samplingFreqHz);
        int onVideoRawCallback(IntPtr callbackObject, int sessionId, int callbackType, int width, int height, byte[] data, int dataLength);
    }
}
