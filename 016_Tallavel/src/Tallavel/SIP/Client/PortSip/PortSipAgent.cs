using System;
using System.Linq;
using System.Net;
using System.Text;
using Ninject.Extensions.Logging;
using PortSIP;
using Tallavel.Basics;
using Tallavel.Basics.Miscellaneous;
using Tallavel.SIP.Client.PortSip.Entities;
using Tallavel.SIP.Client.Services.Messaging;
using Tallavel.SIP.Client.Services.Registration;

namespace Tallavel.SIP.Client.PortSip
{
    /// <summary>
    /// One PortSIP SDK instance for one SIP account. The instance is created by Register and
    /// released by Deregister; the callback sink and the fixed set of call slots live as long as the
    /// agent. Call actions work on the slot holding the SDK session id and report the changes the
    /// SDK raises no callback for (local hang-up, reject, deflect, hold, resume) themselves.
    /// </summary>
    public sealed class PortSipAgent : LoggerBase, IDisposable
    {
        private const int MaxCallLines = 8;
        private const int LocalSipPortStart = 5060;
        private const int RegistrationExpiresInSeconds = 120;
        private const int RegistrationRetryTimes = 3;
        private const int BusyHereStatusCode = 486;
        private const string LocalAddress = "0.0.0.0";
        private const string SipAgentName = "Tallavel.SIP.Client";

        private readonly PortSipCallbackEventSink eventSink_;
        private readonly PortSipCallSession[] callSessions_;
        private PortSIPLib portSipSdk_;
        private string domain_ = string.Empty;
        private bool isDisposed_;

        public PortSipAgent(ILogger logger, PortSipCallbackEventSink eventSink) : base(logger)
        {
            // The same short id tags the sink's log lines, which ties them to this agent.
            Id = MiscellaneousHelper.GenerateShortId();
            Logger.Info("Creating new PortSipAgent with id '{0}'", Id);

            callSessions_ = Enumerable.Range(0, MaxCallLines).Select(_ => new PortSipCallSession()).ToArray();

            // The slots are handed over before any SDK instance exists, because the sink reads
            // them on every call callback.
            eventSink_ = eventSink;
            eventSink_.Id = Id;
            eventSink_.CallSessions = callSessions_;

            eventSink_.SipServerRegisterCompleted += EventSinkSipServerRegisterCompleted;
            eventSink_.CallSessionCreated += EventSinkCallSessionCreated;
            eventSink_.CallSessionUpdated += EventSinkCallSessionUpdated;
            eventSink_.CallSessionRemoved += EventSinkCallSessionRemoved;
            eventSink_.SipMessageReceived += EventSinkSipMessageReceived;
            eventSink_.SipMessageSendCompleted += EventSinkSipMessageSendCompleted;
        }

        public event EventHandler<SipRegisterEventArgs> SipRegistrationCompleted;
        public event EventHandler SipRegistrationRemoved;
        public event ItemEventHandler<PortSipCallSession> CallSessionCreated;
        public event ItemEventHandler<PortSipCallSession> CallSessionUpdated;
        public event ItemEventHandler<int> CallSessionRemoved;
        public event ItemEventHandler<SipMessage> SipMessageReceived;
        public event EventHandler<SipMessageSendEventArgs> SipMessageSendCompleted;

        /// <summary>
        /// Fixed for the agent's lifetime.
        /// </summary>
        public string Id { get; }

        public PortSipAudioConfig AudioConfig { get; } = new PortSipAudioConfig();

        /// <summary>
        /// True from the server's positive answer to a register until Deregister or a failed
        /// register.
        /// </summary>
        public bool IsRegistered { get; private set; }

        public bool RejectAllIncomingCalls
        {
            get => eventSink_.RejectAllIncomingCalls;
            set => eventSink_.RejectAllIncomingCalls = value;
        }

        #region --- Registration ---

        /// <summary>
        /// Sets up an SDK instance for the account and sends the register. False when the SDK
        /// refuses a step; the instance is then released again. The server's answer arrives
        /// through SipRegistrationCompleted.
        /// </summary>
        public bool Register(RegistrationData registrationData)
        {
            if (portSipSdk_ != null)
            {
                LogWarning("PortSipAgent [{0}]: Already registered or registering, deregister first.", Id);
                return false;
            }

            var sdk = new PortSIPLib(eventSink_);
            sdk.createCallbackHandlers();

            var localSipPort = Helpers.GetAvailablePort(LocalSipPortStart);
            var result = sdk.initialize(GetTransportType(registrationData.TransportType), LocalAddress, localSipPort,
                GetLogLevel(registrationData.LogLevel), registrationData.LogFolder ?? string.Empty, MaxCallLines, SipAgentName,
                registrationData.UseSimulatedDevices ? 1 : 0, 1, "/", string.Empty, false);
            if (!IsSuccess(result, "initialize"))
            {
                sdk.releaseCallbackHandlers();
                return false;
            }

            // The server's address is the account's domain as well.
            domain_ = registrationData.Domain.Address.ToString();
            var password = new NetworkCredential(string.Empty, registrationData.Password).Password ?? string.Empty;
            result = sdk.setUser(registrationData.AuthId, registrationData.AuthId, registrationData.AuthId, password,
                domain_, domain_, registrationData.Domain.Port, string.Empty, 0, string.Empty, 0);
            if (!IsSuccess(result, "setUser"))
            {
                ReleaseSdk(sdk);
                return false;
            }

            // The sink answers callbacks through this instance, so it is set before anything is
            // sent.
            portSipSdk_ = sdk;
            eventSink_.PortSipSdk = sdk;

            AudioConfig.UseSimulatedDevices = registrationData.UseSimulatedDevices;
            AudioConfig.SelectedCaptureDeviceId = registrationData.CaptureDeviceId;
            AudioConfig.SelectedRenderDeviceId = registrationData.RenderDeviceId;
            ApplyAudioConfig();

            LogInfo("PortSipAgent [{0}]: Registering [{1}] at [{2}] over [{3}], local port [{4}].",
                Id, registrationData.AuthId, registrationData.Domain, registrationData.TransportType, localSipPort);
            result = sdk.registerServer(RegistrationExpiresInSeconds, RegistrationRetryTimes);
            if (!IsSuccess(result, "registerServer"))
            {
                ReleaseSdk();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes the registration and releases the SDK instance. SipRegistrationRemoved is raised
        /// in every case, also when nothing was registered, because afterwards no registration
        /// exists.
        /// </summary>
        public void Deregister(bool endActiveCalls)
        {
            if (portSipSdk_ == null)
            {
                LogDebug("PortSipAgent [{0}]: Not registered, nothing to deregister.", Id);
                OnSipRegistrationRemoved();
                return;
            }

            if (endActiveCalls)
            {
                // An incoming call not yet answered is rejected, every other call is ended.
                foreach (var callSession in callSessions_.Where(cs => cs.SessionId > 0).ToArray())
                {
                    if (callSession.RecvCallState && !callSession.SessionState)
                    {
                        RejectCall(callSession.SessionId);
                    }
                    else
                    {
                        EndCall(callSession.SessionId);
                    }
                }
            }

            if (IsRegistered)
            {
                IsSuccess(portSipSdk_.unRegisterServer(), "unRegisterServer");
            }

            ReleaseSdk();
            LogInfo("PortSipAgent [{0}]: Deregistered.", Id);
            OnSipRegistrationRemoved();
        }

        #endregion

        #region --- Call control ---

        /// <summary>
        /// A call id counts only while a slot holds it; 0 is the id of a free slot and never a call.
        /// </summary>
        public bool ContainsCall(int callId)
        {
            return callId > 0 && callSessions_.Any(cs => cs.SessionId == callId);
        }

        /// <summary>
        /// Places a call from a free slot. The slot holds the dialled number until the callee's
        /// answer replaces it.
        /// </summary>
        public bool Dial(string number, out PortSipCallSession session)
        {
            session = null;

            if (!IsSdkReady("Dial"))
            {
                return false;
            }

            if (!eventSink_.TryGetFreeCallSession(out PortSipCallSession freeSession))
            {
                LogWarning("PortSipAgent [{0}]: No free CallSession available, unable to call [{1}].", Id, number);
                return false;
            }

            ApplyAudioDevices();

            var sessionId = portSipSdk_.call(number, true, false);
            // A non-positive result is an SDK error code rather than a session id.
            if (sessionId <= 0)
            {
                IsSuccess(sessionId, "call");
                return false;
            }

            freeSession.SessionId = sessionId;
            freeSession.Number = number;
            session = freeSession;
            LogDebug("PortSipAgent [{0}]: Calling [{1}] in CallSession [{2}].", Id, number, sessionId);

            return true;
        }

        /// <summary>
        /// Answers an incoming call; the SDK reports the connected call afterwards.
        /// </summary>
        public bool AcceptCall(int callId)
        {
            if (!TryGetCall(callId, "AcceptCall", out PortSipCallSession callSession))
            {
                return false;
            }

            ApplyAudioDevices();

            if (!IsSuccess(portSipSdk_.answerCall(callId, false), "answerCall"))
            {
                return false;
            }

            callSession.SessionState = true;
            return true;
        }

        /// <summary>
        /// Refuses an incoming call as busy (486) and frees its slot.
        /// </summary>
        public bool RejectCall(int callId)
        {
            if (!TryGetCall(callId, "RejectCall", out PortSipCallSession callSession))
            {
                return false;
            }

            if (!IsSuccess(portSipSdk_.rejectCall(callId, BusyHereStatusCode), "rejectCall"))
            {
                return false;
            }

            RemoveCall(callSession);
            return true;
        }

        /// <summary>
        /// Hangs up an established call or cancels a placed one, and frees its slot.
        /// </summary>
        public bool EndCall(int callId)
        {
            if (!TryGetCall(callId, "EndCall", out PortSipCallSession callSession))
            {
                return false;
            }

            if (!IsSuccess(portSipSdk_.hangUp(callId), "hangUp"))
            {
                return false;
            }

            RemoveCall(callSession);
            return true;
        }

        /// <summary>
        /// Redirects an incoming call to another number; the call leaves this agent.
        /// </summary>
        public bool DeflectCall(int callId, string number)
        {
            if (!TryGetCall(callId, "DeflectCall", out PortSipCallSession callSession))
            {
                return false;
            }

            if (!IsSuccess(portSipSdk_.forwardCall(callId, ToSipUri(number)), "forwardCall"))
            {
                return false;
            }

            RemoveCall(callSession);
            return true;
        }

        public bool HoldCall(int callId)
        {
            if (!TryGetCall(callId, "HoldCall", out PortSipCallSession callSession))
            {
                return false;
            }

            if (!IsSuccess(portSipSdk_.hold(callId), "hold"))
            {
                return false;
            }

            callSession.HoldState = true;
            OnCallSessionUpdated(callSession);
            return true;
        }

        /// <summary>
        /// Takes a held call off hold.
        /// </summary>
        public bool ReactivateCall(int callId)
        {
            if (!TryGetCall(callId, "ReactivateCall", out PortSipCallSession callSession))
            {
                return false;
            }

            if (!IsSuccess(portSipSdk_.unHold(callId), "unHold"))
            {
                return false;
            }

            callSession.HoldState = false;
            OnCallSessionUpdated(callSession);
            return true;
        }

        /// <summary>
        /// Attended transfer: the source call's party is connected with the target call's party,
        /// replacing the target call. The SDK closes both calls once the transfer has succeeded.
        /// </summary>
        public bool ReferCall(int sourceCallId, int targetCallId)
        {
            if (!TryGetCall(sourceCallId, "ReferCall", out PortSipCallSession _)
                || !TryGetCall(targetCallId, "ReferCall", out PortSipCallSession targetSession))
            {
                return false;
            }

            return IsSuccess(portSipSdk_.attendedRefer(sourceCallId, targetCallId, ToSipUri(targetSession.Number)), "attendedRefer");
        }

        /// <summary>
        /// Transfers the call to the number as it is. The SDK closes the call once the transfer has
        /// succeeded.
        /// </summary>
        public bool ReferCall(int callId, string number)
        {
            if (!TryGetCall(callId, "ReferCall", out PortSipCallSession _))
            {
                return false;
            }

            return IsSuccess(portSipSdk_.refer(callId, ToSipUri(number)), "refer");
        }

        /// <summary>
        /// Blind transfer: the call is held, so its party hears nothing more from here, and then
        /// transferred. If the transfer cannot be sent, a call held here is taken off hold again.
        /// </summary>
        public bool ReferCallUnattended(int callId, string number)
        {
            if (!TryGetCall(callId, "ReferCallUnattended", out PortSipCallSession callSession))
            {
                return false;
            }

            var heldHere = !callSession.HoldState && HoldCall(callId);

            if (IsSuccess(portSipSdk_.refer(callId, ToSipUri(number)), "refer"))
            {
                return true;
            }

            if (heldHere)
            {
                ReactivateCall(callId);
            }

            return false;
        }

        public void MuteSession(int callId, bool muteOutgoingAudio, bool muteIncomingAudio)
        {
            if (!TryGetCall(callId, "MuteSession", out PortSipCallSession _))
            {
                return;
            }

            IsSuccess(portSipSdk_.muteSession(callId, muteIncomingAudio, muteOutgoingAudio, false, false), "muteSession");
        }

        public void MuteMicrophone()
        {
            portSipSdk_?.muteMicrophone(true);
        }

        public void UnMuteMicrophone()
        {
            portSipSdk_?.muteMicrophone(false);
        }

        public void MuteSpeaker()
        {
            portSipSdk_?.muteSpeaker(true);
        }

        public void UnMuteSpeaker()
        {
            portSipSdk_?.muteSpeaker(false);
        }

        #endregion

        #region --- Audio ---

        /// <summary>
        /// Switches one audio processing feature. Without an SDK instance the change waits in
        /// AudioConfig until the next registration.
        /// </summary>
        public void ChangeAudioOption(AudioOption audioOption, bool enable)
        {
            if (portSipSdk_ == null)
            {
                return;
            }

            int result;
            switch (audioOption)
            {
                case AudioOption.Aec:
                    result = portSipSdk_.enableAEC(enable);
                    break;
                case AudioOption.Agc:
                    result = portSipSdk_.enableAGC(enable);
                    break;
                case AudioOption.Ans:
                    result = portSipSdk_.enableANS(enable);
                    break;
                case AudioOption.Cng:
                    result = portSipSdk_.enableCNG(enable);
                    break;
                case AudioOption.Vad:
                    result = portSipSdk_.enableVAD(enable);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(audioOption), audioOption, null);
            }

            IsSuccess(result, $"enable {audioOption}");
        }

        /// <summary>
        /// Sets the volume of the playout (renderDevice true) or the recording device.
        /// </summary>
        public void ChangeVolume(bool renderDevice, byte volume)
        {
            if (portSipSdk_ == null)
            {
                return;
            }

            var result = renderDevice ? portSipSdk_.setSpeakerVolume(volume) : portSipSdk_.setMicVolume(volume);
            IsSuccess(result, renderDevice ? "setSpeakerVolume" : "setMicVolume");
        }

        #endregion

        #region --- Messaging ---

        /// <summary>
        /// Sends a plain text message outside of a call. The result arrives through
        /// SipMessageSendCompleted with the returned messageId.
        /// </summary>
        public bool SendMessage(string to, string text, out int messageId)
        {
            messageId = 0;

            if (!IsSdkReady("SendMessage"))
            {
                return false;
            }

            var data = Encoding.UTF8.GetBytes(text ?? string.Empty);
            var result = portSipSdk_.sendOutOfDialogMessage(ToSipUri(to), "text", "plain", false, data, data.Length);
            if (result <= 0)
            {
                IsSuccess(result, "sendOutOfDialogMessage");
                return false;
            }

            messageId = result;
            return true;
        }

        #endregion

        public void Dispose()
        {
            // A second Dispose call does nothing. The registration is dropped without raising
            // SipRegistrationRemoved.
            if (isDisposed_)
            {
                return;
            }

            eventSink_.SipServerRegisterCompleted -= EventSinkSipServerRegisterCompleted;
            eventSink_.CallSessionCreated -= EventSinkCallSessionCreated;
            eventSink_.CallSessionUpdated -= EventSinkCallSessionUpdated;
            eventSink_.CallSessionRemoved -= EventSinkCallSessionRemoved;
            eventSink_.SipMessageReceived -= EventSinkSipMessageReceived;
            eventSink_.SipMessageSendCompleted -= EventSinkSipMessageSendCompleted;

            if (portSipSdk_ != null)
            {
                if (IsRegistered)
                {
                    portSipSdk_.unRegisterServer();
                }

                ReleaseSdk();
            }

            isDisposed_ = true;
        }

        #region --- Helpers ---

        private static TRANSPORT_TYPE GetTransportType(TransportType transportType)
        {
            return transportType == TransportType.Tls ? TRANSPORT_TYPE.TRANSPORT_TLS : TRANSPORT_TYPE.TRANSPORT_UDP;
        }

        private static PORTSIP_LOG_LEVEL GetLogLevel(SipLogLevel logLevel)
        {
            switch (logLevel)
            {
                case SipLogLevel.Error:
                    return PORTSIP_LOG_LEVEL.PORTSIP_LOG_ERROR;
                case SipLogLevel.Warning:
                    return PORTSIP_LOG_LEVEL.PORTSIP_LOG_WARNING;
                case SipLogLevel.Info:
                    return PORTSIP_LOG_LEVEL.PORTSIP_LOG_INFO;
                case SipLogLevel.Debug:
                    return PORTSIP_LOG_LEVEL.PORTSIP_LOG_DEBUG;
                default:
                    return PORTSIP_LOG_LEVEL.PORTSIP_LOG_NONE;
            }
        }

        /// <summary>
        /// A plain number is addressed in the account's domain: "201" gives "sip:201@domain".
        /// </summary>
        private string ToSipUri(string number)
        {
            if (string.IsNullOrEmpty(number) || number.StartsWith("sip:", StringComparison.OrdinalIgnoreCase)
                || number.StartsWith("sips:", StringComparison.OrdinalIgnoreCase))
            {
                return number;
            }

            return number.Contains("@") ? $"sip:{number}" : $"sip:{number}@{domain_}";
        }

        private bool IsSdkReady(string action)
        {
            if (portSipSdk_ != null)
            {
                return true;
            }

            LogWarning("PortSipAgent [{0}]: {1} needs a registration.", Id, action);
            return false;
        }

        private bool TryGetCall(int callId, string action, out PortSipCallSession callSession)
        {
            callSession = null;

            if (!IsSdkReady(action))
            {
                return false;
            }

            callSession = callId > 0 ? callSessions_.FirstOrDefault(cs => cs.SessionId == callId) : null;
            if (callSession == null)
            {
                LogWarning("PortSipAgent [{0}]: {1}: no CallSession with id [{2}] found.", Id, action, callId);
            }

            return callSession != null;
        }

        /// <summary>
        /// Logs a failed SDK result with the error's name; 0 is success.
        /// </summary>
        private bool IsSuccess(int result, string action)
        {
            if (result == (int)PortSipSdkError.SUCCESS)
            {
                return true;
            }

            LogError("PortSipAgent [{0}]: {1} failed with [{2}] ({3}).", Id, action, PortSipExtensions.GetErrorDescription(result), result);
            return false;
        }

        private void ApplyAudioConfig()
        {
            ApplyAudioDevices();
            ChangeVolume(true, AudioConfig.RenderVolume);
            ChangeVolume(false, AudioConfig.CaptureVolume);
            ChangeAudioOption(AudioOption.Aec, AudioConfig.UseAec);
            ChangeAudioOption(AudioOption.Agc, AudioConfig.UseAgc);
            ChangeAudioOption(AudioOption.Ans, AudioConfig.UseAns);
            ChangeAudioOption(AudioOption.Cng, AudioConfig.UseCng);
            ChangeAudioOption(AudioOption.Vad, AudioConfig.UseVad);
        }

        /// <summary>
        /// The SDK takes no new devices while a call is connected; that refusal is only logged and
        /// the devices in use stay.
        /// </summary>
        private void ApplyAudioDevices()
        {
            if (AudioConfig.UseSimulatedDevices)
            {
                return;
            }

            var result = portSipSdk_.setAudioDeviceId(AudioConfig.SelectedCaptureDeviceId, AudioConfig.SelectedRenderDeviceId);
            if (result != (int)PortSipSdkError.SUCCESS)
            {
                LogWarning("PortSipAgent [{0}]: Unable to use capture device [{1}] and render device [{2}]: [{3}].",
                    Id, AudioConfig.SelectedCaptureDeviceId, AudioConfig.SelectedRenderDeviceId, PortSipExtensions.GetErrorDescription(result));
            }
        }

        private void ReleaseSdk()
        {
            ReleaseSdk(portSipSdk_);
            portSipSdk_ = null;
            IsRegistered = false;

            // Calls end with the SDK instance; subscribers learn this from SipRegistrationRemoved.
            foreach (var callSession in callSessions_)
            {
                callSession.Reset();
            }
        }

        private static void ReleaseSdk(PortSIPLib sdk)
        {
            sdk.unInitialize();
            sdk.releaseCallbackHandlers();
        }

        /// <summary>
        /// Frees the slot first, then tells subscribers, in the order the sink uses for closed calls.
        /// </summary>
        private void RemoveCall(PortSipCallSession callSession)
        {
            var callId = callSession.SessionId;
            callSession.Reset();
            OnCallSessionRemoved(callId);
        }

        #endregion

        #region --- EventSink Event Handler ---

        private void EventSinkSipServerRegisterCompleted(object sender, SipRegisterEventArgs e)
        {
            LogInfo("PortSipAgent [{0}]: Register answered with [{1}], success [{2}].", Id, e.StatusCode, e.IsSuccess);

            if (e.IsSuccess)
            {
                IsRegistered = true;
            }
            else if (portSipSdk_ != null)
            {
                // A refused account keeps no SDK instance, so a later Register starts afresh.
                ReleaseSdk();
            }

            SipRegistrationCompleted?.Invoke(this, e);
        }

        private void EventSinkCallSessionCreated(object sender, ItemEventArgs<int> e)
        {
            var callSession = callSessions_.FirstOrDefault(cs => cs.SessionId == e.Item);
            if (callSession != null)
            {
                CallSessionCreated?.Invoke(this, callSession);
            }
        }

        private void EventSinkCallSessionUpdated(object sender, ItemEventArgs<int> e)
        {
            var callSession = callSessions_.FirstOrDefault(cs => cs.SessionId == e.Item);
            if (callSession != null)
            {
                OnCallSessionUpdated(callSession);
            }
        }

        private void EventSinkCallSessionRemoved(object sender, ItemEventArgs<int> e)
        {
            OnCallSessionRemoved(e.Item);
        }

        private void EventSinkSipMessageReceived(object sender, ItemEventArgs<SipMessage> e)
        {
            SipMessageReceived?.Invoke(this, e);
        }

        private void EventSinkSipMessageSendCompleted(object sender, SipMessageSendEventArgs e)
        {
            SipMessageSendCompleted?.Invoke(this, e);
        }

        #endregion

        #region --- EventRaiser ---

        private void OnCallSessionUpdated(PortSipCallSession callSession)
        {
            CallSessionUpdated?.Invoke(this, callSession);
        }

        private void OnCallSessionRemoved(int callId)
        {
            CallSessionRemoved?.Invoke(this, callId);
        }

        private void OnSipRegistrationRemoved()
        {
            SipRegistrationRemoved?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
