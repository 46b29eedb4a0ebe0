// Stand-in for the PortSIP SDK (shared part of both generations: compiled into PortSIPLibrary and,
// linked, into PortSIPLibrary.Legacy), written for this project from its callers, no network.
// No packet leaves the process: the registrar and every remote party are simulated here. An
// operation returns at once with the SDK's success value (0, or the new session/message id) and
// the callbacks the finished operation raises follow on a background thread, one instance's
// callbacks in order, NetworkDelayMs after the call, so the caller has stored the returned id first.
// Local hangUp/rejectCall/forwardCall/hold/unHold end or change the call at once and raise nothing
// (the SDK reports only what the remote side does). Tests play the remote side with the static
// Simulate* methods, which deliver their callbacks before they return.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PortSIP
{
    public partial class PortSIPLib
    {
        private const int NetworkDelayMs = 50;
        private const string VirtualPlayoutDevice = "Virtual playout device";
        private const string VirtualRecordingDevice = "Virtual recording device";

        // Instances that called registerServer, until unInitialize: the "network" tests reach.
        private static readonly List<PortSIPLib> instances = new List<PortSIPLib>();
        private static readonly ConcurrentDictionary<string, (int Code, string Text)> registrarAnswers = new ConcurrentDictionary<string, (int, string)>();
        private static readonly ConcurrentDictionary<string, (int Code, string Text)> calleeAnswers = new ConcurrentDictionary<string, (int, string)>();
        private static int lastId;

        private readonly SIPCallbackEvents events;
        private readonly object gate = new object();
        private readonly Dictionary<int, Session> sessions = new Dictionary<int, Session>();
        private readonly Dictionary<int, (int SessionId, string ReferTo)> refers = new Dictionary<int, (int, string)>();
        private readonly List<string> addedHeaders = new List<string>();
        private Task pending = Task.CompletedTask;
        private bool callbacksHooked;
        private bool initialized;
        private bool registered;
        private int maxCallLines;
        private int audioDeviceLayer;
        private string userName = string.Empty;
        private string displayName = string.Empty;
        private string userDomain = string.Empty;
        private string sipServer = string.Empty;

        private enum CallState { Calling, IncomingRinging, Connected }

        private sealed class Session
        {
            public bool Incoming;
            public CallState State;
            public bool Held;
            public string Remote;
        }

        private bool Hooked => callbacksHooked && initialized && events != null;

        private string OwnUri => $"sip:{userName}@{(userDomain.Length > 0 ? userDomain : sipServer)}";

        public bool createCallbackHandlers()
        {
            callbacksHooked = true;
            return true;
        }

        public void releaseCallbackHandlers()
        {
            callbacksHooked = false;
        }

        public void unInitialize()
        {
            lock (instances)
            {
                instances.Remove(this);
            }

            lock (gate)
            {
                initialized = false;
                registered = false;
                sessions.Clear();
                refers.Clear();
            }
        }

        /// <summary>
        /// No REGISTER is sent, and nothing renews the registration when expires runs out. The
        /// outcome comes from SimulateRegistrarAnswer. retryTimes is ignored here, while the SDK
        /// retries a failed registration that many times.
        /// </summary>
        public int registerServer(int expires, int retryTimes)
        {
            lock (gate)
            {
                if (!initialized)
                    return PortSIP_Errors.ECoreNotInitialized;
                if (userName.Length == 0)
                    return PortSIP_Errors.ECoreUserNameAuthNameEmpty;
                if (sipServer.Length == 0)
                    return PortSIP_Errors.ECoreSIPServerEmpty;
                if (expires <= 0)
                    return PortSIP_Errors.ECoreExpiresValueTooSmall;
            }

            lock (instances)
            {
                if (!instances.Contains(this))
                    instances.Add(this);
            }

            Later(() =>
            {
                var answer = AnswerOf(registrarAnswers, userName);
                string response = $"SIP/2.0 {answer.Code} {answer.Text}\r\nTo: <{OwnUri}>\r\nContact: <sip:{userName}@{LocalHost}>;expires={expires}\r\n\r\n";
                lock (gate)
                {
                    registered = answer.Code >= 200 && answer.Code < 300;
                }

                if (answer.Code >= 200 && answer.Code < 300)
                    RaiseRegisterSuccess(answer.Text, answer.Code, response);
                else
                    RaiseRegisterFailure(answer.Text, answer.Code, response);
            });
            return 0;
        }

        /// <summary>
        /// This only clears the flag. It sends no REGISTER with expires 0 and keeps the instance in
        /// the list that tests reach, whereas the SDK unregisters at the server.
        /// </summary>
        public int unRegisterServer()
        {
            lock (gate)
            {
                if (!registered)
                    return PortSIP_Errors.ECoreNotRegistered;
                registered = false;
                return 0;
            }
        }

        /// <summary>
        /// sendSdp is ignored here: the simulated INVITE never carries a body. In the SDK, this
        /// flag decides whether the INVITE includes SDP.
        /// </summary>
        public int call(string callee, bool sendSdp, bool videoCall)
        {
            return PlaceCall(callee, videoCall);
        }

        public int answerCall(int sessionId, bool videoCall)
        {
            lock (gate)
            {
                if (!sessions.TryGetValue(sessionId, out Session session))
                    return PortSIP_Errors.ECoreInviteSessionNotFound;
                if (!session.Incoming || session.State != CallState.IncomingRinging)
                    return PortSIP_Errors.ECoreNotIncomingCall;
                session.State = CallState.Connected;
            }

            // The caller's ACK confirms the call.
            Later(() =>
            {
                if (StateOf(sessionId) == CallState.Connected)
                    RaiseInviteConnected(sessionId);
            });
            return 0;
        }

        /// <summary>
        /// code is ignored and no response goes anywhere; the session is only dropped. The SDK
        /// answers the INVITE with this status code.
        /// </summary>
        public int rejectCall(int sessionId, int code)
        {
            lock (gate)
            {
                if (!sessions.TryGetValue(sessionId, out Session session))
                    return PortSIP_Errors.ECoreInviteSessionNotFound;
                if (!session.Incoming || session.State != CallState.IncomingRinging)
                    return PortSIP_Errors.ECoreNotIncomingCall;
                sessions.Remove(sessionId);
                return 0;
            }
        }

        public int hangUp(int sessionId)
        {
            lock (gate)
            {
                return sessions.Remove(sessionId) ? 0 : PortSIP_Errors.ECoreInviteSessionNotFound;
            }
        }

        /// <summary>
        /// forwardTo is only checked for blank and is never used as a target here, unlike the SDK,
        /// which redirects the caller to it.
        /// </summary>
        public int forwardCall(int sessionId, string forwardTo)
        {
            if (string.IsNullOrWhiteSpace(forwardTo))
                return PortSIP_Errors.ECoreArgumentNull;
            // An unanswered incoming call is redirected (302) and thereby ends here.
            return rejectCall(sessionId, 302);
        }

        /// <summary>
        /// No re-INVITE is sent, and the remote side is not told. Only the local Held flag changes,
        /// whereas the SDK renegotiates media to put the call on hold. The same applies to unHold.
        /// </summary>
        public int hold(int sessionId)
        {
            lock (gate)
            {
                if (!sessions.TryGetValue(sessionId, out Session session))
                    return PortSIP_Errors.ECoreInviteSessionNotFound;
                if (session.State != CallState.Connected)
                    return PortSIP_Errors.ECoreCallNotEstablished;
                if (session.Held)
                    return PortSIP_Errors.ECoreCallAlreadyHold;
                session.Held = true;
                return 0;
            }
        }

        public int unHold(int sessionId)
        {
            lock (gate)
            {
                if (!sessions.TryGetValue(sessionId, out Session session))
                    return PortSIP_Errors.ECoreInviteSessionNotFound;
                if (!session.Held)
                    return PortSIP_Errors.ECoreCallNotHold;
                session.Held = false;
                return 0;
            }
        }

        public int muteSession(int sessionId, bool muteIncomingAudio, bool muteOutgoingAudio, bool muteIncomingVideo, bool muteOutgoingVideo)
        {
            // No media flows here, so there is nothing to mute beyond checking the session.
            return StateOf(sessionId) == null ? PortSIP_Errors.ECoreInviteSessionNotFound : 0;
        }

        public int refer(int sessionId, string referTo)
        {
            return Transfer(sessionId, 0, referTo);
        }

        public int attendedRefer(int sessionId, int replaceSessionId, string referTo)
        {
            if (StateOf(replaceSessionId) != CallState.Connected)
                return PortSIP_Errors.ECoreCallNotEstablished;
            return Transfer(sessionId, replaceSessionId, referTo);
        }

        /// <summary>Accepts a REFER received through onReceivedRefer: calls the refer target and returns that new call's session id.</summary>
        public int acceptRefer(int referId, string referSignaling)
        {
            (int SessionId, string ReferTo) received;
            lock (gate)
            {
                if (string.IsNullOrEmpty(referSignaling))
                    return PortSIP_Errors.ECoreArgumentNull;
                if (!refers.Remove(referId, out received))
                    return PortSIP_Errors.ECoreCallIdNotFound;
            }

            return PlaceCall(received.ReferTo, false);
        }

        public int rejectRefer(int referId)
        {
            lock (gate)
            {
                return refers.Remove(referId) ? 0 : PortSIP_Errors.ECoreCallIdNotFound;
            }
        }

        /// <summary>
        /// sessionId, methodName and msgType are ignored here. Each header goes into every INVITE
        /// that PlaceCall builds later, until clearAddedSipMessageHeaders runs. The SDK adds it
        /// only to messages of the given session, method and message type.
        /// </summary>
        public int addSipMessageHeader(int sessionId, string methodName, int msgType, string headerName, string headerValue)
        {
            if (string.IsNullOrWhiteSpace(headerName))
                return PortSIP_Errors.ECoreSipHeaderNameEmpty;
            if (string.IsNullOrEmpty(headerValue))
                return PortSIP_Errors.ECoreSipHeaderValueEmpty;
            lock (gate)
            {
                addedHeaders.Add($"{headerName}: {headerValue}");
            }

            return NextId();
        }

        public void clearAddedSipMessageHeaders()
        {
            lock (gate)
            {
                addedHeaders.Clear();
            }
        }

        /// <summary>Returns the message id that onSendOutOfDialogMessageSuccess/Failure report.</summary>
        public int sendOutOfDialogMessage(string to, string mimeType, string subMimeType, bool isSMS, byte[] message, int messageLength)
        {
            lock (gate)
            {
                if (!initialized)
                    return PortSIP_Errors.ECoreNotInitialized;
                if (!registered)
                    return PortSIP_Errors.ECoreNotRegistered;
            }

            if (string.IsNullOrWhiteSpace(to) || message == null || messageLength < 0 || messageLength > message.Length)
                return PortSIP_Errors.ECoreArgumentNull;

            int messageId = NextId();
            string toUri = ToUri(to);
            Later(() =>
            {
                var answer = AnswerOf(toUri);
                if (answer.Code >= 300)
                    RaiseSendOutOfDialogMessageFailure(messageId, displayName, OwnUri, string.Empty, toUri, answer.Text, answer.Code);
                else
                    RaiseSendOutOfDialogMessageSuccess(messageId, displayName, OwnUri, string.Empty, toUri);
            });
            return messageId;
        }

        public int getNumOfPlayoutDevices() => initialized ? audioDeviceLayer == 1 ? 1 : 0 : PortSIP_Errors.ECoreNotInitialized;

        public int getNumOfRecordingDevices() => getNumOfPlayoutDevices();

        public int getPlayoutDeviceName(int deviceIndex, StringBuilder nameUTF8, int nameUTF8Length)
            => DeviceName(deviceIndex, VirtualPlayoutDevice, nameUTF8, nameUTF8Length);

        public int getRecordingDeviceName(int deviceIndex, StringBuilder nameUTF8, int nameUTF8Length)
            => DeviceName(deviceIndex, VirtualRecordingDevice, nameUTF8, nameUTF8Length);

        public int setAudioDeviceId(int recordingDeviceId, int playoutDeviceId)
        {
            lock (gate)
            {
                if (!initialized)
                    return PortSIP_Errors.ECoreNotInitialized;
                if (sessions.Values.Any(s => s.State == CallState.Connected))
                    return PortSIP_Errors.EAudioCantSetDeviceIdDuringCall;
                int count = getNumOfPlayoutDevices();
                if (recordingDeviceId < 0 || recordingDeviceId >= count || playoutDeviceId < 0 || playoutDeviceId >= count)
                    return PortSIP_Errors.EDeviceGetDeviceNameFailure;
                return 0;
            }
        }

        // Audio processing and levels: there is no audio path here, so these only report success.
        public int setSpeakerVolume(int volume) => 0;

        public int setMicVolume(int volume) => 0;

        public void muteMicrophone(bool mute)
        {
        }

        public void muteSpeaker(bool mute)
        {
        }

        public int enableAEC(bool state) => 0;

        public int enableAGC(bool state) => 0;

        public int enableANS(bool state) => 0;

        public int enableCNG(bool state) => 0;

        public int enableVAD(bool state) => 0;

        // ---- The remote side, for tests (stand-in only; the SDK has no such members). ----

        /// <summary>Sets what the simulated registrar answers to REGISTER of this user (default 200 OK).</summary>
        public static void SimulateRegistrarAnswer(string userName, int statusCode, string statusText)
        {
            registrarAnswers[userName] = (statusCode, statusText);
        }

        /// <summary>
        /// Sets the final answer of the simulated party with this number (user part of its URI) to
        /// calls and out-of-dialog messages: 200 (default) answers, 180 keeps a call ringing, 300+
        /// fails it (onInviteFailure / onSendOutOfDialogMessageFailure with this code and text).
        /// </summary>
        public static void SimulateCalleeAnswer(string number, int statusCode, string statusText)
        {
            calleeAnswers[number] = (statusCode, statusText);
        }

        /// <summary>
        /// A remote party calls the registered user: raises onInviteIncoming, then onReceivedSignaling
        /// with the INVITE (sipMessage, or a plain one when null). Returns the new session id, or
        /// ECoreNotRegistered when no instance is registered as calleeUserName.
        /// </summary>
        public static int SimulateIncomingCall(string calleeUserName, string caller, string callerDisplayName, string sipMessage)
        {
            PortSIPLib lib = Registered(calleeUserName);
            if (lib == null)
                return PortSIP_Errors.ECoreNotRegistered;

            int sessionId = NextId();
            string invite = sipMessage ?? $"INVITE {lib.OwnUri} SIP/2.0\r\nFrom: \"{callerDisplayName}\" <{caller}>\r\nTo: <{lib.OwnUri}>\r\nCall-ID: {sessionId}@{LocalHost}\r\n\r\n";
            lock (lib.gate)
            {
                lib.sessions[sessionId] = new Session { Incoming = true, State = CallState.IncomingRinging, Remote = caller };
            }

            lib.Now(() =>
            {
                lib.RaiseInviteIncoming(sessionId, callerDisplayName, caller, lib.displayName, lib.OwnUri, "PCMU", string.Empty, true, false, invite);
                lib.RaiseReceivedSignaling(sessionId, invite);
            });
            return sessionId;
        }

        /// <summary>The remote party of this call hangs up (BYE, or CANCEL while ringing): raises onInviteClosed.</summary>
        public static bool SimulateRemoteHangUp(int sessionId)
        {
            PortSIPLib lib = Owner(sessionId);
            if (lib == null)
                return false;

            lib.Now(() =>
            {
                if (lib.Close(sessionId))
                    lib.RaiseInviteClosed(sessionId);
            });
            return true;
        }

        /// <summary>
        /// The remote party of this established call sends a REFER to referTo: raises onReceivedRefer.
        /// Returns the refer id (the sink passes it to acceptRefer/rejectRefer), or INVALID_SESSION_ID.
        /// </summary>
        public static int SimulateIncomingRefer(int sessionId, string referTo)
        {
            PortSIPLib lib = Owner(sessionId);
            if (lib == null || lib.StateOf(sessionId) != CallState.Connected)
                return PortSIP_Errors.INVALID_SESSION_ID;

            int referId = NextId();
            string remote;
            lock (lib.gate)
            {
                remote = lib.sessions[sessionId].Remote;
                lib.refers[referId] = (sessionId, referTo);
            }

            string message = $"REFER {lib.OwnUri} SIP/2.0\r\nFrom: <{remote}>\r\nTo: <{lib.OwnUri}>\r\nRefer-To: <{referTo}>\r\n\r\n";
            lib.Now(() => lib.RaiseReceivedRefer(sessionId, referId, referTo, remote, message));
            return referId;
        }

        /// <summary>A remote party sends an out-of-dialog MESSAGE (text/plain, UTF-8) to the registered user: raises onRecvOutOfDialogMessage.</summary>
        public static bool SimulateIncomingMessage(string toUserName, string from, string text)
        {
            PortSIPLib lib = Registered(toUserName);
            if (lib == null)
                return false;

            byte[] data = Encoding.UTF8.GetBytes(text);
            lib.Now(() => lib.RaiseRecvOutOfDialogMessage(string.Empty, from, lib.displayName, lib.OwnUri, "text", "plain", data, data.Length));
            return true;
        }

        /// <summary>Waits until every callback queued so far (by any instance) has been delivered.</summary>
        public static bool WaitForPendingCallbacks(TimeSpan timeout)
        {
            // Callbacks may queue further callbacks (acceptRefer places a call), so wait until no
            // instance has queued anything new. Not to be called from a callback.
            DateTime end = DateTime.UtcNow + timeout;
            while (true)
            {
                Task[] queued;
                lock (instances)
                {
                    queued = instances.Select(i => i.pending).ToArray();
                }

                TimeSpan left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || !Task.WaitAll(queued, left))
                    return false;
                lock (instances)
                {
                    if (instances.Select(i => i.pending).SequenceEqual(queued))
                        return true;
                }
            }
        }

        // ---- Internals ----

        private static string LocalHost => "127.0.0.1";

        private static int NextId() => Interlocked.Increment(ref lastId);

        private static PortSIPLib Registered(string user)
        {
            lock (instances)
            {
                return instances.FirstOrDefault(i => i.registered && i.userName == user);
            }
        }

        private static PortSIPLib Owner(int sessionId)
        {
            lock (instances)
            {
                return instances.FirstOrDefault(i => { lock (i.gate) { return i.sessions.ContainsKey(sessionId); } });
            }
        }

        private static string NumberOf(string uri)
        {
            int start = uri.IndexOf(':') + 1;
            int end = uri.IndexOf('@');
            return end > start ? uri.Substring(start, end - start) : uri.Substring(start);
        }

        private static (int Code, string Text) AnswerOf(string uri) => AnswerOf(calleeAnswers, NumberOf(uri));

        private static (int Code, string Text) AnswerOf(ConcurrentDictionary<string, (int Code, string Text)> answers, string key)
            => answers.TryGetValue(key, out var answer) ? answer : (200, "OK");

        private int InitializeCore(int maxCallLines, int audioDeviceLayer)
        {
            lock (gate)
            {
                if (initialized)
                    return PortSIP_Errors.ECoreAlreadyInitialized;
                initialized = true;
                this.maxCallLines = maxCallLines;
                this.audioDeviceLayer = audioDeviceLayer;
                return 0;
            }
        }

        private int SetUserCore(string userName, string displayName, string authName, string password, string userDomain, string sipServer, int sipServerPort)
        {
            if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(authName))
                return PortSIP_Errors.ECoreUserNameAuthNameEmpty;
            if (string.IsNullOrWhiteSpace(sipServer))
                return PortSIP_Errors.ECoreSIPServerEmpty;
            if (sipServerPort <= 0 || sipServerPort > 65535)
                return PortSIP_Errors.ECorePortOutOfRange;
            lock (gate)
            {
                if (!initialized)
                    return PortSIP_Errors.ECoreNotInitialized;
                this.userName = string.IsNullOrEmpty(userName) ? authName : userName;
                this.displayName = displayName ?? string.Empty;
                this.userDomain = userDomain ?? string.Empty;
                this.sipServer = sipServer;
                return 0;
            }
        }

        private string ToUri(string target)
        {
            if (target.StartsWith("sip:", StringComparison.OrdinalIgnoreCase) || target.StartsWith("sips:", StringComparison.OrdinalIgnoreCase))
                return target;
            return target.Contains('@') ? "sip:" + target : $"sip:{target}@{(userDomain.Length > 0 ? userDomain : sipServer)}";
        }

        private CallState? StateOf(int sessionId)
        {
            lock (gate)
            {
                return sessions.TryGetValue(sessionId, out Session session) ? session.State : null;
            }
        }

        private bool Close(int sessionId)
        {
            lock (gate)
            {
                return sessions.Remove(sessionId);
            }
        }

        /// <summary>
        /// Every answered call reports PCMU audio, plus H264 when videoCall is set, rather than
        /// codecs negotiated with the remote party as the SDK reports them.
        /// </summary>
        private int PlaceCall(string callee, bool videoCall)
        {
            if (string.IsNullOrWhiteSpace(callee))
                return PortSIP_Errors.ECoreCalleeEmpty;

            int sessionId;
            string uri, invite;
            lock (gate)
            {
                if (!initialized)
                    return PortSIP_Errors.ECoreNotInitialized;
                if (!registered)
                    return PortSIP_Errors.ECoreNotRegistered;
                if (maxCallLines > 0 && sessions.Count >= maxCallLines)
                    return PortSIP_Errors.ECoreNoFreeDialogSession;

                uri = ToUri(callee);
                sessionId = NextId();
                sessions[sessionId] = new Session { State = CallState.Calling, Remote = uri };
                invite = $"INVITE {uri} SIP/2.0\r\nFrom: \"{displayName}\" <{OwnUri}>\r\nTo: <{uri}>\r\nCall-ID: {sessionId}@{LocalHost}\r\n"
                    + string.Concat(addedHeaders.Select(h => h + "\r\n")) + "\r\n";
            }

            Later(() =>
            {
                if (StateOf(sessionId) != CallState.Calling)
                    return;
                RaiseSendingSignaling(sessionId, invite);
                RaiseInviteTrying(sessionId);

                var answer = AnswerOf(uri);
                string Response(int code, string text) => $"SIP/2.0 {code} {text}\r\nFrom: <{OwnUri}>\r\nTo: <{uri}>\r\nCall-ID: {sessionId}@{LocalHost}\r\n\r\n";
                if (answer.Code >= 300)
                {
                    if (Close(sessionId))
                        RaiseInviteFailure(sessionId, answer.Text, answer.Code, Response(answer.Code, answer.Text));
                    return;
                }

                RaiseInviteRinging(sessionId, "Ringing", 180, Response(180, "Ringing"));
                lock (gate)
                {
                    if (answer.Code < 200 || !sessions.TryGetValue(sessionId, out Session session) || session.State != CallState.Calling)
                        return;
                    session.State = CallState.Connected;
                }

                // A 180 answer stops after onInviteRinging, so the call stays in Calling until
                // hangUp or SimulateRemoteHangUp.
                RaiseInviteAnswered(sessionId, displayName, OwnUri, string.Empty, uri, "PCMU", videoCall ? "H264" : string.Empty, true, videoCall, Response(answer.Code, answer.Text));
                RaiseInviteConnected(sessionId);
            });
            return sessionId;
        }

        private int Transfer(int sessionId, int replaceSessionId, string referTo)
        {
            if (string.IsNullOrWhiteSpace(referTo))
                return PortSIP_Errors.ECoreArgumentNull;
            CallState? state = StateOf(sessionId);
            if (state == null)
                return PortSIP_Errors.ECoreInviteSessionNotFound;
            if (state != CallState.Connected)
                return PortSIP_Errors.ECoreCallNotEstablished;

            // The remote party accepts the REFER, reaches referTo, then ends its calls with us.
            Later(() =>
            {
                if (StateOf(sessionId) == null)
                    return;
                RaiseReferAccepted(sessionId);
                RaiseTransferTrying(sessionId);
                RaiseTransferRinging(sessionId);
                RaiseACTVTransferSuccess(sessionId);
                if (replaceSessionId != 0 && Close(replaceSessionId))
                    RaiseInviteClosed(replaceSessionId);
                if (Close(sessionId))
                    RaiseInviteClosed(sessionId);
            });
            return 0;
        }

        private int DeviceName(int deviceIndex, string name, StringBuilder buffer, int bufferLength)
        {
            int count = getNumOfPlayoutDevices();
            if (count < 0)
                return count;
            if (deviceIndex < 0 || deviceIndex >= count)
                return PortSIP_Errors.EDeviceGetDeviceNameFailure;
            if (buffer == null || Encoding.UTF8.GetByteCount(name) >= bufferLength)
                return PortSIP_Errors.ECoreBufferTooSmall;
            buffer.Clear().Append(name);
            return 0;
        }

        /// <summary>Queues one finished operation's callbacks on this instance's callback thread, after the network delay.</summary>
        private void Later(Action callbacks)
        {
            lock (gate)
            {
                pending = pending.ContinueWith(async _ =>
                {
                    await Task.Delay(NetworkDelayMs).ConfigureAwait(false);
                    Deliver(callbacks);
                }, TaskScheduler.Default).Unwrap();
            }
        }

        /// <summary>Delivers callbacks in order after those already queued and waits for them (used by the Simulate* methods).</summary>
        private void Now(Action callbacks)
        {
            Task delivered;
            lock (gate)
            {
                delivered = pending = pending.ContinueWith(_ => Deliver(callbacks), TaskScheduler.Default);
            }

            delivered.Wait();
        }

        private static void Deliver(Action callbacks)
        {
            try
            {
                callbacks();
            }
            catch (Exception e)
            {
                // A callback that throws must not stop later callbacks of this instance.
                Console.Error.WriteLine($"PortSIP stand-in: a callback threw: {e}");
            }
        }

        private static StringBuilder Text(string value) => new StringBuilder(value);

        partial void RaiseRegisterSuccess(string statusText, int statusCode, string sipMessage);
        partial void RaiseRegisterFailure(string statusText, int statusCode, string sipMessage);
        partial void RaiseInviteIncoming(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo, string sipMessage);
        partial void RaiseInviteTrying(int sessionId);
        partial void RaiseInviteRinging(int sessionId, string statusText, int statusCode, string sipMessage);
        partial void RaiseInviteAnswered(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo, string sipMessage);
        partial void RaiseInviteFailure(int sessionId, string reason, int code, string sipMessage);
        partial void RaiseInviteConnected(int sessionId);
        partial void RaiseInviteClosed(int sessionId);
        partial void RaiseReceivedRefer(int sessionId, int referId, string to, string from, string referSipMessage);
        partial void RaiseReferAccepted(int sessionId);
        partial void RaiseTransferTrying(int sessionId);
        partial void RaiseTransferRinging(int sessionId);
        partial void RaiseACTVTransferSuccess(int sessionId);
        partial void RaiseReceivedSignaling(int sessionId, string signaling);
        partial void RaiseSendingSignaling(int sessionId, string signaling);
        partial void RaiseRecvOutOfDialogMessage(string fromDisplayName, string from, string toDisplayName, string to, string mimeType, string subMimeType, byte[] messageData, int messageDataLength);
        partial void RaiseSendOutOfDialogMessageSuccess(int messageId, string fromDisplayName, string from, string toDisplayName, string to);
        partial void RaiseSendOutOfDialogMessageFailure(int messageId, string fromDisplayName, string from, string toDisplayName, string to, string reason, int code);
    }
}
