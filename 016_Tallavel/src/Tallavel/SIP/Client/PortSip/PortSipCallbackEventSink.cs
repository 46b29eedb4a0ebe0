namespace Tallavel.SIP.Client.PortSip
{
    using Basics;
    using Entities;
    using Ninject.Extensions.Logging;
    using PortSIP;
    using Services.Messaging;
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Implements callback functions from PortSip DLL, include registration, calls and call states etc.
    /// Notice: Don't make these functions running in GUI thread, will block GUI, playing sound as well
    /// </summary>
    public sealed class PortSipCallbackEventSink : SIPCallbackEvents
    {
        /// <summary>
        /// Used only for writing log lines.
        /// </summary>
        private readonly ILogger logger_;

        /// <summary>
        /// Tags every log line from this sink so output from several sinks can be told apart; it
        /// has no effect on call handling.
        /// </summary>
        internal string Id { get; set; } = string.Empty;

        public PortSipCallbackEventSink(ILogger logger)
        {
            this.logger_ = logger;
        }

        public event EventHandler<SipRegisterEventArgs> SipServerRegisterCompleted;
        public event ItemEventHandler<int> CallSessionUpdated;
        public event ItemEventHandler<int> CallSessionCreated;
        public event ItemEventHandler<int> CallSessionRemoved;
        public event ItemEventHandler<SipMessage> SipMessageReceived;
        public event EventHandler<SipMessageSendEventArgs> SipMessageSendCompleted;

        internal PortSIPLib PortSipSdk { get; set; }
        /// <summary>
        /// The fixed set of call slots. It must be assigned before the SDK delivers any call
        /// callback, because every lookup below reads it without a null check. A slot whose
        /// SessionId is 0 counts as unused.
        /// </summary>
        internal PortSipCallSession[] CallSessions { get; set; }

        internal bool RejectAllIncomingCalls { get; set; }
        internal bool SubjectHeaderAdded { get; set; }

        /// <summary>
        /// Looks up the slot holding the given SDK session. A miss is logged as a warning, and
        /// callers then ignore the callback. A sessionId of 0 matches the first unused slot, since
        /// Reset leaves SessionId at 0.
        /// </summary>
        internal bool TryGetCallSession(out PortSipCallSession callSession, int sipSessionId)
        {
            callSession = CallSessions.FirstOrDefault(cs => cs.SessionId.Equals(sipSessionId));

            if (callSession == null)
            {
                logger_.Warn("EventSink [{0}]: No CallSession with id [{1}] found ", Id, sipSessionId);
            }

            return callSession != null;
        }

        /// <summary>
        /// A slot is free only when all three fields are back at their Reset values. A slot that
        /// has been claimed for an incoming call but is not yet answered still counts as taken.
        /// </summary>
        internal bool TryGetFreeCallSession(out PortSipCallSession callSession)
        {
            // Takes the first match in array order, so lower slots are reused first. The result is
            // null when every slot is busy.
            callSession = CallSessions.FirstOrDefault(cs => cs.SessionId == 0 && cs.SessionState == false && cs.RecvCallState == false);
            return callSession != null;
        }

        //
        // Notes: All char* are encoded in UTF-8
        //
        public int onRegisterSuccess(string statusText, int statusCode, StringBuilder sipMessage)
        {
            // The SIP status code is passed through unchanged so subscribers can tell why
            // registration succeeded or failed.
            OnSipServerRegisterCompleted(true, statusCode);
            return 0;
        }

        //
        // Notes: All char* are encoded in UTF-8
        //
        public int onRegisterFailure(string statusText, int statusCode, StringBuilder sipMessage)
        {
            OnSipServerRegisterCompleted(false, statusCode);
            return 0;
        }

        //
        // This event will be fired when the SDK received a incoming call.
        // sessionId: This is session identify, all operator(ie:answerCall...) for
        // this call will base on this sessionId.
        // callerDisplayName: The Caller's display name(UTF-8 encode)
        // caller: The caller's SIP address
        // calleeDisplayName: The callee's display name(UTF-8 encode)
        // callee: The callee's SIP address
        // audioCodecNames: this call have audio, the value is audio video codec names in the SDP
        // videoCodecNames : this call have video, the value is audio video codec names in the SDP
        // existsAudio: if this is set to true, means this call has audio.
        // existsVideo: if this is set to true, means this call has video.
        public int onInviteIncoming(int sessionId,
            string callerDisplayName,
            string caller,
            string calleeDisplayName,
            string callee,
            string audioCodecNames,
            string videoCodecNames,
            bool existsAudio,
            bool existsVideo,
            StringBuilder sipMessage)
        {
            logger_.Info("EventSink [{0}]: CallSession [{1}] incoming call from [{2}].", Id, sessionId, caller);
            logger_.Trace("EventSink [{0}]: CallSession [{1}], callerDisplayName [{2}], caller [{3}], calleeDisplayName [{4}], callee [{5}], audioCodecNames [{6}], existsAudio [{7}]",
                Id, sessionId, callerDisplayName, caller, calleeDisplayName, callee, audioCodecNames, existsAudio);

            // The free-slot check always runs, even when all calls are rejected. Either way the
            // call is refused before any slot is touched, so no CallSessionCreated event is
            // raised.
            if (!TryGetFreeCallSession(out PortSipCallSession callSession) || RejectAllIncomingCalls)
            {
                if (RejectAllIncomingCalls)
                {
                    logger_.Info("EventSink [{0}]: CallSession [{1}]: no incoming calls allowed, rejecting call.", Id, sessionId);
                }
                else
                {
                    logger_.Warn("EventSink [{0}]: CallSession [{1}]: no free call session available, rejecting call.", Id, sessionId);
                }

                // 486 is the SIP "Busy Here" response, so the caller sees a busy line rather than
                // an error.
                PortSipSdk.rejectCall(sessionId, (int)SipStatusCode.BusyHere);
                return 0;
            }

            // We have got the Call, we can save the call information uri for dial back
            callSession.RecvCallState = true;
            // Setting a non-zero SessionId claims the slot. RecvCallState marks it as incoming,
            // which later decides which party's number onInviteAnswered records.
            callSession.SessionId = sessionId;
            callSession.Number = Helpers.GetSipNumberFromString(caller);
            callSession.Name = callerDisplayName;

            // Raised only after the slot is fully filled in, so handlers can look it up by this id
            // and read Number and Name.
            OnCallSessionCreated(sessionId);

            return 0;
        }

        public int onInviteTrying(int sessionId)
        {
            logger_.Trace("EventSink [{0}]: CallSession [{1}] is 'TRYING'...", Id, sessionId);
            return 0;
        }
        public int onInviteSessionProgress(int sessionId, string audioCodecNames, string videoCodecNames, bool existsEarlyMedia, bool existsAudio, bool existsVideo, StringBuilder sipMessage)
        {
            return 0;
        }

        // Response to remote party (Ring 180)
        // This event will be fired when the callee's device start ringing.
        public int onInviteRinging(int sessionId, string statusText, int statusCode, StringBuilder sipMessage)
        {
            if (!TryGetCallSession(out PortSipCallSession callSession, sessionId))
            {
                return 0;
            }

            // Only outgoing calls clear the added SIP headers, and only when the callee starts
            // ringing. SubjectHeaderAdded itself is not reset here.
            if (!callSession.RecvCallState && SubjectHeaderAdded)
            {
                PortSipSdk.clearAddedSipMessageHeaders();
            }
            OnCallSessionUpdated(sessionId);

            return 0;
        }

        // This event will be fired when the call established.
        // audioCodecNames: the value is audio codec names for this call in the SDP
        // videoCodecNames : the value is audio video codec names for this call in the SDP
        // existsAudio: if this is set to true, means this call has audio.
        // existsVideo: if this is set to true, means this call has video.
        public int onInviteAnswered(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo, StringBuilder sipMessage)
        {
            logger_.Info("EventSink [{0}]: CallSession [{1}] has been answered.", Id, sessionId);

            // Answers for sessions that have no slot are logged and otherwise ignored.
            if (!TryGetCallSession(out PortSipCallSession callSession, sessionId))
            {
                return 0;
            }

            // For an incoming call the caller is the far party, and Name keeps the display name
            // set on arrival. For an outgoing call the callee's number and display name replace
            // them.
            callSession.SessionState = true;
            string callPartyInfo = caller;
            if (!callSession.RecvCallState)
            {
                callPartyInfo = callee;
                callSession.Name = calleeDisplayName;
            }
            callSession.Number = Helpers.GetSipNumberFromString(callPartyInfo);
            OnCallSessionUpdated(sessionId);

            return 0;
        }

        // This event will be fired when the call failure.
        public int onInviteFailure(int sessionId, string reason, int code, StringBuilder sipMessage)
        {
            logger_.Info("EventSink [{0}]: SessionId [{1}], unable to initiate a call, reason [{2}], code [{3}]", Id, sessionId, reason, code);

            // Failures for unknown sessions are dropped, so there is no removal event for them.
            if (!TryGetCallSession(out PortSipCallSession callSession, sessionId))
            {
                return 0;
            }

            // The slot is cleared before subscribers are told. Handlers therefore only get the id
            // and can no longer read the call's number or name from the slot.
            callSession.Reset();
            OnCallSessionRemoved(sessionId);

            return 0;
        }

        //
        // When the call receive a new UPDATE message then this event will be fired.
        // audioCodecNames: the value is audio codec name for this call in the SDP
        // videoCodecNames : the value is audio video codec names for this call in the SDP
        // existsAudio: if this is set to true, means this call has audio.
        // existsVideo: if this is set to true, means this call has video.
        public int onInviteUpdated(int sessionId, string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo, bool existsScreen, StringBuilder sipMessage)
        {
            return 0;
        }

        /// <summary>
        /// Sets SessionState again in case this callback arrives without a prior answer callback.
        /// </summary>
        public int onInviteConnected(int sessionId)
        {
            logger_.Info("EventSink [{0}]: CallSession [{1}] has been connected.", Id, sessionId);

            if (!TryGetCallSession(out PortSipCallSession callSession, sessionId))
            {
                return 0;
            }

            callSession.SessionState = true;
            callSession.IsConnected = true;
            OnCallSessionUpdated(sessionId);

            return 0;
        }

        public int onInviteBeginingForward(string forwardTo)
        {
            return 0;
        }

        public int onInviteClosed(int sessionId)
        {
            logger_.Info("EventSink [{0}]: CallSession [{1}] has been closed.", Id, sessionId);

            if (!TryGetCallSession(out PortSipCallSession callSession, sessionId))
            {
                return 0;
            }

            // Same order as in onInviteFailure: the slot is freed first, then CallSessionRemoved
            // is raised.
            callSession.Reset();
            OnCallSessionRemoved(sessionId);

            return 0;
        }

        // When far end hold the call, this event will be fired.
        public int onRemoteHold(int sessionId)
        {
            return 0;
        }

        //
        // Some one UNHold the call.
        // existsAudio: if this is set to true, means this call has audio.
        // existsVideo: if this is set to true, means this call has video.
        public int onRemoteUnHold(int sessionId, string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo)
        {
            return 0;
        }

        //
        // This event will be fired when received a REFER message(Probably transfer).
        // sessionId: The call's SessionId.
        // referId: The REFER message ID, it should be passed by the acceptRefer function.
        // to: The refer header, that transfer the call to.
        // from: From header.
        // referSipMessage: The complete REFER message.
        public int onReceivedRefer(int sessionId, int referId, string to, string from, StringBuilder referSipMessage)
        {
            // A REFER for a session with no slot is refused outright.
            if (!TryGetCallSession(out PortSipCallSession callSession, sessionId))
            {
                PortSipSdk.rejectRefer(referId);
                return 0;
            }

            // A free slot must exist before the current call is put on hold. Otherwise there would
            // be nowhere to record the transferred call. The slot stays unclaimed until
            // acceptRefer returns a session id.
            if (!TryGetFreeCallSession(out PortSipCallSession referCallSession))
            {
                logger_.Warn("EventSink [{0}]: Unable to accept refer, no free CallSession found", Id);
                PortSipSdk.rejectRefer(referId);
                return 0;
            }

            // The original call is held before the transfer is accepted and is released again if
            // acceptance fails.
            PortSipSdk.hold(callSession.SessionId);
            callSession.HoldState = true;

            int referSessionId = PortSipSdk.acceptRefer(referId, referSipMessage.ToString());
            // A non-positive result is an SDK error code rather than a session id.
            if (referSessionId <= 0)
            {
                PortSipSdkError errorCode = GetPortSipSdkError(referSessionId);
                logger_.Warn("EventSink [{0}]: Failed to accept the refer because [{1}] error.", Id, errorCode);
                // The slot was never written on this path, so Reset only restates its free state.
                referCallSession.Reset();
                PortSipSdk.unHold(callSession.SessionId);
                callSession.HoldState = false;
            }
            else
            {
                // The non-zero SessionId claims the slot. No CallSessionCreated event is raised
                // for transferred calls.
                referCallSession.SessionId = referSessionId;
                referCallSession.SessionState = true;
                referCallSession.IsReferCall = true;
                // Links the new call back to the held call it was transferred from.
                referCallSession.OriginCallSessionId = callSession.SessionId;
            }

            return 0;
        }

        public int onReferAccepted(int sessionId)
        {
            return 0;
        }

        // This event be fired when refer rejected by remote.
        public int onReferRejected(int sessionId, string reason, int code)
        {
            return 0;
        }

        //
        // The call be transfered
        // If transferred successful, will fire onInviteClosed callback.
        public int onTransferTrying(int sessionId)
        {
            return 0;
        }

        //
        // Transfered call ringing
        public int onTransferRinging(int sessionId)
        {
            return 0;
        }

        //
        // Handling ACTIVE TRANSFER calls, this event fired when it transfers succeeded.
        public int onACTVTransferSuccess(int sessionId)
        {
            return 0;
        }

        public int onACTVTransferFailure(int sessionId, string reason, int code)
        {
            return 0;
        }

        //
        // When received Signaling messages.
        // Note:Only UDP protocol for this message
        public int onReceivedSignaling(int sessionId, StringBuilder signaling)
        {
            logger_.Trace("EventSink [{0}]: SIP message received: {1}{2}", Id, Environment.NewLine, signaling);
            return 0;
        }

        //
        // When sent Signaling messages.
        // Note: Only UDP protocol for this message
        public int onSendingSignaling(int sessionId, StringBuilder signaling)
        {
            logger_.Debug("EventSink [{0}]: SIP Message sent: sessionId [{1}], signalling [{2}]", Id, sessionId, signaling);
            return 0;
        }

        //
        // Waiting Voice message.
        public int onWaitingVoiceMessage(string messageAccount, int urgentNewMessageCount, int urgentOldMessageCount, int newMessageCount, int oldMessageCount)
        {
            return 0;
        }

        //
        // Waiting Fax message.
        public int onWaitingFaxMessage(string messageAccount, int urgentNewMessageCount, int urgentOldMessageCount, int newMessageCount, int oldMessageCount)
        {
            return 0;
        }

        //
        // Recv DTMF method 2833.
        public int onRecvDtmfTone(int sessionId, int tone)
        {
            return 0;
        }

        //
        // Recv a OPTION message.
        // The remote side sends OPTIONS like this:   OPTIONS sip:user2@portsip.com SIP/2.0
        public int onRecvOptions(StringBuilder optionsMessage)
        {
            return 0;
        }

        //
        // Recv a INFO message.
        // The remote side sends INFO message body like this: Signal=1\r\nDuration=160
        public int onRecvInfo(StringBuilder infoMessage)
        {
            return 0;
        }

        // Recv a SUBSCRIBE event, remote sent SUBSCRIBE to us
        public int onPresenceRecvSubscribe(int subscribeId, string fromDisplayName, string from, string subject)
        {
            return 0;
        }

        // Some remote contact was online.
        public int onPresenceOnline(string fromDisplayName, string from, string stateText)
        {
            return 0;
        }

        // Some contact was offline.
        public int onPresenceOffline(string fromDisplayName, string from)
        {
            return 0;
        }

        //
        // Recv the in-dialog MESSAGE
        public int onRecvMessage(int sessionId, string mimeType, string subMimeType, byte[] messageData, int messageDataLength)
        {
            // The message is only logged and raises no event. Only out-of-dialog messages reach
            // SipMessageReceived.
            string messageDataString = Encoding.UTF8.GetString(messageData);

            logger_.Debug("EventSink [{0}]: SIP message received: sessionId [{1}]", Id, sessionId);
            logger_.Trace("EventSink [{0}]: Content: mimeType [{1}]", Id, mimeType);
            logger_.Trace("EventSink [{0}]: content [{1}]", Id, messageDataString);

            return 0;
        }

        //
        // Recv the out-of-dialog MESSAGE
        public int onRecvOutOfDialogMessage(string fromDisplayName, string from,
            string toDisplayName, string to, string mimeType,
            string subMimeType, byte[] messageData, int messageDataLength)
        {
            // The payload is decoded as UTF-8 text before being handed on.
            string messageDataString = Encoding.UTF8.GetString(messageData);

            logger_.Debug("EventSink [{0}]: SSMP message received.", Id);
            logger_.Debug("EventSink [{0}]: MimeType [{1}], SubMimeType [{2}], Content: [{3}]", Id, mimeType, subMimeType, messageDataString);

            // This is the only path that raises SipMessageReceived.
            OnSipMessageReceived(SipMessage.Create(messageDataString, to, from));
            return 0;
        }

        // Send out the in-dialog MESSAGE message, the buddy will be received the message
        // sessionId: the send entity session
        // messageId: the message identify, same as the value of sendMessage() return
        public int onSendMessageSuccess(int sessionId, int messageId)
        {
            return 0;
        }

        //
        // For In-dialog MESSAGE
        //
        public int onSendMessageFailure(int sessionId, int messageId, string reason, int code)
        {
            return 0;
        }

        //
        // For Out of dialog MESSAGE
        //
        public int onSendOutOfDialogMessageSuccess(int messageId, string fromDisplayName, string from,
            string toDisplayName, string to)
        {
            logger_.Debug("EventSink [{0}]: Send sip message [{1}] succeeded", Id, messageId);
            // MessageId lets subscribers pair this result with the message they sent.
            OnSipMessageSendCompleted(SipMessageSendEventArgs.Create(messageId, true));
            return 0;
        }

        //
        // For Out of dialog MESSAGE
        //
        public int onSendOutOfDialogMessageFailure(int messageId, string fromDisplayName, string from,
            string toDisplayName, string to, string reason, int code)
        {
            logger_.Debug("EventSink [{0}]: Send sip message [{1}] failed", Id, messageId);
            OnSipMessageSendCompleted(SipMessageSendEventArgs.Create(messageId, false));
            return 0;
        }

        public int onPlayAudioFileFinished(int sessionId, string fileName)
        {
            return 0;
        }

        public int onPlayVideoFileFinished(int sessionId)
        {
            return 0;
        }

        //
        // Resource state event notify. this event only for SDK acting as presence agent
        public int onDialogStateUpdated(string BLFMonitoredUri,
            string BLFDialogState,
            string BLFDialogId,
            string BLFDialogDirection)
        {
            return 0;
        }

        //
        // Received a subscription notify
        public int onRecvNotifyOfSubscription(int subscribeId,
            StringBuilder notifyMsg,
            byte[] contentData,
            int contentLength)
        {
            return 0;
        }

        //
        // Presence subscription failure notify .
        public int onSubscriptionFailure(int subscribeId, int statusCode)
        {
            return 0;
        }

        //
        // Presence subscription terminated notify .
        public int onSubscriptionTerminated(int subscribeId)
        {
            return 0;
        }

        // Get the audio or video RTP packet.
        // Two types of callbackType currently, one for encoded data,one for decoded data.
        // when callbackType is RTP_CALLBACK_TX or RTP_CALLBACK_RX, the buffer is encode data.
        // when callbackType is RTP_CALLBACK_TX_DECODED or RTP_CALLBACK_RX_DECODED, the buffer is decoded data.
        // the endpoints, such as microphone,file,camera these are send the data
        public int onRTPPacketCallback(IntPtr callbackObject, int sessionId, int mediaType, int direction, byte[] RTPPacket, int packetSize)
        {
            return 0;
        }

        // Get the uncompressed Raw audio data
        // callbackType can be AUDIO_RECORD_MIC, AUDIO_RECORD_READPUCM, AUDIO_PLAYBACK.
        // samplingFreqHz is the sampling rate, eg: 8000HZ.
        // when callbackType is AUDIO_PLAYBACK, samplingFreqHz is the device frequency, eg: samplingFreqHz=16000,
        // the device frequency is 16000HZ, it means PlaySound() can only input 16K PCM data. The SDK will resample from
        // 48Khz to 16000HZ. If callbackType is AUDIO_RECORD_MIC, the samplingFreqHz is default 8000HZ.
        // please not implement any time-consuming code in this callback.
        public int onAudioRawCallback(IntPtr callbackObject, int sessionId, int callbackType, byte[] data, int dataLength, int samplingFreqHz)
        {
            return 0;
        }

        //
        // Get the Raw video data.
        // callbackType can be VIDEO_CAPTURE_CAMERA, VIDEO_CAPTURE_SCREEN
        // width, the video width
        // height, the video height
        // data, the RGB24 Data
        // please not implement any time-consuming code in this callback.
        public int onVideoRawCallback(IntPtr callbackObject, int sessionId, int callbackType, int width, int height, byte[] data, int dataLength)
        {
            return 0;
        }

        public int onScreenRawCallback(IntPtr callbackObject, int sessionId, int callbackType, int width, int height, byte[] data, int dataLength)
        {
            // Do nothing
            return 0;
        }

        /// <summary>
        /// Raised for both outcomes. StatusCode carries the SIP response code from the registrar.
        /// </summary>
        private void OnSipServerRegisterCompleted(bool isSuccess, int statusCode)
        {
            // Handlers run synchronously on the thread that made the SDK callback, so slow
            // handlers delay the SDK.
            SipServerRegisterCompleted?.Invoke(this, SipRegisterEventArgs.Create(isSuccess, statusCode));
        }

        /// <summary>
        /// Callers pass a plain session id, which converts implicitly to ItemEventArgs&lt;int&gt;.
        /// </summary>
        private void OnCallSessionUpdated(ItemEventArgs<int> e)
        {
            CallSessionUpdated?.Invoke(this, e);
        }

        private void OnCallSessionCreated(ItemEventArgs<int> e)
        {
            CallSessionCreated?.Invoke(this, e);
        }

        private void OnCallSessionRemoved(ItemEventArgs<int> e)
        {
            CallSessionRemoved?.Invoke(this, e);
        }

        private void OnSipMessageReceived(ItemEventArgs<SipMessage> e)
        {
            SipMessageReceived?.Invoke(this, e);
        }

        private void OnSipMessageSendCompleted(SipMessageSendEventArgs e)
        {
            SipMessageSendCompleted?.Invoke(this, e);
        }

        /// <summary>
        /// Maps an SDK result code to the enum. Any value the enum does not define becomes
        /// UnknownError instead of an unnamed enum value.
        /// </summary>
        internal PortSipSdkError GetPortSipSdkError(int value)
        {
            return Enum.IsDefined(typeof(PortSipSdkError), value)
                ? (PortSipSdkError)value
                : PortSipSdkError.UnknownError;
        }
    }
}
