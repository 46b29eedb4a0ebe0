/*
 * Drives one PortSIP SDK instance for one account: Connect starts the SDK, sets the user and the
 * audio settings, then registers; Disconnect ends the open calls, unregisters and releases the
 * SDK. The call methods find the call's line by its session id, call into the SDK, and update the
 * line's flags and the call's state only when the SDK returns success. A fixed array of
 * CallSession objects is the line table: Dial claims a free line under sessionLock, and reject,
 * deflect, hangup and release free lines again through Reset. Any nonzero SDK code is logged under
 * its constant name and turned into a PortSipSdkError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using JetBrains.Annotations;

using PortSIP;

using Tallavel.Access.Logging;
using Tallavel.Access.SipPlugin.Entities.PhoneService;
using Tallavel.Access.SipPlugin.Entities.SsmpService;
using Tallavel.Access.SipPlugin.PortSip;
using Tallavel.Access.SipPlugin.Services;
using Tallavel.Access.SipPlugin.Services.RegistrationService;
using Tallavel.Access.SipPlugin.Util;

namespace Tallavel.Access.SipPlugin.Entities
{
    /// <summary>
    /// One PortSIP SDK instance for one SipAccount, with one CallSession per call line. The SDK
    /// reports to the container with the account's Id as callbackIndex, which is how the container
    /// finds this wrapper again. Operations return at once; what the remote side answers arrives
    /// later through the container's callbacks.
    /// </summary>
    internal class PortSipWrapper
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Connect reports a failed start or registration straight to this container, the same way
        /// the SDK reports a refused registration.
        /// </summary>
        private readonly PortSipContainer container;
        private readonly PortSipAudioConfig audioConfig;
        private readonly CallSession[] callSessions;
        /// <summary>
        /// Guards isInitialized and the claiming of free lines. Initialize calls ReleaseLib and
        /// Dial calls TryGetFreeCallSession while already holding it; this works because C# lock is
        /// reentrant for the same thread.
        /// </summary>
        private readonly object sessionLock = new object();
        /// <summary>
        /// True between a successful SDK initialize and ReleaseLib, so a second Connect skips the
        /// SDK start and only registers again.
        /// </summary>
        private bool isInitialized;

        public PortSipWrapper([NotNull] SipAccount account, [NotNull] PortSipContainer container, [NotNull] PortSipAudioConfig audioConfig)
        {
            this.Account = account;
            this.container = container;
            this.audioConfig = audioConfig;
            this.PortSipSdkLib = new PortSIPLib(account.Id, account.Id, container);
            // The array has at least one line, so MaxSipLines 0 or less still gives one line. Its
            // length is also the line count passed to the SDK's initialize.
            this.callSessions = Enumerable.Range(0, Math.Max(1, account.MaxSipLines)).Select(_ => new CallSession()).ToArray();
        }

        public int Id => this.Account.Id;

        public SipAccount Account { get; }

        public PortSIPLib PortSipSdkLib { get; }

        /// <summary>
        /// One entry per call line; a free line has SessionId 0 and no call.
        /// </summary>
        public IReadOnlyList<CallSession> CallSessions => this.callSessions;

        /// <summary>
        /// Starts the SDK for the account and registers it. A failure to start is reported like a
        /// refused registration, through the container.
        /// </summary>
        public PortSipSdkError Connect()
        {
            int result = this.Initialize();
            if (result == 0)
            {
                // Runs only when Initialize succeeded. If registration fails, the SDK stays
                // initialized, so a later Connect goes straight to registerServer again.
                result = this.PortSipSdkLib.registerServer(this.Account.ReRegisterInterval, 0);
            }

            if (result == 0)
            {
                return PortSipSdkError.SUCCESS;
            }

            // Turns the SDK code into its constant name for the log and the container, so a
            // failure in either step is reported the same way.
            string error = this.GetPortSipSdkError(result);
            logger.Error("Wrapper '{0}': unable to register at '{1}', SDK answered '{2}'.", this.Id, this.Account.ServerAddress, error);
            this.container.onRegisterFailure(this.Id, this.Id, error, result);
            return PortSipSdkError.UnknownError;
        }

        /// <summary>
        /// Ends the calls still up, unregisters and releases the SDK.
        /// </summary>
        public void Disconnect()
        {
            if (!this.isInitialized)
            {
                return;
            }

            // Only lines holding a session are ended. EndSession resets each one, so the later
            // ReleaseLib finds them already free.
            foreach (CallSession session in this.callSessions.Where(cs => cs.SessionId > 0))
            {
                this.EndSession(session);
            }

            // A failed unregister is only logged; the SDK is released anyway, so Disconnect always
            // ends uninitialized.
            int result = this.PortSipSdkLib.unRegisterServer();
            if (result != 0)
            {
                logger.Warn("Wrapper '{0}': unregistering returned '{1}'.", this.Id, this.GetPortSipSdkError(result));
            }

            this.ReleaseLib();
        }

        public void ReleaseLib()
        {
            lock (this.sessionLock)
            {
                if (!this.isInitialized)
                {
                    return;
                }

                // Cleared before the SDK is torn down, so a nested or repeated call returns early
                // and never uninitializes twice.
                this.isInitialized = false;
                this.PortSipSdkLib.unInitialize();
                this.PortSipSdkLib.releaseCallbackHandlers();

                // Every line is reset, including lines whose call was never ended, so the table
                // holds no sessions from the released SDK.
                foreach (CallSession session in this.callSessions)
                {
                    session.Reset();
                }
            }
        }

        /// <summary>
        /// Places a call on a free line. The call starts as Ringing; the container reports when it
        /// is answered or fails.
        /// </summary>
        public PortSipSdkError Dial(string number, out SipCall call)
        {
            call = null;
            // Holding the lock from the free-line lookup until SessionId is set keeps two
            // concurrent dials from claiming the same line.
            lock (this.sessionLock)
            {
                if (!this.TryGetFreeCallSession(out CallSession session))
                {
                    logger.Warn("Wrapper '{0}': no free call line to dial '{1}'.", this.Id, number);
                    return PortSipSdkError.NoFreeCallSession;
                }

                int sessionId = this.PortSipSdkLib.call(number, true, false);
                // A session id of 0 or less means failure, and the line is left free. A 0 has no
                // matching constant and is logged as "0".
                if (sessionId <= 0)
                {
                    logger.Error("Wrapper '{0}': dialing '{1}' failed with '{2}'.", this.Id, number, this.GetPortSipSdkError(sessionId));
                    return PortSipSdkError.UnknownError;
                }

                session.SessionId = sessionId;
                // Both SessionId and Call are set. GetSessionForSessionId needs both, so the
                // call's later operations can find this line.
                session.Call = call = new SipCall(this.Id, sessionId)
                {
                    CallNumber = number,
                    DisplayName = number,
                    State = CallState.Ringing,
                };
            }

            return PortSipSdkError.SUCCESS;
        }

        /// <summary>
        /// Answers an incoming call; the container sets it Online when the SDK reports it connected.
        /// </summary>
        public PortSipSdkError AcceptCall(SipCall call)
        {
            if (!this.TryGetCallSession(out CallSession session, call.SessionId))
            {
                return PortSipSdkError.CallSessionNotFound;
            }

            if (!this.Succeeded(this.PortSipSdkLib.answerCall(session.SessionId, false), "answer", session))
            {
                return PortSipSdkError.UnknownError;
            }

            // Marks the call as answered, so EndSession hangs it up instead of rejecting it.
            session.SessionState = true;
            return PortSipSdkError.SUCCESS;
        }

        public PortSipSdkError RejectCall(SipCall call)
        {
            if (!this.TryGetCallSession(out CallSession session, call.SessionId))
            {
                return PortSipSdkError.CallSessionNotFound;
            }

            // The line is freed either way: a call the SDK no longer knows is gone as well.
            bool rejected = this.Succeeded(this.PortSipSdkLib.rejectCall(session.SessionId, (int)SipStatusCode.BusyHere), "reject", session);
            session.Reset();
            return rejected ? PortSipSdkError.SUCCESS : PortSipSdkError.UnknownError;
        }

        public PortSipSdkError HangupCall(SipCall call)
        {
            if (!this.TryGetCallSession(out CallSession session, call.SessionId))
            {
                return PortSipSdkError.CallSessionNotFound;
            }

            // EndSession frees the line whether or not the SDK succeeded, so a failed hangup still
            // leaves the line free.
            return this.EndSession(session) ? PortSipSdkError.SUCCESS : PortSipSdkError.UnknownError;
        }

        public PortSipSdkError HoldCall(SipCall call)
        {
            if (!this.TryGetCallSession(out CallSession session, call.SessionId))
            {
                return PortSipSdkError.CallSessionNotFound;
            }

            if (!this.Succeeded(this.PortSipSdkLib.hold(session.SessionId), "hold", session))
            {
                return PortSipSdkError.UnknownError;
            }

            // The line's flag and the call's state change only after the SDK accepted the hold. A
            // refused hold leaves the call as it was.
            session.HoldState = true;
            // Call is never null here, because GetSessionForSessionId only returns lines that hold
            // a call.
            session.Call.State = CallState.Hold;
            return PortSipSdkError.SUCCESS;
        }

        public PortSipSdkError ActivateCall(SipCall call)
        {
            if (!this.TryGetCallSession(out CallSession session, call.SessionId))
            {
                return PortSipSdkError.CallSessionNotFound;
            }

            if (!this.Succeeded(this.PortSipSdkLib.unHold(session.SessionId), "unhold", session))
            {
                return PortSipSdkError.UnknownError;
            }

            session.HoldState = false;
            session.Call.State = CallState.Online;
            return PortSipSdkError.SUCCESS;
        }

        /// <summary>
        /// Redirects an incoming call that has not been answered; the call then ends here.
        /// </summary>
        public PortSipSdkError DeflectCall(SipCall call, string number)
        {
            if (!this.TryGetCallSession(out CallSession session, call.SessionId))
            {
                return PortSipSdkError.CallSessionNotFound;
            }

            if (!this.Succeeded(this.PortSipSdkLib.forwardCall(session.SessionId, number), "deflect", session))
            {
                return PortSipSdkError.UnknownError;
            }

            // The line is freed only on success. If forwarding fails, the call stays on its line
            // and can still be answered or rejected.
            session.Reset();
            return PortSipSdkError.SUCCESS;
        }

        /// <summary>
        /// Attended transfer: the held call's party is connected with the other call's party. Both
        /// calls end here when the transfer is done, which the container reports.
        /// </summary>
        public PortSipSdkError ReferCall(SipCall heldCall, SipCall otherCall)
        {
            if (!this.TryGetCallSession(out CallSession held, heldCall.SessionId)
                || !this.TryGetCallSession(out CallSession other, otherCall.SessionId))
            {
                return PortSipSdkError.CallSessionNotFound;
            }

            // The transfer target is the number the other call was placed with. Neither line is
            // reset here; both stay taken until the container reports the calls ended.
            int result = this.PortSipSdkLib.attendedRefer(held.SessionId, other.SessionId, other.Call.CallNumber);
            // A failure is logged against the held call's session id.
            return this.Succeeded(result, "refer", held) ? PortSipSdkError.SUCCESS : PortSipSdkError.UnknownError;
        }

        /// <summary>
        /// Blind transfer of the call's party to the number.
        /// </summary>
        public PortSipSdkError ReferCallUnattended(SipCall call, string number)
        {
            if (!this.TryGetCallSession(out CallSession session, call.SessionId))
            {
                return PortSipSdkError.CallSessionNotFound;
            }

            return this.Succeeded(this.PortSipSdkLib.refer(session.SessionId, number), "refer", session)
                ? PortSipSdkError.SUCCESS
                : PortSipSdkError.UnknownError;
        }

        /// <summary>
        /// The microphone is the call's outgoing audio, the speakers its incoming audio.
        /// </summary>
        public PortSipSdkError MuteCall(SipCall call, bool muteMicrophone, bool muteSpeakers)
        {
            if (!this.TryGetCallSession(out CallSession session, call.SessionId))
            {
                return PortSipSdkError.CallSessionNotFound;
            }

            // The SDK takes the incoming-audio flag before the outgoing one, so muteSpeakers is
            // passed ahead of muteMicrophone.
            int result = this.PortSipSdkLib.muteSession(session.SessionId, muteSpeakers, muteMicrophone, false, false);
            return this.Succeeded(result, "mute", session) ? PortSipSdkError.SUCCESS : PortSipSdkError.UnknownError;
        }

        /// <summary>
        /// Sends the message out of dialog, as UTF-8 text, to its recipient or else to the account's
        /// SIP server. Returns 0 and the SDK's message id, which the delivery report carries, or the
        /// SDK's error code.
        /// </summary>
        public int SendMessage(SsmpMessage message, out int messageId)
        {
            // Without a recipient the message goes to a SIP URI built from the account's server;
            // for example, port 5060 gives "sip:" + server address + ":5060".
            string to = string.IsNullOrEmpty(message.To) ? $"sip:{this.Account.ServerAddress}:{this.Account.ServerPort}" : message.To;
            // Null content is sent as an empty body of length 0.
            byte[] data = Encoding.UTF8.GetBytes(message.Content ?? string.Empty);

            int result = this.PortSipSdkLib.sendOutOfDialogMessage(to, "text", "plain", false, data, data.Length);
            // A positive SDK result is the message id, not an error code.
            if (result > 0)
            {
                messageId = result;
                return 0;
            }

            messageId = 0;
            logger.Error("Wrapper '{0}': sending message '{1}' failed with '{2}'.", this.Id, message.Id, this.GetPortSipSdkError(result));
            // A 0 from the SDK counts as failure but is not a usable error code, so it is replaced
            // by INVALID_SESSION_ID. Callers therefore get 0 only on success.
            return result < 0 ? result : PortSIP_Errors.INVALID_SESSION_ID;
        }

        /// <summary>
        /// Sets the speaker (render) or microphone (capture) volume, 0 to 255.
        /// </summary>
        public void SetDeviceVolume(bool render, byte volume)
        {
            int result = render ? this.PortSipSdkLib.setSpeakerVolume(volume) : this.PortSipSdkLib.setMicVolume(volume);
            if (result != 0)
            {
                // A refused volume is only logged, so ApplyAudioConfig goes on with the other
                // settings.
                logger.Warn("Wrapper '{0}': setting the {1} volume returned '{2}'.", this.Id, render ? "render" : "capture", this.GetPortSipSdkError(result));
            }
        }

        public bool TryGetCallSession(out CallSession callSession, int sessionId)
        {
            callSession = this.GetSessionForSessionId(sessionId);
            return callSession != null;
        }

        /// <summary>
        /// Null when no line carries that session.
        /// </summary>
        public CallSession GetSessionForSessionId(int sessionId)
        {
            // Session ids of 0 or less give null at once, so a free line, whose SessionId is 0, is
            // never returned as a call's line.
            return sessionId > 0 ? this.callSessions.FirstOrDefault(cs => cs.SessionId == sessionId && cs.Call != null) : null;
        }

        public bool TryGetFreeCallSession(out CallSession callSession)
        {
            lock (this.sessionLock)
            {
                // Lines are searched in index order, so the lowest free line is claimed first.
                callSession = this.callSessions.FirstOrDefault(cs => cs.SessionId == 0 && cs.Call == null);
                return callSession != null;
            }
        }

        /// <summary>
        /// The name of the SDK's error constant with that code, or the code itself when it is none.
        /// </summary>
        public string GetPortSipSdkError(int code)
        {
            // Searches the SDK's public int constants on every call. If two constants share a
            // code, the name is whichever GetFields lists first.
            FieldInfo error = typeof(PortSIP_Errors)
                .GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.IsLiteral && f.FieldType == typeof(int) && (int)f.GetRawConstantValue() == code);

            // A code with no constant, such as 0, comes back as its digits.
            return error?.Name ?? code.ToString();
        }

        private int Initialize()
        {
            lock (this.sessionLock)
            {
                if (this.isInitialized)
                {
                    return 0;
                }

                // No real audio devices (see PortSipAudioConfig) means the SDK's virtual ones.
                bool virtualDevices = this.Account.UseVirtualAudioDevices || this.audioConfig.EnableVirtualAudioDevices;

                // The callback handlers are created before initialize and released again if
                // initialize fails, so a failed start leaves no handlers behind.
                this.PortSipSdkLib.createCallbackHandlers();
                int result = this.PortSipSdkLib.initialize(
                    ToSdkTransport(this.Account.TransportType),
                    ToSdkLogLevel(this.Account.LogLevel),
                    this.Account.LogFolder,
                    this.callSessions.Length,
                    this.Account.UserAgent,
                    virtualDevices ? 1 : 0,
                    0);

                if (result != 0)
                {
                    this.PortSipSdkLib.releaseCallbackHandlers();
                    return result;
                }

                // Set before setUser so that ReleaseLib, which returns early when this is false,
                // really uninitializes the SDK if setUser fails.
                this.isInitialized = true;

                SipAccount account = this.Account;
                // An empty UserName falls back to AuthenticationName. A missing password, server,
                // STUN or outbound address is passed as an empty string.
                result = this.PortSipSdkLib.setUser(
                    string.IsNullOrEmpty(account.UserName) ? account.AuthenticationName : account.UserName,
                    account.DisplayName,
                    account.AuthenticationName,
                    account.SecuredPassword?.ToUnsecureString() ?? string.Empty,
                    account.LocalAddress.ToString(),
                    account.LocalPort,
                    account.UserDomain,
                    account.ServerAddress?.ToString() ?? string.Empty,
                    account.ServerPort,
                    account.StunServerAddress?.ToString() ?? string.Empty,
                    account.StunPort,
                    account.OutboundServerAddress?.ToString() ?? string.Empty,
                    account.OutboundPort);

                if (result != 0)
                {
                    // Undoes the successful initialize and resets every line. Initialize then
                    // returns the setUser code, which Connect reports.
                    this.ReleaseLib();
                    return result;
                }

                // Audio settings are applied only after the user is set. Their own failures are
                // only logged and never fail Initialize.
                this.ApplyAudioConfig();
                return 0;
            }
        }

        private void ApplyAudioConfig()
        {
            // Device ids are the SDK's device indexes as text (AudioHelper).
            if (int.TryParse(this.audioConfig.SelectedCaptureDevice?.Id, out int captureId)
                && int.TryParse(this.audioConfig.SelectedRenderDevice?.Id, out int renderId))
            {
                int result = this.PortSipSdkLib.setAudioDeviceId(captureId, renderId);
                if (result != 0)
                {
                    logger.Warn("Wrapper '{0}': the selected audio devices could not be set, '{1}'.", this.Id, this.GetPortSipSdkError(result));
                }
            }

            // Volumes and the audio processing switches are applied whether or not the device
            // selection worked.
            this.SetDeviceVolume(true, this.audioConfig.RenderVolume);
            this.SetDeviceVolume(false, this.audioConfig.CaptureVolume);
            this.PortSipSdkLib.enableAEC(this.audioConfig.UseAec);
            this.PortSipSdkLib.enableAGC(this.audioConfig.UseAgc);
            this.PortSipSdkLib.enableANS(this.audioConfig.UseAns);
            this.PortSipSdkLib.enableCNG(this.audioConfig.UseCng);
            this.PortSipSdkLib.enableVAD(this.audioConfig.UseVad);
        }

        /// <summary>
        /// An incoming call not yet answered is rejected, any other call hung up; the line is freed.
        /// </summary>
        private bool EndSession(CallSession session)
        {
            // A call this side received (RecvCallState) that was never answered (SessionState
            // false) is refused with 486 Busy Here. Every other call, incoming answered or
            // outgoing, is hung up.
            int result = session.RecvCallState && !session.SessionState
                ? this.PortSipSdkLib.rejectCall(session.SessionId, (int)SipStatusCode.BusyHere)
                : this.PortSipSdkLib.hangUp(session.SessionId);

            // Both branches are logged as "hang up", and the line is freed even when the SDK
            // refused.
            bool ended = this.Succeeded(result, "hang up", session);
            session.Reset();
            return ended;
        }

        private bool Succeeded(int result, string operation, CallSession session)
        {
            if (result == 0)
            {
                return true;
            }

            // The session id is logged as it was before any Reset by the caller.
            logger.Error("Wrapper '{0}': {1} of session '{2}' failed with '{3}'.", this.Id, operation, session.SessionId, this.GetPortSipSdkError(result));
            return false;
        }

        private static TRANSPORT_TYPE ToSdkTransport(TransportType transportType)
        {
            switch (transportType)
            {
                case TransportType.Tls:
                    return TRANSPORT_TYPE.TRANSPORT_TLS;
                case TransportType.Tcp:
                    return TRANSPORT_TYPE.TRANSPORT_TCP;
                // Udp and any unlisted value both map to UDP.
                default:
                    return TRANSPORT_TYPE.TRANSPORT_UDP;
            }
        }

        private static PORTSIP_LOG_LEVEL ToSdkLogLevel(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Error:
                    return PORTSIP_LOG_LEVEL.PORTSIP_LOG_ERROR;
                case LogLevel.Warning:
                    return PORTSIP_LOG_LEVEL.PORTSIP_LOG_WARNING;
                case LogLevel.Info:
                    return PORTSIP_LOG_LEVEL.PORTSIP_LOG_INFO;
                case LogLevel.Debug:
                    return PORTSIP_LOG_LEVEL.PORTSIP_LOG_DEBUG;
                // Any level not listed turns SDK logging off.
                default:
                    return PORTSIP_LOG_LEVEL.PORTSIP_LOG_NONE;
            }
        }
    }
}
