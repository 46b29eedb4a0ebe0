/*
 * Keeps a WPF-bound list of calls in step with events from the SIP phone service, the call-field
 * table subscription, the headset and the timeout service, and turns user commands such as dial,
 * accept, hang up, hold, transfer and deflect into phone service requests. Events from other
 * threads are passed to the application dispatcher. AddCallViewModel, UpdateCallViewModel and
 * RemoveCallViewModel then change CallList under a shared lock and raise CallListUpdated, while
 * ActiveCall, SelectedCall and CurrentMode are recomputed from the call states. Commands map a
 * CallViewModel to a SipCall with AutoMapper and mostly leave the resulting list changes to the
 * CallChanged event. In CTI viewer mode, SIP events are ignored, the list is rebuilt from
 * call-field snapshots, and several Can* checks return false.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using AutoMapper;
using Gu.Localization;
using Tallavel.Access.Logging;
using Tallavel.Access.BusinessLogic.AudioHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.HeadsetHandling;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.BusinessLogic.Services;
using Tallavel.Access.BusinessLogic.Services.Entities;
using Tallavel.Access.BusinessLogic.SessionHandling;
using Tallavel.Access.BusinessLogic.SubscriptionHandling;
using Tallavel.Access.BusinessLogic.VideoHandling;
using Tallavel.Access.DataPlugin;
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Entities.Video;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.CtiService;
using Tallavel.Access.DataPlugin.Services.TableSubscriptionService;
using Tallavel.Access.Localization.SupportedLanguages;
using Tallavel.Access.SipPlugin;
using Tallavel.Access.SipPlugin.Entities;
using Tallavel.Access.SipPlugin.Entities.PhoneService;
using Tallavel.Access.SipPlugin.Services.ConfigService;
using Tallavel.Access.SipPlugin.Services.PhoneService;
using Tallavel.Access.SipPlugin.Services.RegistrationService;
using AudioDevice = Tallavel.Access.SipPlugin.Entities.AudioDevice;

namespace Tallavel.Access.BusinessLogic.CallHandling
{
    /// <summary>
    /// Exposes call state to views through ICallHandler and raises PropertyChanged, so bindings
    /// follow ActiveCall, SelectedCall, SelectedContact, CurrentMode, CurrentSelectionType and
    /// DirectDialNumber.
    /// </summary>
    internal class CallHandler : ICallHandler, INotifyPropertyChanged
    {
        #region Static fields

        /// <summary>
        /// The lock object is static, so it is shared by every CallHandler instance. Add, update
        /// and remove all take it. Monitor locks are re-entrant on the same thread, so setters and
        /// events fired inside a locked section can call back into these methods without blocking.
        /// </summary>
        private static readonly object callListBlock = new object();

        #endregion Static fields

        #region Private fields

        /// <summary>
        /// Captured from Application.Current in the constructor. Every CallList change is routed
        /// through it because the collection is bound to WPF and must be changed on the UI thread.
        /// </summary>
        private readonly Dispatcher dispatcher;
        private readonly AppCommons appCommons;
        private readonly IPhoneService phoneService;
        private readonly ISubscriptionHandler subscriptionHandler;
        private readonly IContactHandler contactHandler;
        private readonly IMapper mapper;
        private readonly ISettingsHandler settingsHandler;
        private readonly IRingtoneHandler ringtoneHandler;
        private readonly IConfigService configService;
        private readonly ICtiService ctiService;
        private readonly ITableSubscriptionService tableSubscriptionService;
        private readonly IHeadsetHandler headsetHandler;
        private readonly ITimeoutService timeoutService;
        private readonly IHandlerInteractivityService interactivityService;
        private readonly ISessionHandler sessionHandler;

        private readonly ILog logger = LogProvider.GetCurrentClassLogger();
        /// <summary>
        /// The backing fields selectedCall and currentMode are read directly by AddCallViewModel
        /// and CanAcceptCall. Reading them skips no events, but writes must go through the
        /// properties so that the change events fire.
        /// </summary>
        private CallViewModel selectedCall;
        private SelectionMode currentMode;
        private SelectionType currentSelectionType;
        private ContactViewModel selectedContact;
        private CallViewModel activeCall;
        private string directDialNumber;

        #endregion Private fields

        #region Public properties

        /// <summary>
        /// Only AddCallViewModel and RemoveCallViewModel add and remove entries, both under
        /// callListBlock. Reset clears it through the dispatcher without the lock.
        /// </summary>
        public ObservableCollection<CallViewModel> CallList { get; } = new ObservableCollection<CallViewModel>();

        /// <summary>
        /// Holds the first call that is Online or Ringing. It is recomputed after every SIP change
        /// and CTI snapshot, and set to null when that call is removed.
        /// </summary>
        public CallViewModel ActiveCall
        {
            get { return activeCall; }
            set
            {
                if (Equals(activeCall, value))
                {
                    return;
                }
                activeCall = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises PropertyChanged and then SelectedContactChanged. Assigning an equal value raises
        /// neither.
        /// </summary>
        public ContactViewModel SelectedContact
        {
            get { return selectedContact; }
            set
            {
                if (Equals(selectedContact, value))
                {
                    return;
                }

                selectedContact = value;
                OnPropertyChanged();
                OnSelectedContactChanged();
            }
        }

        /// <summary>
        /// Raises CurrentModeChanged before PropertyChanged, which is the reverse of
        /// CurrentSelectionType. Handlers of the typed event see the new value already stored.
        /// </summary>
        public SelectionMode CurrentMode
        {
            get { return currentMode; }
            set
            {
                if (currentMode == value)
                {
                    return;
                }

                currentMode = value;
                OnCurrentModeChanged(currentMode);
                OnPropertyChanged();
            }
        }

        public SelectionType CurrentSelectionType
        {
            get { return currentSelectionType; }
            set
            {
                if (currentSelectionType == value)
                {
                    return;
                }

                currentSelectionType = value;
                OnPropertyChanged();
                OnCurrentSelectionTypeChanged(currentSelectionType);
            }
        }

        /// <summary>
        /// Raises PropertyChanged and then SelectedCallChanged. RemoveCallViewModel and
        /// AddCallViewModel set it while holding callListBlock, so handlers run inside the lock.
        /// </summary>
        public CallViewModel SelectedCall
        {
            get { return selectedCall; }
            set
            {
                if (Equals(selectedCall, value))
                {
                    return;
                }

                selectedCall = value;
                OnPropertyChanged();
                OnSelectedCallChanged();
            }
        }

        /// <summary>
        /// Does not depend on CurrentMode. It is true as soon as any listed call has
        /// IsForwardSource set, which Dial and HoldCallForTransfer do on the call they put on hold.
        /// </summary>
        public bool IsInForwardMode => CallList != null && SourceCall != null;

        /// <summary>
        /// Uses an ordinal comparison, so a change that differs only in letter case still counts as
        /// a change and notifies bindings.
        /// </summary>
        public string DirectDialNumber
        {
            get { return directDialNumber; }
            set
            {
                if (string.Equals(directDialNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                directDialNumber = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Scans CallList on every read and returns the first call flagged as the forward source,
        /// or null.
        /// </summary>
        internal CallViewModel SourceCall => CallList.FirstOrDefault(cvm => cvm.IsForwardSource);

        #endregion Public properties

        #region Constructor

        /// <summary>
        /// Requires a running WPF Application, because the dispatcher is taken from
        /// Application.Current. It creates all collaborators through the factories and subscribes
        /// to the phone, headset, table-subscription and timeout events that drive the list.
        /// </summary>
        public CallHandler(IBusinessHandlerFactory businessHandlerFactory, IDataServiceFactory dataServiceFactory, ISipServiceFactory sipServiceFactory, AppCommons appCommons, IMapper mapper)
        {
            logger.Debug("Creating ICallHandler instance.");

            // Ensure read-write access to lists used for data binding
            dispatcher = Application.Current.Dispatcher;
            this.appCommons = appCommons;
            this.mapper = mapper;

            // SIP Service
            phoneService = sipServiceFactory.CreatePhoneService();
            subscriptionHandler = businessHandlerFactory.CreateSubscriptionHandler();
            contactHandler = businessHandlerFactory.CreateContactHandler();
            settingsHandler = businessHandlerFactory.CreateSettingsHandler();
            ringtoneHandler = businessHandlerFactory.CreateRingtoneHandler();
            configService = sipServiceFactory.CreateConfigService();

            ctiService = dataServiceFactory.CreateCtiService();
            tableSubscriptionService = dataServiceFactory.CreateTableSubscriptionService();
            headsetHandler = businessHandlerFactory.CreateHeadsetHandler();
            interactivityService = businessHandlerFactory.CreateHandlerInteractivityService();
            sessionHandler = businessHandlerFactory.CreateSessionHandler();

            // The phone service may raise these events on any thread. The handlers re-post
            // themselves to the dispatcher when they are not already on it.
            phoneService.CallChanged += PhoneService_CallChanged;
            phoneService.CallFailed += PhoneService_CallFailed;

            headsetHandler.HeadsetActionDetected += HeadsetHandler_HeadsetActionDetected;

            // CallField update events
            tableSubscriptionService.CallFieldUpdated += TableSubscriptionService_CallFieldUpdated;

            // The timeout service delivers the expiry of door post-call entries that HangupCall
            // registers. TimeoutService_TimeoutReached then removes those entries.
            timeoutService = businessHandlerFactory.CreateTimeoutService();
            timeoutService.TimeoutReached += TimeoutService_TimeoutReached;
        }

        #endregion Constructor

        #region Destructor

        /// <summary>
        /// Detaches from the same events the constructor subscribed to and disposes the headset
        /// handler. This runs only when the garbage collector finalizes the instance.
        /// </summary>
        ~CallHandler()
        {
            phoneService.CallChanged -= PhoneService_CallChanged;
            phoneService.CallFailed -= PhoneService_CallFailed;

            tableSubscriptionService.CallFieldUpdated -= TableSubscriptionService_CallFieldUpdated;

            timeoutService.TimeoutReached -= TimeoutService_TimeoutReached;

            headsetHandler.HeadsetActionDetected -= HeadsetHandler_HeadsetActionDetected;
            headsetHandler.Dispose();
        }

        #endregion Destructor

        #region Events

        public event EventHandler SelectedCallChanged;
        public event EventHandler SelectedContactChanged;

        public event EventHandler<Other.EventArgs<SelectionMode>> CurrentModeChanged;
        public event EventHandler<Other.EventArgs<SelectionType>> CurrentSelectionTypeChanged;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised inside callListBlock for each add, update and removal, carrying the affected view
        /// model. HangupCall and HandleStandardCallField also raise it for in-place changes.
        /// </summary>
        public event EventHandler<CallListUpdatedEventArgs> CallListUpdated;
        public event EventHandler CallDataUpdated;

        #endregion Events

        #region Public methods

        /// <summary>
        /// Runs synchronously on the dispatcher. Clearing the list raises no CallListUpdated, and
        /// SelectedCall and CurrentMode are left as they were.
        /// </summary>
        public void Reset()
        {
            logger.Trace("Cleanup of internals.");

            dispatcher.Invoke(() =>
            {
                CallList.Clear();
                ActiveCall = null;
                SelectedContact = null;
                CurrentSelectionType = SelectionType.None;
            });
        }

        /// <summary>
        /// Calling the session user's own number is refused, compared ignoring case. A CTI viewer
        /// dials through the CTI service as ctiService.AccessUser, and accessUserId is not used on
        /// that path. No list entry is created on that path; it arrives later with a call-field
        /// snapshot.
        /// </summary>
        public void Dial(int accessUserId, string callNumber)
        {
            if (sessionHandler.MasterSession.AccessUser.CallNumber.Equals(callNumber, StringComparison.OrdinalIgnoreCase))
            {
                logger.Warn("Unable to initiate call to the own number.");
                return;
            }

            if (appCommons.IsCtiViewer)
            {
                logger.Info("Initiating assistant call to '{0}'", callNumber);

                AccessUser user = ctiService.AccessUser;

                ctiService.Dial(user, callNumber);

                CurrentSelectionType = SelectionType.Call;
                return;
            }

            // Check if user is currently registered to SIP server
            if (!TryGetSipAccount(accessUserId, out SipAccount registeredUser))
            {
                return;
            }

            // Put other calls in hold
            CallViewModel swapCandidate = CallList.ToArray().FirstOrDefault(cl => cl.CallState.Equals(AccessCallState.Online));
            if (swapCandidate != null)
            {
                swapCandidate.IsForwardSource = true;
                SipCall swapCall = mapper.Map<CallViewModel, SipCall>(swapCandidate);
                phoneService.Hold(swapCall);
            }

            if (!registeredUser.IsConnected)
            {
                return;
            }

            SipCall eCall = phoneService.Dial(registeredUser, callNumber);

            if (eCall == null)
            {
                return;
            }

            // Feeds the new call into the change handler as Added instead of waiting for the phone
            // service event. When Dial runs on the dispatcher thread, the call is in CallList
            // before the Ringing lookup on the next line.
            PhoneService_CallChanged(phoneService, CallChangedEventArgs.Create(eCall, CallChange.Added));
            SelectedCall = CallList.FirstOrDefault(x => x.CallState == AccessCallState.Ringing);
            CurrentSelectionType = SelectionType.Call;
        }

        /// <summary>
        /// Only calls in the Ring state pass CanAcceptCall. Unlike Dial and UnholdCall, the current
        /// Online call is hung up rather than held before the new call is accepted.
        /// </summary>
        public void Accept(CallViewModel callViewModel)
        {
            if (!CanAcceptCall(callViewModel))
            {
                return;
            }

            CallViewModel swapCandidate = CallList.ToArray().FirstOrDefault(cl => cl.CallState.Equals(AccessCallState.Online));
            if (swapCandidate != null)
            {
                SipCall swapCall = mapper.Map<CallViewModel, SipCall>(swapCandidate);
                phoneService.HangupCall(swapCall);
            }

            SipCall eCall = mapper.Map<CallViewModel, SipCall>(callViewModel);
            phoneService.Accept(eCall);
        }

        /// <summary>
        /// Chooses the action by state. A Ring call is rejected. An Online call is hung up, and an
        /// incoming video door call is kept as a post call. Ringing and Hold calls are hung up. A
        /// PostCall entry is removed locally. Any other state does nothing.
        /// </summary>
        public void HangupCall(CallViewModel callViewModel)
        {
            if (!CanHangup(callViewModel))
            {
                return;
            }

            if (callViewModel.CallState.Equals(AccessCallState.Ring))
            {
                SipCall eCall = mapper.Map<CallViewModel, SipCall>(callViewModel);
                phoneService.Reject(eCall);
                return;
            }

            if (callViewModel.CallState.Equals(AccessCallState.Online))
            {
                bool postCallCreated = false;
                if (callViewModel.IsIncoming && callViewModel.HasVideo)
                {
                    if (callViewModel.CallType.Equals(AccessCallType.DoorCall))
                    {
                        // The state must be PostCall before HangupCall. When the phone service
                        // reports the call as Removed, RemoveCallViewModel sees PostCall and keeps
                        // the entry until the timeout registered here expires after
                        // appCommons.VideoTrailingTime.
                        callViewModel.CallState = AccessCallState.PostCall;
                        logger.Debug("Marking doorcall '{0}' as POSTCALL", callViewModel);
                        postCallCreated = true;
                        timeoutService.AddItem(callViewModel.SystemId, callViewModel.CallId, callViewModel, appCommons.VideoTrailingTime, TimeoutItemType.DoorCall);
                    }
                }

                SipCall eCall = mapper.Map<CallViewModel, SipCall>(callViewModel);
                phoneService.HangupCall(eCall);

                if (postCallCreated)
                {
                    // Raised after the hangup request, so views redraw the entry in its post-call
                    // state. The entry stays in the list.
                    OnCallListUpdated(new CallListUpdatedEventArgs(CallListUpdate.Updated, callViewModel));
                }

                return;
            }

            if (callViewModel.CallState.Equals(AccessCallState.Ringing) || callViewModel.CallState.Equals(AccessCallState.Hold))
            {
                SipCall eCall = mapper.Map<CallViewModel, SipCall>(callViewModel);
                phoneService.HangupCall(eCall);
                return;
            }

            if (callViewModel.CallState.Equals(AccessCallState.PostCall))
            {
                RemoveCallViewModel(callViewModel.CallId, true);
            }
        }

        /// <summary>
        /// Does nothing unless the direct-dial setting is on and a number was entered. It dials as
        /// the CTI service's access user.
        /// </summary>
        public void DirectDial()
        {
            if (!settingsHandler.ApplicationSettings.DisplayDirectDial || string.IsNullOrEmpty(DirectDialNumber))
            {
                return;
            }

            Dial(ctiService.AccessUser.Id, DirectDialNumber);
        }

        /// <summary>
        /// Refused for contacts with do-not-disturb on or with status Offline or Unknown. After the
        /// request, the mode returns to Default, which ends the ForwardUnattended selection.
        /// </summary>
        public void DeflectCall(CallViewModel callViewModel, ContactViewModel contactViewModel)
        {
            if (contactViewModel.IsDndActive || contactViewModel.Status.Equals(ContactStatus.Offline) || contactViewModel.Status.Equals(ContactStatus.Unknown))
            {
                return;
            }

            SipCall eCall = mapper.Map<CallViewModel, SipCall>(callViewModel);
            logger.Trace("Deflecting call '{0}' to '{1}'", eCall.CallId, contactViewModel.CallNumber);
            phoneService.DeflectCall(eCall, contactViewModel.CallNumber);
            CurrentMode = SelectionMode.Default;
        }

        /// <summary>
        /// Has no state check. The mute flag goes straight to the phone service for the mapped
        /// call.
        /// </summary>
        public void MuteMicrophone(CallViewModel callViewModel, bool mute)
        {
            SipCall eCall = mapper.Map<CallViewModel, SipCall>(callViewModel);
            logger.Trace("Muting the call '{0}/{1}'", eCall.AccountId, eCall.SessionId);
            phoneService.MuteCall(eCall, mute, false);
        }

        /// <summary>
        /// Needs the call itself to be Hold, Online or Ringing, plus at least one held call and one
        /// Online or Ringing call in the list. For example, with A on Hold and B Online, the result
        /// is true for B. With only A Online, it is false because nothing is held.
        /// </summary>
        public bool CanExecuteRedirection(CallViewModel callViewModel)
        {
            if (callViewModel.CallState != AccessCallState.Hold &&
                callViewModel.CallState != AccessCallState.Online &&
                callViewModel.CallState != AccessCallState.Ringing)
            {
                return false;
            }

            if (!CallList.Any(cvm => cvm.CallState.Equals(AccessCallState.Hold)))
            {
                return false;
            }

            if (!CallList.Any(cvm => cvm.CallState.Equals(AccessCallState.Online) || cvm.CallState.Equals(AccessCallState.Ringing)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The checks run in order: null contact, the user's own contact, the general CanCall(), a
        /// connected SIP account (skipped for CTI viewers), no Ringing call, no door-to-door
        /// forwarding, and no existing call to the same number.
        /// </summary>
        public bool CanCall(ContactViewModel contact)
        {
            if (contact == null)
            {
                return false;
            }

            // Don't call yourself
            if (contact.IsUser)
            {
                return false;
            }

            if (!CanCall())
            {
                return false;
            }

            if (!appCommons.IsCtiViewer)
            {
                // Assistants are not registered as SIP clients in their storey.
                // Don't allow calls if SIP user is not connected
                if (!TryGetSipAccount(contact.SystemId, out SipAccount account))
                {
                    return false;
                }

                if (!account.IsConnected)
                {
                    return false;
                }
            }

            // Don't allow new calls when one is ringing
            if (CallList.Any(cl => cl.CallState.Equals(AccessCallState.Ringing)))
            {
                return false;
            }

            // Can't forward door calls to other doors
            if (IsInForwardMode && SourceCall.Contact != null && SourceCall.Contact.ContactType == ContactType.Door)
            {
                if (contact.ContactType.Equals(ContactType.Door))
                {
                    return false;
                }
            }

            // Don't allow if we're already on the call to this contact
            return CallList.All(x => !x.CallNumber.Equals(contact.CallNumber, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A CTI viewer may start a call only when the list is empty. Otherwise calling is blocked
        /// only while a call is Ringing.
        /// </summary>
        public bool CanCall()
        {
            if (appCommons.IsCtiViewer)
            {
                return !CallList.Any();
            }

            return !CallList.Any(cl => cl.CallState.Equals(AccessCallState.Ringing));
        }

        /// <summary>
        /// Acceptance needs a non-CTI client, a non-null call that is not a storey call and is in
        /// the Ring state, a mode other than ForwardUnattended, no incoming door call while in
        /// forward mode, and no Ringing call in the list.
        /// </summary>
        public bool CanAcceptCall(CallViewModel callViewModel)
        {
            if (appCommons.IsCtiViewer)
            {
                return false;
            }

            // Do nothing if this call is faulted or not ringing
            if (callViewModel == null || callViewModel.IsStoreycall)
            {
                return false;
            }

            if (!callViewModel.CallState.Equals(AccessCallState.Ring))
            {
                return false;
            }

            if (currentMode == SelectionMode.ForwardUnattended)
            {
                return false;
            }

            if (selectedCall.Equals(callViewModel))
            {
                if (!callViewModel.CallState.Equals(AccessCallState.Ring))
                {
                    return false;
                }
            }

            // While a forward source exists, incoming door calls cannot be accepted. Other
            // incoming calls still can.
            if (IsInForwardMode && callViewModel.IsIncoming)
            {
                if (callViewModel.CallType.Equals(AccessCallType.DoorCall))
                {
                    return false;
                }
            }

            return !CallList.Any(cvm => cvm.CallState.Equals(AccessCallState.Ringing));
        }

        /// <summary>
        /// Builds a fresh AudioDevice from the id and name. Render devices set the render output.
        /// Every other device type is treated as a capture device.
        /// </summary>
        public void UpdateTelephonyDevice(TelephonyDevice device)
        {
            if (device == null)
            {
                logger.Warn("Passed telephony device was null");
                return;
            }

            if (device.DeviceType == TelephonyDeviceType.Render)
            {
                AudioDevice renderDevice = new AudioDevice
                {
                    Direction = DirectionType.Render,
                    Id = device.Id,
                    Name = device.Name
                };
                configService.SelectedRenderDevice = renderDevice;
            }
            else
            {
                AudioDevice captureDevice = new AudioDevice
                {
                    Direction = DirectionType.Capture,
                    Id = device.Id,
                    Name = device.Name
                };
                configService.SelectedCaptureDevice = captureDevice;
            }
        }

        /// <summary>
        /// Only an Online call can be held, and only while no other call is on hold, so at most one
        /// held call exists through this path.
        /// </summary>
        public bool CanHoldCall(CallViewModel callViewModel)
        {
            // State to execute this command
            if (appCommons.IsCtiViewer)
            {
                return false;
            }
            if (callViewModel.CallState.Equals(AccessCallState.Online))
            {
                // Check if hold is possible
                return !CallList.Any(cvm => cvm.CallState.Equals(AccessCallState.Hold));
            }

            return false;
        }

        /// <summary>
        /// A held call can be resumed only while no call is Ringing.
        /// </summary>
        public bool CanUnholdCall(CallViewModel callViewModel)
        {
            if (appCommons.IsCtiViewer)
            {
                return false;
            }
            if (CallList.Any(cl => cl.CallState.Equals(AccessCallState.Ringing)))
            {
                return false;
            }

            if (callViewModel.CallState.Equals(AccessCallState.Hold))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Forwarding needs a non-CTI client, a call-type selection and a call that is not a storey
        /// call.
        /// </summary>
        public bool CanForward(CallViewModel callViewModel)
        {
            if (appCommons.IsCtiViewer)
            {
                return false;
            }

            if (CurrentSelectionType != SelectionType.Call)
            {
                return false;
            }

            if (callViewModel.IsStoreycall)
            {
                return false;
            }

            // In Forward mode, the source call or any Hold, Online or Ringing call qualifies.
            if (currentMode.Equals(SelectionMode.Forward))
            {
                if (callViewModel.IsForwardSource)
                {
                    return true;
                }

                if (callViewModel.CallState.Equals(AccessCallState.Hold) ||
                    callViewModel.CallState.Equals(AccessCallState.Online) ||
                    callViewModel.CallState.Equals(AccessCallState.Ringing))
                {
                    return true;
                }

                return false;
            }

            // The && binds tighter than ||, so this reads as Ring, or Online while nothing is
            // held. A Ring call qualifies even when another call is on hold.
            if (callViewModel.CallState.Equals(AccessCallState.Ring) ||
                callViewModel.CallState.Equals(AccessCallState.Online) && !CallList.Any(cvm => cvm.CallState.Equals(AccessCallState.Hold)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only Online calls are held. Calls in other states are ignored, and the new state arrives
        /// later through CallChanged.
        /// </summary>
        public void HoldCall(CallViewModel callViewModel)
        {
            if (!callViewModel.CallState.Equals(AccessCallState.Online))
            {
                return;
            }

            SipCall eCall = mapper.Map<CallViewModel, SipCall>(callViewModel);
            phoneService.Hold(eCall);
        }

        /// <summary>
        ///     Hold the call in advance when deflecting.
        /// </summary>
        public void HoldCallForTransfer(CallViewModel callViewModel)
        {
            if (!callViewModel.CallState.Equals(AccessCallState.Online))
            {
                return;
            }

            // Flagged before the hold request, so once the hold is reported, SourceCall and
            // IsInForwardMode already point at this call.
            callViewModel.IsForwardSource = true;

            SipCall eCall = mapper.Map<CallViewModel, SipCall>(callViewModel);
            phoneService.Hold(eCall);
        }

        /// <summary>
        /// The Online call is held first and the chosen call is reactivated second, so two calls
        /// are never active at once. Unlike Dial, the held call is not flagged as forward source.
        /// </summary>
        public void UnholdCall(CallViewModel callViewModel)
        {
            if (!CanUnholdCall(callViewModel))
            {
                return;
            }

            // Put other calls in hold
            CallViewModel swapCandidate = CallList.ToArray().FirstOrDefault(cl => cl.CallState.Equals(AccessCallState.Online));
            if (swapCandidate != null)
            {
                SipCall swapCall = mapper.Map<CallViewModel, SipCall>(swapCandidate);
                phoneService.Hold(swapCall);
            }

            // Set before the phone service responds. The CallChanged handler later recomputes the
            // mode from the reported states, which can switch it back to Forward while a call
            // stays held.
            CurrentMode = SelectionMode.Default;
            SipCall eCall = mapper.Map<CallViewModel, SipCall>(callViewModel);
            phoneService.Reactivate(eCall);
        }

        /// <summary>
        /// The order of the two arguments does not matter. For example, source Hold with target
        /// Online is attended and uses ReferCall. Source Hold with target Ringing is unattended:
        /// the Ringing call is flagged and hung up, and RemoveCallViewModel refers the held call to
        /// its number once the removal is reported.
        /// </summary>
        public void TransferCall(CallViewModel source, CallViewModel target)
        {
            // A call in hold and a call that is online is considered to be attended
            bool isAttended = (source.CallState == AccessCallState.Hold && target.CallState == AccessCallState.Online) ||
                              (source.CallState == AccessCallState.Online && target.CallState == AccessCallState.Hold);

            bool isUnattended = (source.CallState == AccessCallState.Hold && target.CallState == AccessCallState.Ringing) ||
                                (source.CallState == AccessCallState.Ringing && target.CallState == AccessCallState.Hold);

            if (!isAttended && !isUnattended)
            {
                logger.Warn("Transfer not possible, the calls are not in the correct state.");
                return;
            }

            SipCall eSource = mapper.Map<CallViewModel, SipCall>(source);
            SipCall eTarget = mapper.Map<CallViewModel, SipCall>(target);

            if (isAttended)
            {
                logger.Info("Attempting attended transfer of '{0}' to '{1}'", source, target);
                phoneService.ReferCall(eSource, eTarget);
            }
            else
            {
                logger.Info("Attempting attended transfer of '{0}' to '{1}'", source, target);
                SipCall toHangup = source.CallState == AccessCallState.Ringing ? eSource : eTarget;
                CallViewModel transferViewModel = source.CallState == AccessCallState.Ringing ? source : target;

                // The flag must be set before HangupCall. RemoveCallViewModel reads it from the
                // entry it removes to start the unattended refer.
                transferViewModel.InitiateUnattendedTransfer = true;
                phoneService.HangupCall(toHangup);
            }

            // Picks the held side of the pair. For example, with source Online and target Hold,
            // the target's camera status is checked.
            CallViewModel vmWithVideoCandidate = source.CallState == AccessCallState.Hold ? source : target;
            if (vmWithVideoCandidate.HasVideo)
            {
                // Prevent doorcam popup when transferring a call with an active door camera session
                interactivityService.UpdateCameraViewModelStatus(vmWithVideoCandidate.SystemId, vmWithVideoCandidate.CallFieldEntity, CameraStatus.Blocked);
            }
        }

        /// <summary>
        /// Refused for CTI viewers and for null or storey calls. The remaining checks depend on
        /// CurrentMode.
        /// </summary>
        public bool CanHangup(CallViewModel callViewModel)
        {
            if (appCommons.IsCtiViewer)
            {
                return false;
            }

            if (callViewModel == null || callViewModel.IsStoreycall)
            {
                return false;
            }

            // In Forward mode, hangup needs a call-type selection with a selected call. A
            // participant selection with a selected contact in the contact handler blocks it.
            if (CurrentMode.Equals(SelectionMode.Forward))
            {
                // Do not hangup if one of the contacts is selected
                if (CurrentSelectionType.Equals(SelectionType.Participant) && contactHandler.SelectedContact != null)
                {
                    return false;
                }

                // Do not hangup if one of the calls is not selected
                if (!CurrentSelectionType.Equals(SelectionType.Call) || SelectedCall == null)
                {
                    return false;
                }

                // Only hangup when a call is selected in the list
                return true;
            }

            // In ForwardUnattended mode, hangup is allowed unless a participant selection has no
            // contact, or a door contact is selected while the selected call is itself from a
            // door.
            if (CurrentMode.Equals(SelectionMode.ForwardUnattended))
            {
                // Do not hangup if none of the contacts is selected
                if (CurrentSelectionType.Equals(SelectionType.Participant) && SelectedContact == null)
                {
                    return false;
                }

                // Can't redirect door calls to doors
                if (CurrentSelectionType.Equals(SelectionType.Participant) && SelectedContact.ContactType == ContactType.Door && SelectedCall.Contact != null && SelectedCall.Contact.ContactType == ContactType.Door)
                {
                    return false;
                }

                return true;
            }

            // Do not hangup if none of the calls is selected
            if (!CurrentSelectionType.Equals(SelectionType.Call) || SelectedCall == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// In Forward mode, the first non-source call that is Online, Ringing or Hold is hung up as
        /// the target. The source is reactivated only if it is still held, and the mode returns to
        /// Default. In ForwardUnattended mode, only the mode is reset.
        /// </summary>
        public void CancelForward()
        {
            if (CurrentMode.Equals(SelectionMode.Forward))
            {
                logger.Info("Cancelling forwarding operation.");

                CallViewModel forwardSource = CallList.FirstOrDefault(cvm => cvm.IsForwardSource);
                CallViewModel forwardTarget = CallList.FirstOrDefault(cvm => !cvm.IsForwardSource && (cvm.CallState.Equals(AccessCallState.Online) || cvm.CallState.Equals(AccessCallState.Ringing) || cvm.CallState.Equals(AccessCallState.Hold)));

                if (forwardTarget != null)
                {
                    HangupCall(forwardTarget);
                    Thread.Sleep(75); // Fix deadlock when target is online and source is remote hangup -> activate source
                }

                if (forwardSource != null)
                {
                    if (forwardSource.CallState.Equals(AccessCallState.Hold))
                    {
                        SipCall eForwardSource = mapper.Map<CallViewModel, SipCall>(forwardSource);
                        phoneService.Reactivate(eForwardSource);
                    }
                }

                CurrentMode = SelectionMode.Default;
                return;
            }
            if (CurrentMode.Equals(SelectionMode.ForwardUnattended))
            {
                logger.Info("Cancelling call deflection.");
                CurrentMode = SelectionMode.Default;
            }
        }

        /// <summary>
        /// Accepts 0 to 100 inclusive, so the cast always fits in a byte. Values outside the range
        /// are logged and ignored.
        /// </summary>
        public void UpdateRenderVolume(int volume)
        {
            if (volume < 0 || volume > 100)
            {
                logger.Debug("Volume value '{0}' was invalid.", volume);
                return;
            }

            configService.RenderVolume = (byte) volume;
        }

        #endregion Public methods

        #region Protected methods

        /// <summary>
        /// These raisers are virtual and use null-conditional invocation, so events with no
        /// subscribers are skipped.
        /// </summary>
        protected virtual void OnSelectedCallChanged()
        {
            SelectedCallChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnCurrentModeChanged(Other.EventArgs<SelectionMode> e)
        {
            CurrentModeChanged?.Invoke(this, e);
        }

        protected virtual void OnCurrentSelectionTypeChanged(Other.EventArgs<SelectionType> e)
        {
            CurrentSelectionTypeChanged?.Invoke(this, e);
        }

        protected virtual void OnCallListUpdated(CallListUpdatedEventArgs e)
        {
            CallListUpdated?.Invoke(this, e);
        }

        protected virtual void OnCallDataUpdated()
        {
            CallDataUpdated?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSelectedContactChanged()
        {
            SelectedContactChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// Null or empty input becomes an empty string. Every "%20" is replaced with a space, and
        /// other percent escapes are left untouched. For example, "Door%201" becomes "Door 1".
        /// </summary>
        private static string PurgeCodingArtifacts(string eCallCallNumber)
        {
            if (string.IsNullOrEmpty(eCallCallNumber))
            {
                return string.Empty;
            }

            if (eCallCallNumber.Contains("%20"))
            {
                return eCallCallNumber.Replace("%20", " ");
            }

            return eCallCallNumber;
        }

        #region Event Handlers

        /// <summary>
        /// CTI viewers ignore SIP events because their list comes from call-field snapshots.
        /// </summary>
        private void PhoneService_CallChanged(object sender, CallChangedEventArgs e)
        {
            if (appCommons.IsCtiViewer)
            {
                return;
            }

            // Off the UI thread, the handler re-posts itself with BeginInvoke and returns
            // immediately. The list work then runs later on the dispatcher.
            if (dispatcher.CheckAccess())
            {
                logger.Info("Call '{0}' has changed '{1}'", e.Call.CallId, e.Change);

                if (e.Change == CallChange.Added)
                {
                    AddCallViewModel(e.Call);
                }
                else if (e.Change == CallChange.Removed)
                {
                    RemoveCallViewModel(e.Call.CallId);
                }
                else
                {
                    UpdateCallViewModel(e.Call);
                }

                // After any change, ActiveCall is recomputed, and any held call puts the handler
                // in Forward mode unless ForwardUnattended is active. For example, with A held and
                // B Online, the mode is Forward. After B hangs up and A is still held, it stays
                // Forward.
                ActiveCall = CallList.FirstOrDefault(cvm => cvm.CallState.Equals(AccessCallState.Online) || cvm.CallState.Equals(AccessCallState.Ringing));
                if (CurrentMode != SelectionMode.ForwardUnattended)
                {
                    CurrentMode = CallList.Any(cvm => cvm.CallState.Equals(AccessCallState.Hold)) ? SelectionMode.Forward : SelectionMode.Default;
                }

                // An empty list resets the mode to Default, even from ForwardUnattended.
                if (!CallList.Any())
                {
                    CurrentMode = SelectionMode.Default;
                }
                return;
            }

            dispatcher.BeginInvoke(new EventHandler<CallChangedEventArgs>(PhoneService_CallChanged), sender, e);
        }

        /// <summary>
        /// Failed calls are removed through the normal path, so a PostCall entry survives a failure
        /// because ignorePostCall stays false.
        /// </summary>
        private void PhoneService_CallFailed(object sender, CallFailedEventArgs e)
        {
            if (dispatcher.CheckAccess())
            {
                logger.Warn("Encountered a call error, call '{0}' failed with '{1}'", e.Call.CallId, e.Error);

                RemoveCallViewModel(e.Call.CallId);
                return;
            }
            dispatcher.BeginInvoke(new EventHandler<CallFailedEventArgs>(PhoneService_CallFailed), sender, e);
        }

        /// <summary>
        /// Snapshots with null content are ignored. Invoke is synchronous, so the publishing thread
        /// waits until the dispatcher has applied the snapshot.
        /// </summary>
        private void TableSubscriptionService_CallFieldUpdated(object sender, GenericListEventArgs<CallFieldItem> e)
        {
            if (e.Content == null)
            {
                return;
            }
            dispatcher.Invoke(() =>
                              {
                                  if (appCommons.IsCtiViewer)
                                  {
                                      HandleCtiCallField(e);
                                      return;
                                  }

                                  HandleStandardCallField(e);
                              });
        }

        #endregion Event Handlers

        #region CallField update

        /// <summary>
        /// Treats each snapshot as the full call list and diffs it against CallList by CallId,
        /// ignoring case. For example, with the list {a, b} and the snapshot {B, c}, c is added, a
        /// is removed and b is updated.
        /// </summary>
        private void HandleCtiCallField(GenericListEventArgs<CallFieldItem> eventArgs)
        {
            if (eventArgs.Content.Any())
            {
                foreach (CallFieldItem callFieldItem in eventArgs.Content)
                {
                    logger.Debug($"CallFieldItem {callFieldItem}");
                }
            }
            else
            {
                logger.Debug("CTI CallField is empty.");
            }

            CallViewModel[] currentCallField = mapper.Map<CallFieldItem[], CallViewModel[]>(eventArgs.Content);

            // All three arrays are built with ToArray before any loop runs, so adding and removing
            // entries cannot change which calls are processed. An empty snapshot removes every
            // entry except PostCall ones.
            CallViewModel[] toAdd = currentCallField.Where(c => !CallList.Any(d => d.CallId.Equals(c.CallId, StringComparison.OrdinalIgnoreCase))).ToArray();
            CallViewModel[] toRemove = CallList.Where(c => !currentCallField.Any(d => d.CallId.Equals(c.CallId, StringComparison.OrdinalIgnoreCase))).ToArray();
            CallViewModel[] toUpdate = currentCallField.Where(c => CallList.Any(d => d.CallId.Equals(c.CallId, StringComparison.OrdinalIgnoreCase))).ToArray();

            foreach (CallViewModel add in toAdd)
            {
                AddCallViewModel(add);
                if (add.HasVideo)
                {
                    logger.Debug("Remote station has video.");
                    add.HasVideo = add.HasVideo;

                    // Forcefully subscribe video because physical stations don't have their own thread which is responsible for this.
                    subscriptionHandler.SubscribeDoorCamera(add.CallFieldEntity);
                }
            }
            foreach (CallViewModel remove in toRemove)
            {
                RemoveCallViewModel(remove.CallId);
            }
            foreach (CallViewModel update in toUpdate)
            {
                // Passes the newly mapped view model as the source with sipUpdate false. State,
                // number and door addresses are copied onto the existing entry.
                UpdateCallViewModel(update);
            }

            ActiveCall = CallList.FirstOrDefault(cvm => cvm.CallState.Equals(AccessCallState.Online) || cvm.CallState.Equals(AccessCallState.Ringing));
            // Mode is reset to Default after every CTI snapshot. The hold-based Forward switch
            // applies only to SIP events.
            CurrentMode = SelectionMode.Default;
        }

        /// <summary>
        /// Only enriches calls already in the list and never adds or removes any. Storey calls are
        /// matched by entity id against CallNumber, and other calls by remote phone number, both
        /// within the event's SystemId.
        /// </summary>
        private void HandleStandardCallField(GenericListEventArgs<CallFieldItem> args)
        {
            if (!CallList.Any())
            {
                logger.Trace("CallList does not contain any entries.");
                return;
            }

            logger.Debug("Standard CallField has update:");
            foreach (CallFieldItem item in args.Content)
            {
                logger.Debug($"CallFieldItem {item}");
                CallViewModel match;
                if (item.CallType == CallFieldCallType.Storeycall)
                {
                    match = CallList.FirstOrDefault(ci => ci.IsStoreycall && ci.SystemId.Equals(args.SystemId) && ci.CallNumber.Equals(item.RemoteEntityId, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    match = CallList.FirstOrDefault(ci => ci.SystemId.Equals(args.SystemId) && ci.CallNumber.Equals(item.RemotePhoneNumber, StringComparison.OrdinalIgnoreCase));
                }

                if (match == null)
                {
                    logger.Warn("No corresponding call for callfield item found.");
                    continue;
                }

                // Entity id and door addresses are overwritten on every update, while HasVideo can
                // only change from false to true here.
                match.CallFieldEntity = item.RemoteEntityId;
                match.DoorLightAddress = item.AddressLight;
                match.DoorOpenerAddress = item.AddressOpener;

                if (match.HasVideo != item.HasVideo && item.HasVideo)
                {
                    logger.Debug("Updating HasVideo '{0}' flag for call '{1}'", item.HasVideo, match.CallId);
                    match.HasVideo = item.HasVideo;

                    // The camera subscription and the Updated event happen only when video first
                    // appears, so repeated snapshots do not resubscribe.
                    subscriptionHandler.SubscribeDoorCamera(item.RemoteEntityId);
                    OnCallListUpdated(new CallListUpdatedEventArgs(CallListUpdate.Updated, match));
                }
            }
            // Raised once per snapshot, even when no item matched a call.
            OnCallDataUpdated();
        }

        #endregion CallField update

        /// <summary>
        /// Succeeds only for a user with this id that is currently connected. On failure, the out
        /// value is null and a warning is logged.
        /// </summary>
        private bool TryGetSipAccount(int accessUserId, out SipAccount sipAccount)
        {
            sipAccount = null;
            if (phoneService.CurrentSipUsers.Any(au => au.Id.Equals(accessUserId) && au.IsConnected))
            {
                sipAccount = phoneService.CurrentSipUsers.First(au => au.Id.Equals(accessUserId));
                return true;
            }

            logger.Warn("No AccessUser with Id '{0}' or user was not conncected.", accessUserId);
            return false;
        }

        /// <summary>
        /// Maps the SIP call into a temporary view model. Passing true keeps the door addresses,
        /// which come from call-field data rather than SIP.
        /// </summary>
        private void UpdateCallViewModel(SipCall eCall)
        {
            CallViewModel viewModel = mapper.Map<CallViewModel>(eCall);

            UpdateCallViewModel(viewModel, true);
        }

        /// <summary>
        /// Looks up the listed entry by CallId, ignoring case, and copies the new values onto it,
        /// so bindings keep the same object. Unknown ids are logged and skipped.
        /// </summary>
        private void UpdateCallViewModel(CallViewModel eCall, bool sipUpdate = false)
        {
            lock (callListBlock)
            {
                CallViewModel callViewModel = CallList.FirstOrDefault(cl => cl.CallId.Equals(eCall.CallId, StringComparison.OrdinalIgnoreCase));
                if (callViewModel == null)
                {
                    logger.Warn("Call '{0}' is not contained in the CallList", eCall.CallId);
                    return;
                }

                logger.Trace("Original call '{0}", callViewModel);

                // For CTI viewers, a call that changes into Online becomes the selected call.
                if (appCommons.IsCtiViewer)
                {
                    if (callViewModel.CallState != eCall.CallState && eCall.CallState == AccessCallState.Online)
                    {
                        SelectedCall = callViewModel;
                    }
                }

                callViewModel.CallState = eCall.CallState;
                callViewModel.CallNumber = PurgeCodingArtifacts(eCall.CallNumber);

                if (!sipUpdate)
                {
                    callViewModel.DoorLightAddress = eCall.DoorLightAddress;
                    callViewModel.DoorOpenerAddress = eCall.DoorOpenerAddress;
                }

                logger.Info("CallList: updating call '{0}", callViewModel);

                // Contact resolution runs again because the number may have changed, for example
                // after PurgeCodingArtifacts.
                MapContactToViewModel(callViewModel);

                // ActiveCall is set here only when none exists. The event handlers recompute it
                // afterwards.
                if (ActiveCall == null)
                {
                    if (callViewModel.CallState.Equals(AccessCallState.Online) || callViewModel.CallState.Equals(AccessCallState.Ringing))
                    {
                        ActiveCall = callViewModel;
                    }
                }

                OnCallListUpdated(new CallListUpdatedEventArgs(CallListUpdate.Updated, callViewModel));

                // Any Online, Ringing or Hold call stops all ringing. For example, accepting a
                // Ring call turns it Online and silences the ringtone.
                if (CallList.Any(cv => cv.CallState == AccessCallState.Online || cv.CallState == AccessCallState.Ringing || cv.CallState == AccessCallState.Hold) ||
                    !CallList.Any())
                {
                    ringtoneHandler.StopRingTone();
                }
            }
        }

        /// <summary>
        /// PostCall entries are kept unless ignorePostCall is true or their state was changed
        /// first, as the timeout handler does by setting Empty.
        /// </summary>
        private void RemoveCallViewModel(string callId, bool ignorePostCall = false)
        {
            lock (callListBlock)
            {
                CallViewModel callViewModel = CallList.FirstOrDefault(cl => cl.CallId.Equals(callId, StringComparison.OrdinalIgnoreCase));
                if (callViewModel == null)
                {
                    logger.Warn("Call '{0}' is not contained in the CallList", callId);
                    return;
                }

                if (callViewModel.CallState.Equals(AccessCallState.PostCall) && !ignorePostCall)
                {
                    logger.Debug("Doorcall '{0}' is POSTCALL, ignoring.", callViewModel);
                    return;
                }

                logger.Info("CallList: removing '{0}'", callViewModel);
                CallList.Remove(callViewModel);

                // Stops the ringtone for this call only. All ringing stops further down when the
                // list becomes empty.
                ringtoneHandler.StopRingTone(callId);

                // Save to allow for correct removal
                CallViewModel savedCandidate = callViewModel;
                if (callViewModel.HasVideo)
                {
                    subscriptionHandler.UnsubscribeDoorCamera(callViewModel.CallFieldEntity);
                }

                if (Equals(ActiveCall, callViewModel))
                {
                    ActiveCall = null;
                }

                // Completes an unattended transfer. After the flagged call is removed, the first
                // held call is referred to the removed call's number.
                if (savedCandidate.InitiateUnattendedTransfer)
                {
                    CallViewModel onHold = CallList.FirstOrDefault(vm => vm.CallState == AccessCallState.Hold);
                    if (onHold != null)
                    {
                        SipCall eOnHold = mapper.Map<CallViewModel, SipCall>(onHold);
                        phoneService.ReferCallUnattended(eOnHold, savedCandidate.CallNumber);
                    }
                }

                // If the removed call was not selected, the selection is kept and only the removal
                // event is raised.
                if (!Equals(SelectedCall, callViewModel))
                {
                    OnCallListUpdated(new CallListUpdatedEventArgs(CallListUpdate.Removed, savedCandidate));
                    return;
                }

                CallViewModel selectedCandidate = null;
                if (CallList.Any())
                {
                    // The reused variable is why savedCandidate holds the removed call. The new
                    // selection prefers the first Ring call and otherwise takes the first entry.
                    callViewModel = CallList.FirstOrDefault(cl => cl.CallState.Equals(AccessCallState.Ring));

                    selectedCandidate = callViewModel ?? CallList.First();
                }
                else
                {
                    ringtoneHandler.StopRingTone();
                }

                SelectedCall = selectedCandidate;

                // Selection type follows the outcome: None when the list became empty, otherwise
                // Call.
                CurrentSelectionType = SelectedCall == null ? SelectionType.None : SelectionType.Call;

                OnCallListUpdated(new CallListUpdatedEventArgs(CallListUpdate.Removed, savedCandidate));
            }
        }

        /// <summary>
        /// Maps the SIP call to a new view model and hands it to the shared add path.
        /// </summary>
        private void AddCallViewModel(SipCall eCall)
        {
            CallViewModel viewModel = mapper.Map<SipCall, CallViewModel>(eCall);

            AddCallViewModel(viewModel);
        }

        /// <summary>
        /// The number is cleaned and the contact resolved before the entry joins the list, so views
        /// see the display name on first show. NativeMethods.ActivateDisplay is called for every
        /// added call.
        /// </summary>
        private void AddCallViewModel(CallViewModel viewModel)
        {
            lock (callListBlock)
            {
                logger.Debug("CallList: adding call '{0}'", viewModel);

                viewModel.CallNumber = PurgeCodingArtifacts(viewModel.CallNumber);
                MapContactToViewModel(viewModel);

                CallList.Add(viewModel);

                NativeMethods.ActivateDisplay();

                viewModel.Volume = settingsHandler.TelephonySettings.RenderVolume;

                // The first call added to an empty selection is selected. A Ringing or Online call
                // then takes both selection and ActiveCall, overriding any earlier selection.
                if (selectedCall == null)
                {
                    SelectedCall = viewModel;
                    CurrentSelectionType = SelectionType.Call;
                }

                if (viewModel.CallState.Equals(AccessCallState.Ringing) || viewModel.CallState.Equals(AccessCallState.Online))
                {
                    ActiveCall = viewModel;
                    SelectedCall = viewModel;
                    CurrentSelectionType = SelectionType.Call;
                }

                OnCallListUpdated(new CallListUpdatedEventArgs(CallListUpdate.Added, viewModel));

                // The ringtone starts only for an incoming Ring call that is the only entry. A
                // second incoming call while another exists gets no ringtone from here.
                if (viewModel.IsIncoming && viewModel.CallState == AccessCallState.Ring && CallList.Count == 1)
                {
                    ringtoneHandler.PlayRingTone(viewModel);
                }
            }
        }

        /// <summary>
        /// Looks up a contact by SystemId and call number. Storey calls fall back to matching the
        /// contact's EntityId. If the same contact is already assigned, the method returns early
        /// and keeps the current name and type.
        /// </summary>
        private void MapContactToViewModel(CallViewModel viewModel)
        {
            ContactViewModel mapped = contactHandler.CurrentContacts.FirstOrDefault(cl => cl.SystemId.Equals(viewModel.SystemId) && cl.CallNumber.Equals(viewModel.CallNumber, StringComparison.OrdinalIgnoreCase));
            if (mapped == null && viewModel.IsStoreycall)
            {
                mapped = contactHandler.CurrentContacts.FirstOrDefault(cl => cl.SystemId.Equals(viewModel.SystemId) && cl.EntityId.Equals(viewModel.CallNumber, StringComparison.OrdinalIgnoreCase));
                viewModel.CallType = AccessCallType.StoreyCall;
            }

            if (mapped != null)
            {
                if (Equals(mapped, viewModel.Contact))
                {
                    return;
                }

                // Storey calls get the translated StoreyCall label before the contact name. Other
                // calls use the contact name alone.
                viewModel.DisplayName = viewModel.IsStoreycall ? Translator<UIStrings>.Translate("StoreyCall", Translator.CurrentCulture) + " " + mapped.DisplayName : mapped.DisplayName;
                viewModel.Contact = mapped;

                switch (mapped.ContactType)
                {
                    case ContactType.Door:
                        viewModel.CallType = AccessCallType.DoorCall;
                        break;

                    case ContactType.Extern:
                        viewModel.CallType = AccessCallType.ExternalCall;
                        break;

                    case ContactType.Concierge:
                        viewModel.CallType = AccessCallType.ConciergeCall;
                        break;

                    default:
                        viewModel.CallType = AccessCallType.DefaultCall;
                        break;
                }
            }
            else
            {
                // Unmatched calls get DefaultCall. Only calls that are not storey calls are marked
                // unresolved and labelled with the unknown-caller text.
                viewModel.CallType = AccessCallType.DefaultCall;
                if (viewModel.IsStoreycall)
                {
                    viewModel.DisplayName = Translator<UIStrings>.Translate("StoreyCall", Translator.CurrentCulture);
                }
                else
                {
                    viewModel.DisplayName = Translator<UIStrings>.Translate("UnknownCaller", Translator.CurrentCulture);
                    viewModel.IsUnresolved = true;
                }
            }

            // Applied last, so a storey call matched to a door contact ends as StoreyCall, not
            // DoorCall.
            if (viewModel.IsStoreycall)
            {
                viewModel.CallType = AccessCallType.StoreyCall;
            }
        }

        /// <summary>
        /// Ignored while headset support is off. Off-hook dials the selected contact when allowed,
        /// otherwise accepts the selected call. On-hook hangs up the selected call when CanHangup
        /// allows it.
        /// </summary>
        private void HeadsetHandler_HeadsetActionDetected(object sender, HeadsetActionEventArgs e)
        {
            if (!headsetHandler.HeadsetSupportEnabled)
            {
                return;
            }

            if (e.Key == HeadsetKey.OffHook)
            {
                if (CurrentSelectionType.Equals(SelectionType.Participant) && CanCall(SelectedContact))
                {
                    Dial(SelectedContact.SystemId, SelectedContact.CallNumber);
                    return;
                }

                if (CurrentSelectionType.Equals(SelectionType.Call))
                {
                    if (SelectedCall == null)
                    {
                        return;
                    }

                    if (CanAcceptCall(SelectedCall))
                    {
                        Accept(SelectedCall);
                    }
                }
            }
            else if (e.Key == HeadsetKey.OnHook)
            {
                if (SelectedCall == null)
                {
                    return;
                }

                if (CanHangup(SelectedCall))
                {
                    HangupCall(SelectedCall);
                }
            }
        }

        /// <summary>
        /// Only DoorCall items are handled. Value is the view model HangupCall registered. Setting
        /// Empty first lets RemoveCallViewModel pass its PostCall guard, and Invoke keeps the
        /// removal on the dispatcher.
        /// </summary>
        private void TimeoutService_TimeoutReached(object sender, TimeoutReachedEventArgs e)
        {
            if (e.ItemType != TimeoutItemType.DoorCall)
            {
                return;
            }

            dispatcher.Invoke(() =>
                              {
                                  CallViewModel viewModel = (CallViewModel)e.Value;
                                  logger.Debug("Removing post call '{0}' from call list.", viewModel);
                                  viewModel.CallState = AccessCallState.Empty;

                                  RemoveCallViewModel(viewModel.CallId);
                              });
        }

        #endregion Private methods
    }
}
