/*
 * Keeps one PortSipWrapper per SipAccount and receives the SIP SDK's callbacks for all of them,
 * turning SDK events into messages published on the message aggregator. Each callback names its
 * account by callbackIndex, which the code treats as a SipAccount.Id: it finds the wrapper by that
 * id, then searches the wrapper's CallSessions by session id. An incoming call claims a free call
 * session in onInviteIncoming and waits in incomingCallSessions. Its Added message is published
 * only in onReceivedSignaling, once the signaling text has set the doorcall and storeycall flags.
 * Ringing, answer, connect, failure and close events update the session's SipCall and publish
 * updates or removals, and registration and out-of-dialog message results go out as registration
 * and SSMP messages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;

using JetBrains.Annotations;

using PortSIP;

using Tallavel.Access.Logging;
using Tallavel.Access.SipPlugin.Entities;
using Tallavel.Access.SipPlugin.Entities.PhoneService;
using Tallavel.Access.SipPlugin.Entities.SsmpService;
using Tallavel.Access.SipPlugin.EventAggregator;
using Tallavel.Access.SipPlugin.PortSip;
using Tallavel.Access.SipPlugin.Services.PhoneService;
using Tallavel.Access.SipPlugin.Services.RegistrationService;
using Tallavel.Access.SipPlugin.Services.SsmpService;
using Tallavel.Access.SipPlugin.Util;

namespace Tallavel.Access.SipPlugin.Services
{
    /// <summary>
    /// Each wrapper is created with this instance as its callback target, so one container receives
    /// SDK events for every account it holds. Callbacks that are not needed only log or return 0.
    /// </summary>
    internal class PortSipContainer : SIPCallbackEvents
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private readonly IEntityFactory entityFactory;
        private readonly IMessageAggregator messageAggregator;
        /// <summary>
        /// Holds one wrapper per account. Lookups by numeric id scan all keys, so their cost grows
        /// with the number of accounts.
        /// </summary>
        private readonly ConcurrentDictionary<SipAccount, PortSipWrapper> portSipWrappers = new ConcurrentDictionary<SipAccount, PortSipWrapper>();
        /// <summary>
        /// Holds incoming call sessions from onInviteIncoming until their first signaling arrives
        /// in onReceivedSignaling, which is the only place entries are removed. The key joins the
        /// account id and the session id with an underscore, so account 3, session 17 gives "3_17".
        /// </summary>
        private readonly ConcurrentDictionary<string, CallSession> incomingCallSessions = new ConcurrentDictionary<string, CallSession>();

        public PortSipContainer(
            [NotNull] IEntityFactory entityFactory,
            [NotNull] IMessageAggregator messageAggregator)
        {
            this.entityFactory = entityFactory;
            this.messageAggregator = messageAggregator;
        }

        /// <summary>
        /// Returns a copy made at the moment of the call. Accounts added or removed later do not
        /// appear in a copy already taken.
        /// </summary>
        public System.Collections.Immutable.ImmutableDictionary<SipAccount, PortSipWrapper> PortSipDictionary => portSipWrappers.ToImmutableDictionary();

        /// <summary>
        /// Creates a wrapper only for an account that is not yet present. A second add of the same
        /// account is logged and ignored, and no second wrapper is created.
        /// </summary>
        public void AddSipAccount([NotNull] SipAccount sipAccount)
        {
            if (portSipWrappers.ContainsKey(sipAccount))
            {
                logger.Info("Dictionary already contains AccessUser '{0}', skipping.", sipAccount.Id);
                return;
            }

            PortSipWrapper pspw = entityFactory.CreatePortSipWrapper(sipAccount, this);

            // TryAdd can still fail if another thread adds the same key between the ContainsKey
            // check and this call. In that case the new wrapper is not stored and only an error is
            // logged.
            if (!portSipWrappers.TryAdd(sipAccount, pspw))
            {
                logger.Error("Unable to add the SipAccount '{0}' and its corresponding wrapper to the dictionary.", sipAccount.Id);
            }
        }

        /// <summary>
        /// Removing an unknown account throws SipAccountNotFoundException with Id set. Otherwise
        /// the method removes only the dictionary entry.
        /// </summary>
        public void RemoveSipAccount([NotNull] SipAccount sipAccount)
        {
            if (!portSipWrappers.ContainsKey(sipAccount))
            {
                logger.Error("AccessUser '{0}' is not in the dictionary.", sipAccount.Id);
                throw new SipAccountNotFoundException()
                {
                    Id = sipAccount.Id,
                };
            }

            if (portSipWrappers.TryRemove(sipAccount, out PortSipWrapper _))
            {
                logger.Debug("Removing of SipAccount was successful.");
            }
        }

        /// <summary>
        /// Scans the keys for a matching Id and returns the first match. When nothing matches it
        /// throws SipAccountNotFoundException without an Id, and the private Try helpers below turn
        /// that exception into false.
        /// </summary>
        public SipAccount GetSipAccount(int id)
        {
            if (portSipWrappers.Keys.Any(au => au.Id.Equals(id)))
            {
                return portSipWrappers.Keys.First(au => au.Id.Equals(id));
            }

            throw new SipAccountNotFoundException();
        }

        /// <summary>
        /// Throws SipAccountNotFoundException when the account is not a key, rather than returning
        /// null.
        /// </summary>
        public PortSipWrapper GetPortSipWrapper([NotNull] SipAccount sipAccount)
        {
            if (portSipWrappers.ContainsKey(sipAccount))
            {
                return portSipWrappers[sipAccount];
            }

            throw new SipAccountNotFoundException();
        }

        /// <summary>
        /// Resolves the id to an account and the account to its wrapper. An unknown id throws from
        /// GetSipAccount.
        /// </summary>
        public PortSipWrapper GetPortSipWrapper(int sipAccountId)
        {
            SipAccount sipAccount = GetSipAccount(sipAccountId);
            return GetPortSipWrapper(sipAccount);
        }

        /// <summary>
        /// Publishes a connected RegistrationServiceMessage, using callbackIndex as the account id
        /// and carrying the SDK status code and text through unchanged.
        /// </summary>
        public int onRegisterSuccess(int callbackIndex, int callbackObject, string statusText, int statusCode)
        {
            logger.Info("Account '{0}' registered with '{1} ({2})'.", callbackIndex, statusCode, statusText);

            var message = new RegistrationServiceMessage()
            {
                SipAccountId = callbackIndex,
                IsConneced = true,
                StatusCode = statusCode,
                StatusText = statusText,
            };

            this.messageAggregator.Publish(message);

            return 0;
        }

        /// <summary>
        /// Same message as onRegisterSuccess, but with IsConneced false.
        /// </summary>
        public int onRegisterFailure(int callbackIndex, int callbackObject, string statusText, int statusCode)
        {
            logger.Info("Account '{0}' failed to register. SDK answered with '{1} ({2})'.", callbackIndex, statusCode, statusText);

            var message = new RegistrationServiceMessage()
            {
                SipAccountId = callbackIndex,
                IsConneced = false,
                StatusCode = statusCode,
                StatusText = statusText,
            };

            this.messageAggregator.Publish(message);

            return 0;
        }

        /// <summary>
        /// First step of an incoming call. It claims a free call session and fills in its SipCall,
        /// but does not announce the call yet, because onReceivedSignaling publishes it once the
        /// call type is known.
        /// </summary>
        public int onInviteIncoming(
            int callbackIndex,
            int callbackObject,
            int sessionId,
            string callerDisplayName,
            string caller,
            string calleeDisplayName,
            string callee,
            string audioCodecNames,
            string videoCodecNames,
            bool existsAudio,
            bool existsVideo)
        {
            logger.Info($"Wrapper: '{callbackIndex}': SessionId '{sessionId}' incoming call from '{caller}'.");
            logger.Trace($"Wrapper '{callbackIndex}': SessionId '{sessionId}', callerDisplayName '{callerDisplayName}', caller '{caller}', calleeDisplayName '{calleeDisplayName}', callee '{callee}', audioCodecNames '{audioCodecNames}', existsAudio '{existsAudio}'");

            // If no wrapper matches the index, the call is neither rejected nor tracked here.
            if (!TryGetWrapper(out PortSipWrapper current, callbackIndex))
            {
                logger.Warn("No wrapper found for given callbackIndex '{0}'", callbackIndex);
                return 0;
            }

            // When every call session of the wrapper is taken, the call is rejected with BusyHere
            // and nothing is published.
            if (!current.TryGetFreeCallSession(out CallSession callSession))
            {
                logger.Warn("Wrapper '{0}': no free call session available, rejecting call.", callbackIndex);
                current.PortSipSdkLib.rejectCall(sessionId, (int)SipStatusCode.BusyHere);
                return 0;
            }

            // Binds the claimed session to the SDK session id, so later callbacks for this
            // sessionId find it through TryGetCallSession.
            callSession.RecvCallState = true;
            callSession.SessionId = sessionId;

            // Incoming calls start in Ring. That state differs from Ringing, which onInviteRinging
            // sets and onInviteAnswered tests. The number is pulled out of the caller string by
            // Helpers.GetSipNumberFromString.
            callSession.Call = new SipCall(callbackIndex, sessionId)
            {
                DisplayName = callerDisplayName,
                CallNumber = Helpers.GetSipNumberFromString(caller),
                State = CallState.Ring,
                IsIncoming = true,
            };

            // Parks the session until its signaling arrives. If the same key is already present,
            // TryAdd returns false and the existing entry stays.
            this.incomingCallSessions.TryAdd($"{callbackIndex}_{sessionId}", callSession);

            return 0;
        }

        /// <summary>
        /// Only logs; no state changes.
        /// </summary>
        public int onInviteTrying(int callbackIndex, int callbackObject, int sessionId)
        {
            logger.Info("Wrapper '{0}': CallSession '{1}' is 'TRYING'...", callbackIndex, sessionId);
            return 0;
        }

        /// <summary>
        /// Early media and codec details are ignored.
        /// </summary>
        public int onInviteSessionProgress(
            int callbackIndex,
            int callbackObject,
            int sessionId,
            string audioCodecNames,
            string videoCodecNames,
            bool existsEarlyMedia,
            bool existsAudio,
            bool existsVideo)
        {
            return 0;
        }

        /// <summary>
        /// Moves the session's call to Ringing and publishes an Updated message once per call.
        /// </summary>
        public int onInviteRinging(
            int callbackIndex,
            int callbackObject,
            int sessionId,
            string statusText,
            int statusCode)
        {
            logger.Info($"Wrapper '{callbackIndex}': SessionId '{sessionId}', StatusText  '{statusText}', StatusCode  '{statusCode}'");

            if (!this.TryGetCallSession(out CallSession callSession, callbackIndex, sessionId))
            {
                logger.Warn("No call session found for wrapper '{0}' and session id '{1}'", callbackIndex, sessionId);
                return 0;
            }

            // A repeated ringing callback for a call already in Ringing publishes nothing, so
            // listeners see one update.
            if (callSession.Call.State == CallState.Ringing)
            {
                return 0;
            }

            callSession.Call.State = CallState.Ringing;

            this.messageAggregator.Publish(
                PhoneServiceMessage.Create(callbackIndex, CallChange.Updated, callSession.Call));

            return 0;
        }

        /// <summary>
        /// Marks the session as active and the call as Online, then publishes an Updated message
        /// with the number of the other party.
        /// </summary>
        public int onInviteAnswered(
            int callbackIndex,
            int callbackObject,
            int sessionId,
            string callerDisplayName,
            string caller,
            string calleeDisplayName,
            string callee,
            string audioCodecNames,
            string videoCodecNames,
            bool existsAudio,
            bool existsVideo)
        {
            logger.Info("Wrapper '{0}': SessionId '{1}' has been answered.", callbackIndex, sessionId);
            logger.Trace("Wrapper '{0}': SessionId '{1}', callerDisplayName  '{2}', caller  '{3}', calleeDisplayName  '{4}', callee  '{5}', audioCodecNames  '{6}', existsAudio  '{7}'", callbackIndex, sessionId, callerDisplayName, caller, calleeDisplayName, callee, audioCodecNames, existsAudio);

            if (!this.TryGetCallSession(out CallSession callSession, callbackIndex, sessionId))
            {
                logger.Warn("No call session found for wrapper '{0}' and session id '{1}'", callbackIndex, sessionId);
                return 0;
            }

            callSession.SessionState = true;

            // The number and name shown depend on the call's state before the answer. A call in
            // Ringing, set by onInviteRinging, takes the callee number and callee display name. A
            // call in any other state, such as an incoming call still in Ring, keeps the caller
            // number and its existing display name.
            string number = caller;
            if (callSession.Call.State == CallState.Ringing)
            {
                number = callee;
                callSession.Call.DisplayName = calleeDisplayName;
            }

            callSession.Call.CallNumber = Helpers.GetSipNumberFromString(number);
            callSession.Call.State = CallState.Online;

            this.messageAggregator.Publish(
                PhoneServiceMessage.Create(callbackIndex, CallChange.Updated, callSession.Call));

            return 0;
        }

        /// <summary>
        /// Frees the session of a call that could not be set up and publishes a message built from
        /// the call and the SDK failure code.
        /// </summary>
        public int onInviteFailure(
            int callbackIndex,
            int callbackObject,
            int sessionId,
            string reason,
            int code)
        {
            logger.Info("Wrapper '{0}': SessionId '{1}', unable to initiate a call, reason '{2}', code '{3}'", callbackIndex, sessionId, reason, code);

            if (!TryGetCallSession(out CallSession cs, callbackIndex, sessionId))
            {
                logger.Warn("No call session found for wrapper '{0}' and session id '{1}'", callbackIndex, sessionId);
                return 0;
            }

            // The call is held in a local before Reset, so the published message uses the call the
            // session had, whatever Reset does to the session.
            SipCall call = cs.Call;
            cs.Reset();
            this.messageAggregator.Publish(PhoneServiceMessage.Create(call, code));

            return 0;
        }

        /// <summary>
        /// Codec or media changes within a session are only logged.
        /// </summary>
        public int onInviteUpdated(
            int callbackIndex,
            int callbackObject,
            int sessionId,
            string audioCodecNames,
            string videoCodecNames,
            bool existsAudio,
            bool existsVideo)
        {
            logger.Debug("Wrapper '{0}' NotImplemented: SessionId '{1}', audioCodecNames '{2}', videoCodecNames '{3}', existsAudio '{4}', existsVideo '{5}'", callbackIndex, sessionId, audioCodecNames, videoCodecNames, existsAudio, existsVideo);
            return 0;
        }

        /// <summary>
        /// Covers calls that reach the connected state without onInviteAnswered having set them
        /// Online.
        /// </summary>
        public int onInviteConnected(int callbackIndex, int callbackObject, int sessionId)
        {
            logger.Info("Wrapper '{0}': CallSession '{1}' is connected.", callbackIndex, sessionId);

            if (!TryGetCallSession(out CallSession callSession, callbackIndex, sessionId))
            {
                logger.Warn("No call session found for wrapper '{0}' and session id '{1}'", callbackIndex, sessionId);
                return 0;
            }

            // If onInviteAnswered already set Online, nothing is published again.
            if (callSession.Call.State == CallState.Online)
            {
                return 0;
            }

            callSession.Call.State = CallState.Online;
            this.messageAggregator.Publish(PhoneServiceMessage.Create(callbackIndex, CallChange.Updated, callSession.Call));

            return 0;
        }

        /// <summary>
        /// Forwarding is only logged.
        /// </summary>
        public int onInviteBeginingForward(int callbackIndex, int callbackObject, string forwardTo)
        {
            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: forwardTo '{forwardTo}'");

            return 0;
        }

        /// <summary>
        /// Ends the call: it sets the call to PostCall, frees the session, and publishes a Removed
        /// message for that call.
        /// </summary>
        public int onInviteClosed(int callbackIndex, int callbackObject, int sessionId)
        {
            logger.Info($"Wrapper: '{callbackIndex}': CallSession '{sessionId}' has been closed.");

            if (!this.TryGetCallSession(out var callSession, callbackIndex, sessionId))
            {
                logger.Warn($"No call session found for wrapper '{callbackIndex}' and session id '{sessionId}'");
                return 0;
            }

            // The call object is kept before Reset, so the Removed message still carries the call
            // with its final PostCall state.
            var call = callSession.Call;
            call.State = Entities.PhoneService.CallState.PostCall;
            callSession.Reset();

            this.messageAggregator.Publish(
                PhoneServiceMessage
                    .Create(callbackIndex, CallChange.Removed, call));

            return 0;
        }

        /// <summary>
        /// Remote hold and unhold are only logged and do not change HoldState.
        /// </summary>
        public int onRemoteHold(int callbackIndex, int callbackObject, int sessionId)
        {
            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: sessionId '{sessionId}'");
            return 0;
        }

        public int onRemoteUnHold(
            int callbackIndex,
            int callbackObject,
            int sessionId,
            string audioCodecNames,
            string videoCodecNames,
            bool existsAudio,
            bool existsVideo)
        {
            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: sessionId '{sessionId}', audioCodecNames '{audioCodecNames}', videoCodecNames '{videoCodecNames}', existsAudio '{existsAudio}', existsVideo '{existsVideo}'");
            return 0;
        }

        /// <summary>
        /// Handles a transfer request on an existing call. It puts the original call on hold,
        /// accepts the refer into a second free session, and links the two sessions. If it cannot
        /// continue, it rejects the refer or undoes the hold.
        /// </summary>
        public int onReceivedRefer(
            int callbackIndex,
            int callbackObject,
            int sessionId,
            int referId,
            string to,
            string from,
            string referSipMessage)
        {
            if (!this.TryGetCallSession(
                out PortSipWrapper current,
                out CallSession originCallSession,
                callbackIndex,
                sessionId))
            {
                // The out wrapper stays null only when the account lookup threw. A non-null
                // wrapper means the account exists but no session has this id, and only then can
                // the refer be rejected through that wrapper's SDK.
                if (current == null)
                {
                    logger.Warn("No PortSip wrapper found for callbackIndex '{0}'", callbackIndex);
                }
                else
                {
                    logger.Warn("No call session found for wrapper '{0}' and session id '{1}'", callbackIndex, sessionId);

                    current.PortSipSdkLib.rejectRefer(referId);
                }

                return 0;
            }

            PortSIPLib portSipSdk = current.PortSipSdkLib;

            // A free session is needed to hold the new call. Without one, the refer is rejected
            // before the original call is touched.
            if (!current.TryGetFreeCallSession(out CallSession referCallSession))
            {
                logger.Warn("Wrapper '{0}': Unable to accept refer, no free CallSession found", callbackIndex);

                portSipSdk.rejectRefer(referId);
                return 0;
            }

            // The original call is put on hold before acceptRefer, so it is already held when the
            // new session starts.
            portSipSdk.hold(originCallSession.SessionId);
            originCallSession.HoldState = true;

            int newSessionId = portSipSdk.acceptRefer(referId, referSipMessage);

            // acceptRefer returns the new session id. Zero or a negative value is treated as an
            // SDK error code: the method resolves it for the log, resets the reserved session and
            // takes the original call off hold again.
            if (newSessionId <= 0)
            {
                var sdkError = current.GetPortSipSdkError(newSessionId);
                logger.Warn("Wrapper '{0}': Failed to accept the refer because '{1}' error.", callbackIndex, sdkError);

                referCallSession.Reset();

                portSipSdk.unHold(originCallSession.SessionId);
                originCallSession.HoldState = false;
            }
            else
            {
                // On success the new session records its own id and the id of the call it came
                // from. Its Call is not set here and no message is published.
                referCallSession.SessionId = newSessionId;
                referCallSession.SessionState = true;
                referCallSession.IsReferCall = true;
                referCallSession.OriginCallSessionId = originCallSession.SessionId;
            }

            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: sessionId '{sessionId}', referId '{referId}', to '{to}', from '{from}', referSipMessage '{referSipMessage}'");
            return 0;
        }

        /// <summary>
        /// Refer and transfer progress callbacks below are only logged.
        /// </summary>
        public int onReferAccepted(int callbackIndex, int callbackObject, int sessionId)
        {
            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: sessionId '{sessionId}'");
            return 0;
        }

        public int onReferRejected(
            int callbackIndex,
            int callbackObject,
            int sessionId,
            string reason,
            int code)
        {
            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: SessionId '{sessionId}', reason '{reason}'");
            return 0;
        }

        public int onTransferTrying(int callbackIndex, int callbackObject, int sessionId)
        {
            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: SessionId '{sessionId}'");
            return 0;
        }

        public int onTransferRinging(int callbackIndex, int callbackObject, int sessionId)
        {
            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: SessionId '{sessionId}'");
            return 0;
        }

        public int onACTVTransferSuccess(int callbackIndex, int callbackObject, int sessionId)
        {
            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: SessionId '{sessionId}'");
            return 0;
        }

        public int onACTVTransferFailure(int callbackIndex, int callbackObject, int sessionId, string reason, int code)
        {
            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: SessionId '{sessionId}', reason '{reason}', code '{code}'");
            return 0;
        }

        /// <summary>
        /// Called for each received SIP message. It acts only on the first message for a session
        /// parked by onInviteIncoming, and publishes that call as Added.
        /// </summary>
        public int onReceivedSignaling(int callbackIndex, int callbackObject, int sessionId, System.Text.StringBuilder signaling)
        {
            logger.Trace($"Received from client '{callbackIndex}': {signaling}");

            // Messages for sessions that are not parked, or were already handled, return right
            // away.
            if (!incomingCallSessions.ContainsKey($"{callbackIndex}_{sessionId}"))
            {
                return 0;
            }

            // Removing the entry makes a later message for the same session return early above, so
            // Added is published once per incoming call. If another thread removed the entry
            // first, this one publishes nothing.
            if (!incomingCallSessions.TryRemove(
                $"{callbackIndex}_{sessionId}",
                out CallSession callSession))
            {
                return 0;
            }

            // The call type comes from a plain substring search of the raw message text. Text that
            // contains "calltype=doorcall" sets IsDoorcall true and, lacking
            // "calltype=storeycall", leaves IsStoreycall false. Text with neither substring leaves
            // both false.
            callSession.Call.IsDoorcall = signaling.ToString().Contains("calltype=doorcall");
            callSession.Call.IsStoreycall = signaling.ToString().Contains("calltype=storeycall");

            this.messageAggregator.Publish(
                PhoneServiceMessage.Create(callbackIndex, CallChange.Added, callSession.Call));
            return 0;
        }

        /// <summary>
        /// Outgoing signaling is only logged, at Debug and again at Trace.
        /// </summary>
        public int onSendingSignaling(
            int callbackIndex,
            int callbackObject,
            int sessionId,
            System.Text.StringBuilder signaling)
        {
            logger.Debug($"Wrapper '{callbackIndex}' SIP Message sent: sessionId '{sessionId}', signalling '{signaling}'");
            logger.Trace($"Wrapper '{callbackIndex}': Message {signaling}");
            return 0;
        }

        /// <summary>
        /// Voice and fax message notifications, DTMF, OPTIONS and INFO are only logged.
        /// </summary>
        public int onWaitingVoiceMessage(
            int callbackIndex,
            int callbackObject,
            string messageAccount,
            int urgentNewMessageCount,
            int urgentOldMessageCount,
            int newMessageCount,
            int oldMessageCount)
        {
            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: messageAccount '{messageAccount}', urgentNewMessageCount '{urgentNewMessageCount}', urgentOldMessageCount '{urgentOldMessageCount}', newMessageCount '{newMessageCount}', oldMessageCount '{oldMessageCount}'");
            return 0;
        }

        public int onWaitingFaxMessage(
            int callbackIndex,
            int callbackObject,
            string messageAccount,
            int urgentNewMessageCount,
            int urgentOldMessageCount,
            int newMessageCount,
            int oldMessageCount)
        {
            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: messageAccount '{messageAccount}', urgentNewMessageCount '{urgentNewMessageCount}', urgentOldMessageCount '{urgentOldMessageCount}', newMessageCount '{newMessageCount}', oldMessageCount '{oldMessageCount}'");
            return 0;
        }

        public int onRecvDtmfTone(int callbackIndex, int callbackObject, int sessionId, int tone)
        {
            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: sessionId '{sessionId}', tone '{tone}'");
            return 0;
        }

        public int onRecvOptions(int callbackIndex, int callbackObject, System.Text.StringBuilder optionsMessage)
        {
            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: optionsMessage '{optionsMessage}'");
            return 0;
        }

        public int onRecvInfo(int callbackIndex, int callbackObject, System.Text.StringBuilder infoMessage)
        {
            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: infoMessage '{infoMessage}'");
            return 0;
        }

        /// <summary>
        /// The presence callbacks ignore their arguments and return 0.
        /// </summary>
        public int onPresenceRecvSubscribe(
            int callbackIndex,
            int callbackObject,
            int subscribeId,
            string fromDisplayName,
            string from,
            string subject)
        {
            return 0;
        }

        public int onPresenceOnline(
            int callbackIndex,
            int callbackObject,
            string fromDisplayName,
            string from,
            string stateText)
        {
            return 0;
        }

        public int onPresenceOffline(int callbackIndex, int callbackObject, string fromDisplayName, string from)
        {
            return 0;
        }

        /// <summary>
        /// The payload is decoded as UTF-8 for the log only. Nothing is published for in-dialog
        /// messages.
        /// </summary>
        public int onRecvMessage(
            int callbackIndex,
            int callbackObject,
            int sessionId,
            string mimeType,
            string subMimeType,
            byte[] messageData,
            int messageDataLength)
        {
            var contentStr = System.Text.Encoding.UTF8.GetString(messageData);
            logger.Debug($"Wrapper '{callbackIndex}': sessionId '{sessionId}', mimeType '{mimeType}', subMimeType '{contentStr}'");

            return 0;
        }

        /// <summary>
        /// Turns an out-of-dialog message into an SSMP MessageReceived message for the same
        /// account. The whole byte array is decoded as UTF-8, and messageDataLength is not
        /// consulted.
        /// </summary>
        public int onRecvOutOfDialogMessage(
            int callbackIndex,
            int callbackObject,
            string fromDisplayName,
            string from,
            string toDisplayName,
            string to,
            string mimeType,
            string subMimeType,
            byte[] messageData,
            int messageDataLength)
        {
            string contentStr = System.Text.Encoding.UTF8.GetString(messageData);

            logger.Debug($"Wrapper '{callbackIndex}': SSMP message received.");
            logger.Debug($"MimeType '{mimeType}', SubMimeType '{subMimeType}', Content: '{contentStr}'");

            var message = SsmpMessage.Create(
                callbackIndex,
                contentStr,
                to,
                from);

            this.messageAggregator.Publish(
                SsmpServiceMessage.Create(
                    callbackIndex,
                    SsmpResponseType.MessageReceived,
                    message));
            return 0;
        }

        /// <summary>
        /// In-dialog send results are only logged.
        /// </summary>
        public int onSendMessageSuccess(int callbackIndex, int callbackObject, int sessionId, int messageId)
        {
            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: sessionId '{sessionId}', messageId '{messageId}', ");
            return 0;
        }

        public int onSendMessageFailure(
            int callbackIndex,
            int callbackObject,
            int sessionId,
            int messageId,
            string reason,
            int code)
        {
            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: sessionId '{sessionId}', messageId '{messageId}', reason '{reason}', code '{code}'");
            return 0;
        }

        /// <summary>
        /// Publishes SendSucceeded carrying only the SDK message id. The addresses are not
        /// included.
        /// </summary>
        public int onSendOutOfDialogMessageSuccess(
            int callbackIndex,
            int callbackObject,
            int messageId,
            string fromDisplayName,
            string from,
            string toDisplayName,
            string to)
        {
            logger.Info("Wrapper '{0}': Successfully send message '{1}'", callbackIndex, messageId);
            this.messageAggregator.Publish(
                SsmpServiceMessage.Create(
                    callbackIndex,
                    SsmpResponseType.SendSucceeded,
                    messageId));
            return 0;
        }

        /// <summary>
        /// Publishes SendFailed with the message id. The failure code and reason appear only in the
        /// log.
        /// </summary>
        public int onSendOutOfDialogMessageFailure(
            int callbackIndex,
            int callbackObject,
            int messageId,
            string fromDisplayName,
            string from,
            string toDisplayName,
            string to,
            string reason,
            int code)
        {
            logger.Info("Wrapper '{0}': Unable to send message '{1}' becasue '{2}/{3}'", callbackIndex, messageId, code, reason);

            this.messageAggregator.Publish(
                SsmpServiceMessage.Create(
                callbackIndex,
                SsmpResponseType.SendFailed,
                messageId));
            return 0;
        }

        /// <summary>
        /// Playback-finished callbacks are only logged.
        /// </summary>
        public int onPlayAudioFileFinished(int callbackIndex, int callbackObject, int sessionId, string fileName)
        {
            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: sessionId '{sessionId}', fileName '{fileName}', ");
            return 0;
        }

        public int onPlayVideoFileFinished(int callbackIndex, int callbackObject, int sessionId)
        {
            logger.Debug($"Wrapper '{callbackIndex}' NotImplemented: sessionId '{sessionId}'");
            return 0;
        }

        /// <summary>
        /// The RTP and raw audio and video callbacks do nothing and return 0.
        /// </summary>
        public int onReceivedRtpPacket(
            IntPtr callbackObject,
            int sessionId,
            bool isAudio,
            byte[] rtpPacket,
            int packetSize)
        {
            return 0;
        }

        public int onSendingRtpPacket(
            IntPtr callbackObject,
            int sessionId,
            bool isAudio,
            byte[] rtpPacket,
            int packetSize)
        {
            return 0;
        }

        public int onAudioRawCallback(
            IntPtr callbackObject,
            int sessionId,
            int callbackType,
            byte[] data,
            int dataLength,
            int samplingFreqHz)
        {
            return 0;
        }

        public int onVideoRawCallback(
            IntPtr callbackObject,
            int sessionId,
            int callbackType,
            int width,
            int height,
            byte[] data,
            int dataLength)
        {
            return 0;
        }

        /// <summary>
        /// Wraps the account and session lookup so callbacks get false instead of an exception. It
        /// returns the first session whose SessionId equals the given id, or false when the account
        /// is unknown or no session matches.
        /// </summary>
        private bool TryGetCallSession(out CallSession callSession, int wrapperId, int sessionId)
        {
            callSession = null;
            try
            {
                PortSipWrapper wrapper = GetPortSipWrapper(wrapperId);

                callSession = wrapper.CallSessions.FirstOrDefault(cs => cs.SessionId.Equals(sessionId));

                if (callSession == null)
                {
                    return false;
                }
            }
            catch (SipAccountNotFoundException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same lookup, but it also hands back the wrapper. Callers can then tell "account missing"
        /// (wrapper null) from "session missing" (wrapper set).
        /// </summary>
        private bool TryGetCallSession(out PortSipWrapper wrapper, out CallSession callSession, int wrapperId, int sessionId)
        {
            callSession = null;
            wrapper = null;

            try
            {
                wrapper = GetPortSipWrapper(wrapperId);

                callSession = wrapper.CallSessions.FirstOrDefault(cs => cs.SessionId.Equals(sessionId));

                if (callSession == null)
                {
                    return false;
                }
            }
            catch (SipAccountNotFoundException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resolves only the wrapper and turns SipAccountNotFoundException into false, leaving
        /// wrapper null.
        /// </summary>
        private bool TryGetWrapper(out PortSipWrapper wrapper, int sipUserId)
        {
            wrapper = null;

            try
            {
                wrapper = GetPortSipWrapper(sipUserId);
            }
            catch (SipAccountNotFoundException)
            {
                return false;
            }

            return true;
        }
    }
}
