/*
 * Keeps a list of current calls in step with a call-field feed that arrives over the WebSocket
 * telephony service. It also turns user commands (call, accept, hang up, hold, swap, deflect,
 * transfer, mute) into requests on the SIP telephony service. Each call-field snapshot is diffed
 * by Id on the dispatcher thread, and every added, changed or removed entry goes through
 * AddCallViewModel, UpdateCallViewModel or RemoveCallViewModel. Those methods refresh the selected
 * call, start or stop video and broadcast a list-update message. OperationMode (Normal,
 * DeflectCall or MediateCall) follows from which call carries the forward-source mark, and it
 * gates resuming a held call on accept and the follow-up of unattended transfers. The feed starts
 * only after an initialization request message names this handler.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.DomainLogic.Services;
using Tallavel.Access.DomainLogic.Services.QueuedTimeService;
using Tallavel.Access.WebSocketModule;
using Tallavel.Access.WebSocketModule.Services.Common;
using Tallavel.Access.WebSocketModule.Services.TelephonyService;
using Tallavel.Basics;
using Tallavel.SIP.Client;
using Tallavel.SIP.Client.Services.CallHandling;
using Tallavel.SIP.Client.Services.Configuration;

namespace Tallavel.Access.DomainLogic.Handler.CallHandler
{
    /// <summary>
    /// Logger, Dispatcher, SessionData, SharedData and SendMessage come from
    /// MessageEnabledBaseHandler.
    /// </summary>
    internal sealed class CallHandlerImplementation : MessageEnabledBaseHandler, ICallHandler
    {
        /// <summary>
        /// Add, Remove and Clear on this collection happen under callListBolt_, and the call-field
        /// diff treats the Id of each model as its key. Several read-only queries in the command
        /// methods enumerate it without taking the lock.
        /// </summary>
        public ObservableCollection<CallViewModel> CurrentCallList { get; } = new ObservableCollection<CallViewModel>();

        /// <summary>
        /// Two different interfaces share the name ITelephonyService, so both fields are fully
        /// qualified. The WebSocket one carries the call-field feed and assistant calls. The SIP
        /// one performs end, reject, hold, refer and mute on SIP session ids.
        /// </summary>
        private readonly Tallavel.Access.WebSocketModule.Services.TelephonyService.ITelephonyService wsTelephonyService_;
        /// <summary>
        /// UpdateSipAudioConfig writes device indices, audio-processing flags and volumes here
        /// before each outgoing or accepted call.
        /// </summary>
        private readonly IConfigService sipConfigService_;
        private readonly Tallavel.SIP.Client.Services.CallHandling.ITelephonyService sipTelephonyService_;
        private readonly ICallViewModelFactory callViewModelFactory_;
        /// <summary>
        /// Holds the delayed removal of door calls whose video keeps showing after they disconnect.
        /// Items are keyed by the call's Id, so HangUpCall can dequeue them.
        /// </summary>
        private readonly IQueuedTimeService queuedTimeService_;

        /// <summary>
        /// Both locks are static and therefore shared by every instance of this class.
        /// callListBolt_ guards changes to CurrentCallList and the count read for messages.
        /// callListUpdateBolt_ spans a whole call-field diff.
        /// </summary>
        private static readonly object callListBolt_ = new object();
        private static readonly object callListUpdateBolt_ = new object();

        /// <summary>
        /// Written only by the SelectedCall setter, which moves the IsSelected flag from the old
        /// model to the new one.
        /// </summary>
        private CallViewModel selectedCallViewModel_;
        private OperationMode operationMode_;
        /// <summary>
        /// Makes Dispose a no-op after its first run.
        /// </summary>
        private bool isDisposed_;

        public CallHandlerImplementation(
            ILogger logger, 
            Dispatcher dispatcher,
            SessionData sessionData,
            SharedData sharedData,
            AppCommons appCommons,
            ISipUserAgent sipUserAgent,
            IWebSocketUserAgent webSocketUserAgent,
            ICallViewModelFactory callViewModelFactory,
            IBusinessLogicServiceFactory businessLogicServiceFactory,
            IMessageManager messageManager)
            : base(logger, dispatcher, sessionData, sharedData, appCommons, messageManager)
        {
            // The constructor only takes service references and attaches handlers. The call-field
            // subscription itself is requested later, in
            // DomainLogicHandlerInitializationRequestedMessageReceived.
            wsTelephonyService_ = webSocketUserAgent.TelephonyService;
            sipTelephonyService_ = sipUserAgent.TelephonyService;
            sipConfigService_ = sipUserAgent.ConfigService;

            callViewModelFactory_ = callViewModelFactory;
            // The service is created per handler instance. Every queued item gets
            // DueDateTimeExecute as its callback.
            queuedTimeService_ = businessLogicServiceFactory.CreateQueuedTimeService();

            // initialize the WebSocket telephony and SIP service(s).
            wsTelephonyService_.CallFieldUpdated += WsTelephonyService_CallFieldUpdated;
            wsTelephonyService_.AssistantRequestStatus += WsTelephonyService_AssistantRequestStatus;
            // The three SIP session events are only logged. Call state comes from the WebSocket
            // call field, and SIP session ids are looked up by remote phone number when a model is
            // added or updated.
            sipTelephonyService_.CallSessionAdded += SipTelephonyService_CallSessionAdded;
            sipTelephonyService_.CallSessionRemoved += SipTelephonyService_CallSessionRemoved;
            sipTelephonyService_.CallSessionUpdated += SipTelephonyService_CallSessionUpdated;
            
            // Registered after the event handlers, so a call-field subscription triggered by this
            // message already finds CallFieldUpdated attached.
            messageManager.Subscribe<DomainLogicHandlerInitializationRequestedMessage>(
                this,
                DomainLogicHandlerInitializationRequestedMessageReceived);
        }

        /// <summary>
        /// Raised by the OperationMode setter only when the value changes. ActivateCall sets the
        /// mode inside a thread-pool task, so handlers can run off the dispatcher thread.
        /// </summary>
        public event EventHandler OperationModeChanged;
        /// <summary>
        /// Raised after InitiateCall starts a call and after DeflectCall sends a deflect to a
        /// number.
        /// </summary>
        public event EventHandler VCardOperationExecuted;

        public override string DisplayName => "ICallHandler";

        public CallViewModel SelectedCall
        {
            get => selectedCallViewModel_;
            // The selection message is sent even when the same call is assigned again. It is sent
            // before the new model's IsSelected is set, so receivers already see the new
            // SelectedCall while its IsSelected can still be false.
            set
            {
                if (selectedCallViewModel_ != null)
                {
                    selectedCallViewModel_.IsSelected = false;
                }
                selectedCallViewModel_ = value;
                SendMessage(CommunicationSelectionChangedMessage.Create(this, SelectionType.Call));
                if (selectedCallViewModel_ != null)
                {
                    selectedCallViewModel_.IsSelected = true;
                }
            }
        }

        public OperationMode OperationMode
        {
            get => operationMode_;
            set
            {
                // Assigning the current mode again raises no OperationModeChanged event.
                if (operationMode_ == value)
                {
                    return;
                }
                operationMode_ = value;
                OperationModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #region hangup code

        /// <summary>
        /// Only the selected call is considered, and its state is not checked. For example, a
        /// selected non-storey call in state None still returns true, although HangUpCall does
        /// nothing for it.
        /// </summary>
        public bool CanHangUp()
        {
            // CTI clients get no SIP call controls. Every Can… method except the two CanCall
            // overloads checks this first.
            if (SessionData.IsCtiClient)
            {
                return false;
            }

            if (selectedCallViewModel_ == null)
            {
                Logger.Trace("No call selected.");
                return false;
            }

            // Storey calls cannot be hung up here. The same rule also blocks accept, hold,
            // activate and deflect.
            if (selectedCallViewModel_.CallType == CallType.StoreyCall)
            {
                Logger.Trace("Unable to hang up storey call.");
                return false;
            }

            return selectedCallViewModel_ != null;
        }

        /// <summary>
        /// Maps the call state to a SIP action: outgoing, held and online calls are ended, and
        /// ringing incoming calls are rejected. A call in VideoWakeTime gets no SIP request and is
        /// only dequeued and removed locally. None and Disconnecting do nothing, and any other enum
        /// value throws.
        /// </summary>
        public void HangUpCall(CallViewModel callToHangUp)
        {
            if (SessionData.IsCtiClient)
            {
                return;
            }

            if (callToHangUp == null)
            {
                return;
            }

            switch (callToHangUp.State)
            {
                case CallViewModelState.Invite:
                case CallViewModelState.OnHold:
                    sipTelephonyService_.EndCall(callToHangUp.SipCallSessionId);
                    break;
                case CallViewModelState.Online:
                    sipTelephonyService_.EndCall(callToHangUp.SipCallSessionId);
                    break;
                case CallViewModelState.Ring:
                    sipTelephonyService_.RejectCall(callToHangUp.SipCallSessionId);
                    break;
                // The trailing flag must be cleared first, because RemoveCallViewModel returns
                // without removing while it is set.
                case CallViewModelState.VideoWakeTime:
                    callToHangUp.IsVideoTrailingActive = false;
                    queuedTimeService_.DequeuedItem(callToHangUp.Id);
                    RemoveCallViewModel(callToHangUp);
                    break;
                case CallViewModelState.None:
                case CallViewModelState.Disconnecting:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        #region calling code
        /// <summary>
        /// A number can be called only if no listed call already has exactly this string and no
        /// outgoing (Invite) call is in progress. For example, with a call online to "200", calling
        /// "200" is refused and "300" is allowed. The comparison uses the raw string, before
        /// InitiateCall applies ToCleanPhoneNumber.
        /// </summary>
        public bool CanCall(string callNumber)
        {
            if (string.IsNullOrEmpty(callNumber))
            {
                Logger.Trace("Call number was empty.");
                return false;
            }

            lock (callListBolt_)
            {
                return CurrentCallList.All(x => x.CallNumber != callNumber)
                       && CurrentCallList.All(x => x.State != CallViewModelState.Invite);
            }
        }

        /// <summary>
        /// Adds one rule to CanCall: while the first held call is to a storey, a door cannot be
        /// called. Other entity types are not restricted.
        /// </summary>
        public bool CanCall(VCardViewModelType entityType, string callNumber)
        {
            if (!CanCall(callNumber))
            {
                Logger.Trace("Outgoing call or call to the same number already in progress.");
                return false;
            }

            var onHoldCall = CurrentCallList.FirstOrDefault(x => x.State == CallViewModelState.OnHold);
            if (onHoldCall != null
                && onHoldCall.WrappedCallFieldEntry.RemoteEntityType == RemoteType.Storey
                && entityType == VCardViewModelType.Door)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// CTI clients start an assistant call over WebSocket. Other clients first hold the online
        /// call, which sets MediateCall and marks it as forward source, then push the audio config
        /// and dial over SIP. If HoldCall refuses, for example because another call is already on
        /// hold, the new call is still started.
        /// </summary>
        public void InitiateCall(string number)
        {
            if (!CanCall(number))
            {
                return;
            }

            if (SessionData.IsCtiClient)
            {
                // Only a reference id comes back. The outcome arrives later through
                // AssistantRequestStatus, which just logs it.
                var referenceId = wsTelephonyService_.StartAssistantCall(number.ToCleanPhoneNumber());

                Logger.Debug("Initiated assistant call to [{0}], reference [{1}]", number, referenceId);
            }
            else
            {
                var onlineCall = CurrentCallList.FirstOrDefault(x => x.State == CallViewModelState.Online);
                if (onlineCall != null)
                {
                    Logger.Debug("Call [{0}] is active, putting it on hold.", onlineCall);

                    HoldCall(onlineCall);
                }

                Logger.Debug("Initiating call to [{0}]", number);

                // Applied right before the SIP call, so the call uses the current session devices
                // and telephony settings.
                UpdateSipAudioConfig();
                sipTelephonyService_.InitiateCall(number.ToCleanPhoneNumber());
            }

            OnVCardOperationExecuted();
        }
        #endregion

        #region accept code
        /// <summary>
        /// Falls back to the selected call when none is passed. A held call qualifies only if it
        /// was passed explicitly and the mode is Normal, so in MediateCall a held call returns
        /// false. In every other case only a ringing call qualifies.
        /// </summary>
        public bool CanAcceptCall(CallViewModel callToAccept)
        {
            if (SessionData.IsCtiClient)
            {
                return false;
            }

            if (callToAccept == null && selectedCallViewModel_ == null)
            {
                Logger.Trace("No call selected.");
                return false;
            }

            var call = callToAccept ?? selectedCallViewModel_;
            if (call == null)
            {
                Logger.Trace("No call selected.");
                return false;
            }

            if (call.CallType == CallType.StoreyCall)
            {
                Logger.Trace("Unable to ACCEPT storey call.");
                return false;
            }

            if (OperationMode == OperationMode.Normal 
                && callToAccept != null 
                && callToAccept.State == CallViewModelState.OnHold)
            {
                return true;
            }

            return call.State == CallViewModelState.Ring;
        }

        /// <summary>
        /// The check can use the selected call as a fallback, but a null argument returns early, so
        /// an explicit call is required. A ringing call is accepted by first ending any online
        /// call, so the online call is dropped rather than held.
        /// </summary>
        public void AcceptCall(CallViewModel callToAccept)
        {
            var tmpCallToAccept = callToAccept ?? selectedCallViewModel_;
            if (!CanAcceptCall(tmpCallToAccept) || callToAccept == null)
            {
                Logger.Trace("No call selected.");
                return;
            }

            // A held call is resumed directly, and on this path no online call is ended.
            if (callToAccept.State == CallViewModelState.OnHold)
            {
                var status = sipTelephonyService_.ReactivateCall(callToAccept.SipCallSessionId);
                Logger.Debug("Reactivating HOLD call [{0}] has {1}!", callToAccept, status ? "succeeded" : "failed");

                return;
            }

            // an incoming call without another call online can be activated by another accept... :)
            var onlineCall = CurrentCallList.FirstOrDefault(x => x.State == CallViewModelState.Online);
            if (onlineCall != null)
            {
                Logger.Debug("Call [{0}] is online, closing it.", onlineCall);

                sipTelephonyService_.EndCall(onlineCall.SipCallSessionId);
            }

            // The SIP accept runs in a thread-pool task, so it can happen after this method
            // returns and after the EndCall above has been issued.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                Logger.Debug("Accepting call [{0}]", tmpCallToAccept);

                UpdateSipAudioConfig();
                // accept given call.
                sipTelephonyService_.AcceptCall(tmpCallToAccept.SipCallSessionId);
            });
        }
        #endregion

        #region hold code

        /// <summary>
        /// Only one call can be on hold at a time. An online call can be held only if no listed
        /// call is already OnHold.
        /// </summary>
        public bool CanHoldCall(CallViewModel callToHold)
        {
            if (SessionData.IsCtiClient)
            {
                return false;
            }

            var call = callToHold ?? selectedCallViewModel_;
            if (call == null)
            {
                Logger.Trace("No call selected.");
                return false;
            }

            if (call.CallType == CallType.StoreyCall)
            {
                Logger.Trace("Unable to interact with storey calls.");
                return false;
            }

            if (call.State != CallViewModelState.Online)
            {
                return false;
            }

            return CurrentCallList.All(cvm => cvm.State != CallViewModelState.OnHold);
        }

        /// <summary>
        /// The mode and the forward-source mark are set before the SIP request.
        /// RefreshOperationMode would later also derive MediateCall from this mark, because the
        /// marked call is not ringing.
        /// </summary>
        public void HoldCall(CallViewModel callToHold)
        {
            var call = callToHold ?? selectedCallViewModel_;
            if (!CanHoldCall(call))
            {
                Logger.Trace("No call selected.");
                return;
            }

            OperationMode = OperationMode.MediateCall;
            call.IsForwardSource = true;

            Logger.Debug("Placing call [{0}] on hold", call);

            sipTelephonyService_.HoldCall(call.SipCallSessionId);
        }
        #endregion

        #region activate code
        /// <summary>
        /// Only held, non-storey calls can be activated. ActivateCall handles the case where
        /// another call is already online.
        /// </summary>
        public bool CanActivateCall(CallViewModel callToActivate)
        {
            if (SessionData.IsCtiClient)
            {
                return false;
            }

            var call = callToActivate ?? selectedCallViewModel_;
            if (call == null)
            {
                Logger.Trace("No call selected.");
                return false;
            }

            if (call.CallType == CallType.StoreyCall)
            {
                Logger.Trace("Unable to interact with story call.");
                return false;
            }

            return call.State == CallViewModelState.OnHold;
        }

        /// <summary>
        /// True only for exactly one online call and one held call, in either order. Storey calls
        /// are not excluded here.
        /// </summary>
        public bool CanSwapCalls(CallViewModel sourceCall, CallViewModel targetCall)
        {
            if (SessionData.IsCtiClient)
            {
                return false;
            }

            if (sourceCall == null || targetCall == null)
            {
                return false;
            }

            if ((sourceCall.State == CallViewModelState.OnHold && targetCall.State == CallViewModelState.Online) ||
                (sourceCall.State == CallViewModelState.Online && targetCall.State == CallViewModelState.OnHold))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Works out which argument is online, so callers can pass the two in any order. Inside one
        /// task the hold request is always sent before the reactivate request. Neither
        /// OperationMode nor IsForwardSource is changed here.
        /// </summary>
        public void SwapCalls(CallViewModel sourceCall, CallViewModel targetCall)
        {
            if (!CanSwapCalls(sourceCall, targetCall))
            {
                Logger.Debug("Unable to swap the calls, one or both of them are not in the correct state.");
                return;
            }

            CallViewModel onlineCall = null, onHoldCall = null;
            if (targetCall.State == CallViewModelState.Online)
            {
                onlineCall = targetCall;
                onHoldCall = sourceCall;
            }
            else
            {
                onlineCall = sourceCall;
                onHoldCall = targetCall;
            }

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // put the online call on hold first
                Logger.Debug("Call {0} gets put on hold", onlineCall);
                sipTelephonyService_.HoldCall(onlineCall.SipCallSessionId);

                Logger.Debug("Call {0} gets activated", onHoldCall);
                // and finally activate the call that was on hold.
                sipTelephonyService_.ReactivateCall(onHoldCall.SipCallSessionId);
            });
        }

        /// <summary>
        /// If another call is online, this delegates to SwapCalls and leaves the mode and mark as
        /// they are. Otherwise a task resets the mode to Normal, clears the call's forward-source
        /// mark and reactivates it.
        /// </summary>
        public void ActivateCall(CallViewModel callToActivate)
        {
            var tmpCallToActivate = callToActivate ?? selectedCallViewModel_;
            if (!CanActivateCall(tmpCallToActivate))
            {
                return;
            }

            var currentOnlineCall = CurrentCallList.FirstOrDefault(x => x.State == CallViewModelState.Online);
            if (currentOnlineCall != null)
            {
                Logger.Debug("Another call [{0}] is already online, requesting that call to be put on hold.", currentOnlineCall);

                SwapCalls(tmpCallToActivate, currentOnlineCall);

                return;
            }

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                Logger.Debug("Trying to reactivate the call [{0}]", tmpCallToActivate);

                OperationMode = OperationMode.Normal;
                tmpCallToActivate.IsForwardSource = false;

                sipTelephonyService_.ReactivateCall(tmpCallToActivate.SipCallSessionId);
            });
        }
        #endregion

        #region call deflection code
        /// <summary>
        /// First step of a two-step deflect. The ringing call is only marked, and
        /// RefreshOperationMode then switches to DeflectCall, provided this is the first marked
        /// call and it is still ringing. The next number chosen goes to the overload that takes a
        /// number.
        /// </summary>
        public void DeflectCall(CallViewModel callToDeflect)
        {
            var call = callToDeflect ?? selectedCallViewModel_;
            if (!CanDeflectCall(call))
            {
                return;
            }

            if (call == null)
            {
                Logger.Trace("No call selected.");
                return;
            }

            // mark the call, so the next click on a number sends the DEFLECT command to the server.
            call.IsForwardSource = true;
            RefreshOperationMode();
        }

        /// <summary>
        /// Second step of a deflect. It accepts a call that is ringing or already marked, and it
        /// does not call CanDeflectCall, which would now return false because of the mark. After
        /// the SIP request the mark is cleared, which usually brings the mode back to Normal.
        /// </summary>
        public void DeflectCall(CallViewModel callToDeflect, string callNumber)
        {
            if (SessionData.IsCtiClient)
            {
                return;
            }

            var call = callToDeflect ?? selectedCallViewModel_;
            if (call == null)
            {
                Logger.Warn("Unable to deflect call, it is NULL.");
                return;
            }

            if (string.IsNullOrEmpty(callNumber))
            {
                Logger.Warn("Unable to deflect call [{0}] the parameter [{1}] was empty.", callToDeflect, callNumber);
                return;
            }

            if (call.CallType == CallType.StoreyCall)
            {
                Logger.Trace("Unable to interact with storey call.");
                return;
            }

            if (call.State != CallViewModelState.Ring && call.IsForwardSource == false)
            {
                return;
            }

            Logger.Debug("Trying to deflect the call [{0}] to [{1}]", call, callNumber);

            sipTelephonyService_.DeflectCall(call.SipCallSessionId, callNumber);

            call.IsForwardSource = false;
            RefreshOperationMode();
            
            OnVCardOperationExecuted();
        }

        /// <summary>
        /// Clears the mark without any SIP request, and the mode follows through
        /// RefreshOperationMode.
        /// </summary>
        public void CancelDeflectCall(CallViewModel callToDeflect)
        {
            var call = callToDeflect ?? selectedCallViewModel_;
            if (call == null)
            {
                return;
            }

            call.IsForwardSource = false;
            RefreshOperationMode();
        }

        /// <summary>
        /// Allows only a ringing non-storey call, and only while no call carries the forward-source
        /// mark, so a second deflect cannot start while one is pending.
        /// </summary>
        public bool CanDeflectCall(CallViewModel callToDeflect)
        {
            if (SessionData.IsCtiClient)
            {
                return false;
            }

            var call = callToDeflect ?? selectedCallViewModel_;
            if (call == null)
            {
                Logger.Trace("No call selected.");
                return false;
            }

            if (call.CallType == CallType.StoreyCall)
            {
                Logger.Trace("Unable to interact with storey call.");
                return false;
            }

            if (call.State == CallViewModelState.Ring)
            {
                return !CurrentCallList.Any(x => x.IsForwardSource);
            }

            return false;
        }
        #endregion

        #region transfer code
        /// <summary>
        /// Returns false for every input, CTI or not.
        /// </summary>
        public bool CanTransferCall(CallViewModel source, CallViewModel target)
        {
            if (SessionData.IsCtiClient)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Attended transfer needs one online call and one held call, in either order, and refers
        /// the source session to the target session. Unattended transfer needs one held call and
        /// one outgoing (Invite) call, and also passes the target's number. Any other pairing logs
        /// a warning and returns.
        /// </summary>
        public void TransferCall(CallViewModel source, CallViewModel target)
        {
            if (SessionData.IsCtiClient)
            {
                return;
            }

            var isAttended = source.State == CallViewModelState.OnHold
                             && target.State == CallViewModelState.Online
                             || source.State == CallViewModelState.Online
                             && target.State == CallViewModelState.OnHold;

            var isUnattended = source.State == CallViewModelState.OnHold
                               && target.State == CallViewModelState.Invite
                               || source.State == CallViewModelState.Invite
                               && target.State == CallViewModelState.OnHold;

            if (!isAttended && !isUnattended)
            {
                Logger.Warn("Transfer not possible, the calls are not in the correct state.");
                return;
            }

            if (isAttended)
            {
                Logger.Debug("Attempting attended transfer");
                sipTelephonyService_.ReferCall(source.SipCallSessionId, target.SipCallSessionId);
            }
            else
            {
                Logger.Debug("Attempting unattended transfer");
                sipTelephonyService_.ReferCallUnattended(source.SipCallSessionId, target.SipCallSessionId, target.CallNumber);
            }
        }

        /// <summary>
        /// Hangs up the first unmarked call that is online, outgoing or held. It then clears the
        /// mark on the forwarding call and resumes that call if it is held, or republishes it as
        /// Updated otherwise. The mode ends as Normal even when no marked call exists.
        /// </summary>
        public void CancelTransfer()
        {
            var forwardingCall = CurrentCallList
                .FirstOrDefault(cvm => cvm.IsForwardSource);
            var otherCall = CurrentCallList
                .FirstOrDefault(cvm => !cvm.IsForwardSource
                    && ((cvm.State == CallViewModelState.Online
                    || cvm.State == CallViewModelState.Invite
                    || cvm.State == CallViewModelState.OnHold)));

            if (otherCall != null)
            {
                HangUpCall(otherCall);
            }

            if (forwardingCall != null)
            {
                forwardingCall.IsForwardSource = false;
                OperationMode = OperationMode.Normal;

                if (forwardingCall.State == CallViewModelState.OnHold)
                {
                    ActivateCall(forwardingCall);
                }
                else
                {
                    SendCallHandlerCallListUpdatedMessage(CallListUpdate.Updated, forwardingCall);
                }
            }
            OperationMode = OperationMode.Normal;
        }

        /// <summary>
        /// A blind transfer of an online call to a typed number, so no second call is needed.
        /// </summary>
        public bool CanUnattendedCallTransfer(CallViewModel source, string targetCallNumber)
        {
            if (SessionData.IsCtiClient)
            {
                Logger.Trace("No unattended transfer as CTI client possible.");
                return false;
            }

            if (source == null)
            {
                Logger.Trace("No unattended transfer possible, source call was empty.");
                return false;
            }

            if (source.State != CallViewModelState.Online)
            {
                Logger.Trace("No unattended transfer possible, source call is in state [{0}].", source.State);
                return false;
            }

            if (string.IsNullOrEmpty(targetCallNumber))
            {
                Logger.Trace("No unattended transfer possible, target call number was empty.");
                return false;
            }

            return true;
        }

        public void UnattendedCallTransfer(CallViewModel source, string targetCallNumber)
        {
            if (!CanUnattendedCallTransfer(source, targetCallNumber))
            {
                return;
            }

            // A failed refer is only logged. The call list is not changed here and follows the
            // feed.
            if (!sipTelephonyService_.ReferCallUnattended(source.SipCallSessionId, targetCallNumber))
            {
                Logger.Warn("Unattended transfer of call {0} to [{1}] failed.", source, targetCallNumber);
            }
        }

        /// <summary>
        /// The source must be online or held, and the target must be an outgoing (Invite) call.
        /// </summary>
        public bool CanUnattendedCallTransfer(CallViewModel source, CallViewModel target)
        {
            if (SessionData.IsCtiClient)
            {
                Logger.Trace("No unattended transfer as CTI client possible.");
                return false;
            }

            if (source == null)
            {
                Logger.Trace("No unattended transfer possible, source call was empty.");
                return false;
            }

            if (target == null)
            {
                Logger.Trace("No unattended transfer possible, target call was empty.");
                return false;
            }

            if (source.State != CallViewModelState.Online
                && source.State != CallViewModelState.OnHold)
            {
                Logger.Trace("No unattended transfer possible, source call is in state [{0}].", source.State);
                return false;
            }

            if (target.State != CallViewModelState.Invite)
            {
                Logger.Trace("No unattended transfer possible, source call is in state [{0}].", source.State);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The transfer is deferred. The target's number is stored on the source and the outgoing
        /// target is hung up. When the feed later drops the target, RemoveCallViewModel in
        /// MediateCall mode finds this source by number and sends the refer. For example, with A
        /// held and B dialing "300", A.UnattendedTransferTarget becomes "300", B ends, and B's
        /// removal refers A to "300".
        /// </summary>
        public void UnattendedCallTransfer(CallViewModel source, CallViewModel target)
        {
            if (!CanUnattendedCallTransfer(source, target))
            {
                return;
            }

            source.UnattendedTransferTarget = target.CallNumber;
            HangUpCall(target);
        }
        #endregion

        #region misc. functions code
        /// <summary>
        /// Only Render and Capture are handled, and any other value changes nothing.
        /// UpdateSipAudioConfig overwrites both device ids from SessionData before the next call or
        /// accept.
        /// </summary>
        public void UpdateCommunicationDevice(CommunicationDeviceToUpdate deviceToUpdate, int index)
        {
            if (deviceToUpdate == CommunicationDeviceToUpdate.Render)
            {
                sipConfigService_.SelectedRenderDeviceId = index;
            }
            else if (deviceToUpdate == CommunicationDeviceToUpdate.Capture)
            {
                sipConfigService_.SelectedCaptureDeviceId = index;
            }
        }

        /// <summary>
        /// Requires an online call with a non-negative SIP session id. IsMuted is set right after
        /// the SIP request is issued.
        /// </summary>
        public void MuteCall(CallViewModel callViewModel)
        {
            if (SessionData.IsCtiClient)
            {
                return;
            }

            if (callViewModel == null)
            {
                Logger.Warn("Passed call parameter was null.");
                return;
            }

            if (callViewModel.State != CallViewModelState.Online)
            {
                Logger.Warn("Passed call parameter not in the required ([Online]) state : [{0}].", callViewModel.State);
                return;
            }

            // A negative SipCallSessionId is treated as having no usable SIP session.
            if (callViewModel.SipCallSessionId < 0)
            {
                Logger.Warn("Passed call parameter does not have a valid SIP session id: [{0}].", callViewModel);
                return;
            }

            sipTelephonyService_.MuteCall(callViewModel.SipCallSessionId);
            callViewModel.IsMuted = true;
        }

        /// <summary>
        /// Uses the same checks as MuteCall and clears IsMuted after the SIP request.
        /// </summary>
        public void UnMuteCall(CallViewModel callViewModel)
        {
            if (SessionData.IsCtiClient)
            {
                return;
            }

            if (callViewModel == null)
            {
                Logger.Warn("Passed call parameter was null.");
                return;
            }

            if (callViewModel.State != CallViewModelState.Online)
            {
                Logger.Warn("Passed call parameter not in the required ([Online]) state : [{0}].", callViewModel.State);
                return;
            }

            if (callViewModel.SipCallSessionId < 0)
            {
                Logger.Warn("Passed call parameter does not have a valid SIP session id: [{0}].", callViewModel);
                return;
            }

            sipTelephonyService_.UnMuteCall(callViewModel.SipCallSessionId);
            callViewModel.IsMuted = false;
        }
        #endregion

        /// <summary>
        /// Clears the list without hanging up, stopping video or sending a list-update message.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            lock (callListBolt_)
            {
                CurrentCallList.Clear();
            }
        }

        /// <summary>
        /// Like Initialize, this clears the list with no SIP requests and no messages.
        /// </summary>
        public override void CleanUp()
        {
            base.CleanUp();

            lock (callListBolt_)
            {
                CurrentCallList.Clear();
            }
        }

        public void CloseAllCalls()
        {
            // Iterates a snapshot because HangUpCall can remove a VideoWakeTime call from
            // CurrentCallList synchronously, and changing the live collection during enumeration
            // would throw. Other calls only receive SIP requests and leave the list when the feed
            // drops them.
            var currentCalls = CurrentCallList.ToArray();
            foreach (var call in currentCalls)
            {
                HangUpCall(call);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches the five telephony event handlers attached in the constructor. A call with
        /// false only sets the flag.
        /// </summary>
        private void Dispose(bool dispose)
        {
            if (isDisposed_)
            {
                return;
            }

            if (dispose)
            {
                if (wsTelephonyService_ != null)
                {
                    wsTelephonyService_.CallFieldUpdated -= WsTelephonyService_CallFieldUpdated;
                    wsTelephonyService_.AssistantRequestStatus -= WsTelephonyService_AssistantRequestStatus;
                }

                if (sipTelephonyService_ != null)
                {
                    sipTelephonyService_.CallSessionAdded -= SipTelephonyService_CallSessionAdded;
                    sipTelephonyService_.CallSessionRemoved -= SipTelephonyService_CallSessionRemoved;
                    sipTelephonyService_.CallSessionUpdated -= SipTelephonyService_CallSessionUpdated;
                }
            }

            isDisposed_ = true;
        }

        /// <summary>
        /// Only logs the outcome of an assistant call started in InitiateCall.
        /// </summary>
        private void WsTelephonyService_AssistantRequestStatus(object sender, RequestResponseEventArgs e)
        {
            Logger.Debug("Assistant call [{0}] has [{1}]", 
                e.RequestId, e.HasFailed ? "failed" : "succeeded");
        }

        /// <summary>
        /// Reconciles CurrentCallList with a full call-field snapshot. Called off the dispatcher
        /// thread, it re-queues itself with BeginInvoke and returns, so the diff itself always runs
        /// on the dispatcher thread while holding callListUpdateBolt_.
        /// </summary>
        private void WsTelephonyService_CallFieldUpdated(object sender, CallFieldUpdatedEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                lock (callListUpdateBolt_)
                {
                    // When the snapshot holds duplicate Ids, the first entry is kept and later
                    // ones are dropped.
                    var itemsDictionary = new System.Collections.Generic.Dictionary<string, CallFieldEntry>();
                    foreach (var item in e.CurrentCallField)
                    {
                        if (!itemsDictionary.ContainsKey(item.Id))
                        {
                            itemsDictionary.Add(item.Id, item);
                        }
                    }

                    // ToDictionary throws on duplicate keys, so this relies on the list holding
                    // distinct Ids.
                    var currentItemsDictionary = CurrentCallList.ToDictionary(x => x.Id, x => x);

                    // For example, with list {A, B} and snapshot {B, C}, A is removed, C is added
                    // and B is updated.
                    var itemsToRemove = currentItemsDictionary.Keys
                        .Except(itemsDictionary.Keys)
                        .ToArray();

                    var itemsToAdd = itemsDictionary.Keys
                        .Except(currentItemsDictionary.Keys)
                        .ToArray();

                    var itemsToUpdate = itemsDictionary.Keys
                        .Intersect(currentItemsDictionary.Keys)
                        .ToArray();

                    Logger.Debug("CallField update received: added [{0}], updated [{1}], deleted [{2}]", itemsToAdd.Length, itemsToUpdate.Length, itemsToRemove.Length);

                    // Updates run before adds and removes, and each looks up its model in the
                    // dictionary captured above.
                    foreach (var key in itemsToUpdate)
                    {
                        var callFieldEntry = itemsDictionary[key];

                        Logger.Info("Updating CallViewModel with item [{0}]", callFieldEntry);

                        UpdateCallViewModel(key, callFieldEntry, currentItemsDictionary);
                    }

                    foreach (var key in itemsToAdd)
                    {
                        var callFieldEntry = itemsDictionary[key];
                        // An entry first seen already disconnecting is never listed, and it is
                        // skipped again on every snapshot that still contains it.
                        if (callFieldEntry.Status == CallFieldStatus.Disconnecting)
                        {
                            Logger.Warn("Skipping call field entry [{0}], it is in status 'DISCONNECTING'", callFieldEntry);
                            continue;
                        }

                        Logger.Info("Creating CallViewModel for item [{0}]", callFieldEntry);
                        AddCallViewModel(callFieldEntry);
                    }

                    // RemoveCallViewModel keeps calls with active video trailing, so such a call
                    // is offered for removal again on each later snapshot until DueDateTimeExecute
                    // clears it.
                    foreach (var key in itemsToRemove)
                    {
                        Logger.Info("Deleting CallViewModel for item [{0}]", key);
                        RemoveCallViewModel(currentItemsDictionary[key]);
                    }

                    // Called after every applied snapshot, not only the first.
                    VerifyHandlerInitialization(InitializedHandler.CallHandler);

                    // Recomputed because state changes in the snapshot, such as a marked call
                    // leaving Ring, change the mode.
                    RefreshOperationMode();
                }
            }
            else
            {
                // Re-dispatched with the same sender and arguments. The lock above is taken only
                // once the call runs on the dispatcher thread.
                Dispatcher.BeginInvoke(
                    new EventHandler<CallFieldUpdatedEventArgs>(WsTelephonyService_CallFieldUpdated), sender, e);
            }
        }

        private void SipTelephonyService_CallSessionUpdated(object sender, ItemEventArgs<CallSession> e)
        {
            Logger.Trace("SIP session [{0}] has been updated.", e.Item);
        }

        private void SipTelephonyService_CallSessionRemoved(object sender, ItemEventArgs<CallSession> e)
        {
            Logger.Trace("SIP session [{0}] has been removed.", e.Item);
        }

        private void SipTelephonyService_CallSessionAdded(object sender, ItemEventArgs<CallSession> e)
        {
            Logger.Trace("SIP session [{0}] has been added.", e.Item);
        }

        /// <summary>
        /// Seeds the new model with the current render volume and the porter desk camera. Outside
        /// CTI mode it links a SIP session found by the remote phone number, and keeps the
        /// factory's id when none is found. It then adds the model, starts its video if it is a
        /// video source, updates the selection and publishes Added, in that order.
        /// </summary>
        private void AddCallViewModel(CallFieldEntry callFieldEntry = null)
        {
            var newCallViewModel = callViewModelFactory_.CreateCallViewModel(callFieldEntry);
            newCallViewModel.CallVolume = SharedData.TelephonySettings.RenderVolume;
            newCallViewModel.PortersExtension.PortersCameraEntityId = SessionData.PortersDeskCamera;

            if (!SessionData.IsCtiClient && callFieldEntry != null && sipTelephonyService_.TryGetCallSession(callFieldEntry.RemotePhoneNumber, out var sessionId))
            {
                newCallViewModel.SipCallSessionId = sessionId;
            }

            Logger.Debug("Adding CallViewModel [{0}]", newCallViewModel);

            lock (callListBolt_)
            {
                CurrentCallList.Add(newCallViewModel);
            }

            if (newCallViewModel.IsVideoSource)
            {
                Logger.Debug("Added call is video source, requesting video start.");
                SendCallVideoStreamControlMessage(VideoRequestType.StartRequest, newCallViewModel.VideoSourceEntity);
            }

            UpdateSelectedCall();

            SendCallHandlerCallListUpdatedMessage(CallListUpdate.Added, newCallViewModel);
        }

        /// <summary>
        /// The video-source flag and state are captured before the entry is applied, so transitions
        /// can be detected. A false-to-true change starts video and a true-to-false change stops
        /// it. The SIP session is looked up again on every update, so a session that appears after
        /// the call was first listed is picked up.
        /// </summary>
        private void UpdateCallViewModel(
            string key,
            CallFieldEntry callFieldEntry,
            System.Collections.Generic.IReadOnlyDictionary<string, CallViewModel> currentItemsDictionary)
        {
            var updatedCallViewModel = currentItemsDictionary[key];
            var oldVideoSourceStatus = updatedCallViewModel.IsVideoSource;
            var oldState = updatedCallViewModel.State;
            
            lock (callListBolt_)
            {
                updatedCallViewModel.Update(callFieldEntry);
            }

            if (!SessionData.IsCtiClient && callFieldEntry != null && sipTelephonyService_.TryGetCallSession(callFieldEntry.RemotePhoneNumber, out var sessionId))
            {
                updatedCallViewModel.SipCallSessionId = sessionId;
            }

            Logger.Debug("Updating CallViewModel [{0}]", updatedCallViewModel);

            // handle video states.
            if (!oldVideoSourceStatus && updatedCallViewModel.IsVideoSource)
            {
                Logger.Debug("Call updated to video source, requesting video start.");
                SendCallVideoStreamControlMessage(VideoRequestType.StartRequest, updatedCallViewModel.VideoSourceEntity);
            }

            if (oldVideoSourceStatus && !updatedCallViewModel.IsVideoSource)
            {
                Logger.Debug("Call updated to audio call, requesting video stop.");
                SendCallVideoStreamControlMessage(VideoRequestType.StopRequest, updatedCallViewModel.VideoSourceEntity);
            }

            // An incoming door video call going from Online to Disconnecting keeps its video for
            // VideoTrailingTime seconds. For example, with 10 it is queued to be removed about 10
            // s later, and until then RemoveCallViewModel leaves it in the list.
            if (updatedCallViewModel.State == CallViewModelState.Disconnecting &
                oldState == CallViewModelState.Online && updatedCallViewModel.IsIncoming &&
                updatedCallViewModel.IsVideoSource & updatedCallViewModel.CallType == CallType.DoorCall)
            {
                // video showing time queueing
                updatedCallViewModel.IsVideoTrailingActive = true;
                var dueDateTime = DateTime.Now + TimeSpan.FromSeconds(SessionData.VideoTrailingTime);
                queuedTimeService_.EnqueueItem(QueuedItem<CallViewModel>.Create(
                    updatedCallViewModel,
                    dueDateTime,
                    DueDateTimeExecute,
                    updatedCallViewModel.Id));
            }

            UpdateSelectedCall();

            SendCallHandlerCallListUpdatedMessage(CallListUpdate.Updated, updatedCallViewModel);
        }

        /// <summary>
        /// Calls with active video trailing stay in place. Otherwise the call's video is stopped,
        /// the model is removed, the selection is updated and Removed is published. After that, a
        /// pending unattended transfer that targets the removed call's number is carried out.
        /// </summary>
        private void RemoveCallViewModel(CallViewModel callViewModel)
        {
            if (callViewModel.IsVideoTrailingActive)
            {
                Logger.Trace("CallViewModel [{0}]: video trailing active.", callViewModel);
                return;
            }

            if (callViewModel.IsVideoSource)
            {
                SendCallVideoStreamControlMessage(VideoRequestType.StopRequest, callViewModel.VideoSourceEntity);
            }

            Logger.Debug("Removing CallViewModel [{0}]", callViewModel);

            lock (callListBolt_)
            {
                CurrentCallList.Remove(callViewModel);
            }

            UpdateSelectedCall();

            SendCallHandlerCallListUpdatedMessage(CallListUpdate.Removed, callViewModel);

            // check for unattended transfers!
            if (OperationMode != OperationMode.MediateCall)
            {
                return;
            }

            // The match uses the exact CallNumber string, and only the first matching source is
            // referred.
            var targetedUnattendedTransferSource = CurrentCallList
                .FirstOrDefault(x =>
                    !string.IsNullOrEmpty(x.UnattendedTransferTarget)
                    && x.UnattendedTransferTarget == callViewModel.CallNumber);

            if (targetedUnattendedTransferSource == null)
            {
                Logger.Trace("No unattended source call detected.");
                return;
            }

            Logger.Debug("Executing unattended transfer for [{0}] to [{1}]",
                targetedUnattendedTransferSource, targetedUnattendedTransferSource.UnattendedTransferTarget);

            sipTelephonyService_.ReferCallUnattended(targetedUnattendedTransferSource.SipCallSessionId,
                targetedUnattendedTransferSource.UnattendedTransferTarget);
        }

        /// <summary>
        /// Selects automatically only in the single-call case. With no calls the selection is
        /// cleared, and with one call it is selected unless its state is None or VideoWakeTime.
        /// With two or more calls the current selection is left as it is. Each assignment sends a
        /// selection message, even when the value is unchanged.
        /// </summary>
        private void UpdateSelectedCall()
        {
            if (!CurrentCallList.Any())
            {
                SelectedCall = null;
                return;
            }

            if (CurrentCallList.Count == 1)
            {
                var call = CurrentCallList.First();
                if (call.State != CallViewModelState.None
                    && call.State != CallViewModelState.VideoWakeTime)
                {
                    SelectedCall = call;
                    return;
                }

                SelectedCall = null;
            }
        }

        /// <summary>
        /// Copies device indices from SessionData, and audio-processing flags and volumes from the
        /// shared telephony settings, into the SIP configuration. Called right before initiating or
        /// accepting a call.
        /// </summary>
        private void UpdateSipAudioConfig()
        {
            sipConfigService_.SelectedCaptureDeviceId = SessionData.CommunicationCaptureDeviceIndex;
            sipConfigService_.SelectedRenderDeviceId = SessionData.CommunicationRenderDeviceIndex;

            sipConfigService_.EnableAec = SharedData.TelephonySettings.EnableEchoCancellation;
            sipConfigService_.EnableAgc = SharedData.TelephonySettings.EnableAutomaticGain;
            sipConfigService_.EnableAns = SharedData.TelephonySettings.EnableNoiseSuppression;
            sipConfigService_.EnableCng = SharedData.TelephonySettings.EnableComfortNoise;
            sipConfigService_.EnableVad = SharedData.TelephonySettings.EnableVoiceDetection;

            sipConfigService_.CaptureVolume = SharedData.TelephonySettings.CaptureVolume;
            sipConfigService_.RenderVolume = SharedData.TelephonySettings.RenderVolume;
        }

        /// <summary>
        /// Ignores requests aimed at other handlers. For this handler it subscribes to the
        /// call-field feed, whose snapshots then arrive through
        /// WsTelephonyService_CallFieldUpdated. The returned request id is only logged.
        /// </summary>
        private void DomainLogicHandlerInitializationRequestedMessageReceived(DomainLogicHandlerInitializationRequestedMessage message)
        {
            if (message.Target != InitializedHandler.CallHandler)
            {
                return;
            }

            var requestId = wsTelephonyService_.SubscribeCallField();
            Logger.Debug("Subscribing to 'CallField', request [{0}]", requestId);
        }

        /// <summary>
        /// Reads the count on the dispatcher thread through the synchronous Invoke, which runs
        /// inline when already on that thread, and under callListBolt_. The count is taken after
        /// the change being reported, for example 0 after removing the last call.
        /// </summary>
        private void SendCallHandlerCallListUpdatedMessage(CallListUpdate callListUpdate, CallViewModel callViewModel)
        {
            int activeCallCount = 0;
            Dispatcher.Invoke(() =>
            {
                lock (callListBolt_)
                {
                    activeCallCount = CurrentCallList.Count;
                }
            });

            var message = CallHandlerCallListUpdatedMessage.Create(this, callListUpdate, callViewModel, activeCallCount);
            Logger.Debug("Sending message [{0}]", message);
            SendMessage(message);
        }

        private void SendCallVideoStreamControlMessage(VideoRequestType videoRequestType, string videoEntity)
        {
            var message = CallVideoStreamControlMessage.Create(this, videoRequestType, videoEntity);
            Logger.Debug("Sending message [{0}]", message);
            SendMessage(message);
        }

        /// <summary>
        /// Checks for all calls, if the <see cref="OperationMode"/> for this <see cref="CallHandlerImplementation"/> needs to get updated.
        /// </summary>
        private void RefreshOperationMode()
        {
            // Derives the mode from the first marked call. An empty list or no marked call gives
            // Normal, a marked ringing call gives DeflectCall, and a marked call in any other
            // state gives MediateCall.
            if (CurrentCallList.Count == 0)
            {
                OperationMode = OperationMode.Normal;
                return;
            }

            var call = CurrentCallList.FirstOrDefault(x => x.IsForwardSource);
            if (call == null)
            {
                OperationMode = OperationMode.Normal;
                return;
            }

            if (call.State == CallViewModelState.Ring)
            {
                OperationMode = OperationMode.DeflectCall;
                return;
            }

            OperationMode = OperationMode.MediateCall;
        }

        /// <summary>
        /// Callback from the queued-time service for trailing door video, and items of any other
        /// type are ignored. The trailing flag is cleared before RemoveCallViewModel, which would
        /// otherwise keep the call. Both steps run asynchronously on the dispatcher thread, where
        /// CurrentCallList is changed.
        /// </summary>
        private void DueDateTimeExecute(QueuedItem queuedItem)
        {
            if (!(queuedItem is QueuedItem<CallViewModel> castItem))
            {
                return;
            }

            Logger.Debug("Ending video trailing time: {0}", castItem.Item);

            Dispatcher.InvokeAsync(() =>
            {
                castItem.Item.IsVideoTrailingActive = false;
                RemoveCallViewModel(castItem.Item);
            });

        }

        /// <summary>
        /// The null-conditional invoke means no subscriber is required.
        /// </summary>
        private void OnVCardOperationExecuted()
        {
            VCardOperationExecuted?.Invoke(this, EventArgs.Empty);
        }
    }
}
