/*
 * Backs a WPF panel of call and door controls: it exposes commands for pick up, hang up, forward,
 * door opener, door light and the user's door function, plus matching Can flags that bound
 * controls read. The constructor builds its call, contact, door function, state point and session
 * handlers from the factory and subscribes to call handler events and a panel refresh request.
 * Each event funnels into UpdateServiceStates, which recomputes every flag from the call handler's
 * current mode, selection type, selected call or contact and the session's connection. The
 * commands read that same call handler state when run and act through the handlers, whose events
 * then trigger the next refresh.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Gu.Localization;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.DoormaticHandling;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.BusinessLogic.SessionHandling;
using Tallavel.Access.BusinessLogic.StatePointHandling;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.Logging;
using System.Linq;

namespace Tallavel.Access.Commons.ServicePanel.ViewModels
{
    public class ServicePanelViewModel : NotificationBase
    {
        #region Fields (11)

        /// <summary>
        /// All selection state (mode, selection type, selected call and contact, call list) is read
        /// from this handler; the view model keeps no copy of it.
        /// </summary>
        private readonly ICallHandler callHandler;

        private readonly IContactHandler contactHandler;

        private readonly IDoormaticHandler doormaticHandler;

        private readonly IStatePointHandler statePointHandler;

        private readonly ISessionHandler sessionHandler;

        /// <summary>
        /// Captured once at construction from the running application, so an instance must be
        /// created while Application.Current exists; CallHandler_CurrentModeChanged uses it to move
        /// work onto the UI thread.
        /// </summary>
        private readonly Dispatcher dispatcher;

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly ViewModelCommunicationHelper viewModelCommunicationHelper;

        /// <summary>
        /// Backing fields for the Can and IsForwardModeActive properties; each is written only
        /// through its property so change notifications fire.
        /// </summary>
        private bool canPickup;

        private bool canHangUp;

        private bool canHold;

        private bool canForward;

        private bool canUseTextMessages;

        private bool canToggleDoor;

        private bool canSwitchDoorLight;

        private bool isForwardModeActive;

        #endregion Fields

        #region Constructors (1)

        public ServicePanelViewModel(IBusinessHandlerFactory businessHandlerFactory, ViewModelCommunicationHelper communicationHelper)
        {
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException("businessHandlerFactory");
            }
            if (communicationHelper == null)
            {
                throw new ArgumentNullException("communicationHelper");
            }

            this.callHandler = businessHandlerFactory.CreateCallHandler();
            this.contactHandler = businessHandlerFactory.CreateContactHandler();
            this.doormaticHandler = businessHandlerFactory.CreateDoormaticHandler();
            this.sessionHandler = businessHandlerFactory.CreateSessionHandler();
            this.statePointHandler = businessHandlerFactory.CreateStatePointHandler();
            // By the time this runs, communicationHelper has already passed the null check above,
            // so the assignment always takes the left operand.
            this.viewModelCommunicationHelper = communicationHelper ?? throw new ArgumentNullException("communicationHelper");

            dispatcher = Application.Current.Dispatcher;

            // register at every event we need to refresh the service handling states
            Translator.CurrentCultureChanged += this.CurrentCultureChangedHandler;
            // Runs before the commands and event subscriptions below exist; its synchronous part
            // sets the flags from the handlers' state at construction, and the awaited door
            // queries finish later.
            this.UpdateServiceStates();

            // commands
            this.PickupCommand = new RelayCommand(param => this.OnPickup());
            this.HangUpCommand = new RelayCommand(param => this.OnHangUp());
            this.ForwardCommand = new RelayCommand(param => this.OnForward());
            this.ToggleDoorCommand = new RelayCommand(param => this.ToggleDoorState());
            this.SwitchDoorLightCommand = new RelayCommand(param => this.SwitchDoorLight());
            // Unlike the other commands, this handler takes the command parameter directly;
            // OnUserDoormatic ignores it.
            UserDoormaticCommand = new RelayCommand(OnUserDoormatic);

            // Register listeners
            this.callHandler.SelectedCallChanged += this.CallHandler_SelectedCallChanged;
            this.callHandler.CurrentSelectionTypeChanged += this.CallHandler_CurrentSelectionTypeChanged;
            this.callHandler.CurrentModeChanged += this.CallHandler_CurrentModeChanged;
            this.callHandler.SelectedContactChanged += this.CallHandler_SelectedContactChanged;
            this.callHandler.CallListUpdated += this.CallHandler_CallListUpdated;
            this.callHandler.CallDataUpdated += this.CallHandler_CallDataUpdated;
            this.viewModelCommunicationHelper.ServicePanelRefreshRequested += this.ViewModelCommunicationHelper_ServicePanelRefreshRequested;

        }

        #endregion Constructors

        #region Destructors (1)

        ~ServicePanelViewModel()
        {
            // Detaches every handler the constructor attached, including CurrentModeChanged and
            // CallDataUpdated, which Reset leaves attached.
            callHandler.SelectedCallChanged -= this.CallHandler_SelectedCallChanged;
            callHandler.CurrentSelectionTypeChanged -= this.CallHandler_CurrentSelectionTypeChanged;
            callHandler.SelectedContactChanged -= this.CallHandler_SelectedContactChanged;
            callHandler.CallListUpdated -= this.CallHandler_CallListUpdated;
            callHandler.CurrentModeChanged -= this.CallHandler_CurrentModeChanged;
            this.callHandler.CallDataUpdated -= this.CallHandler_CallDataUpdated;
            this.viewModelCommunicationHelper.ServicePanelRefreshRequested -= this.ViewModelCommunicationHelper_ServicePanelRefreshRequested;
            Translator.CurrentCultureChanged -= this.CurrentCultureChangedHandler;
        }

        #endregion Destructors

        #region Properties (21)

        /// <summary>
        /// The handler's own door function of the session; a reset on disconnect replaces it.
        /// </summary>
        public DoormaticViewModel UserDoormatic => this.doormaticHandler.UserDoormaticViewModel;



        public ICommand PickupCommand { get; }

        /// <summary>
        /// Each Can setter below returns early when the value is unchanged, so UpdateServiceStates
        /// can assign all flags on every refresh and only real changes raise PropertyChanged.
        /// </summary>
        public bool CanPickup
        {
            get
            {
                return this.canPickup;
            }

            set
            {
                if (this.canPickup == value)
                {
                    return;
                }

                this.canPickup = value;
                this.OnPropertyChanged("CanPickup");
            }
        }

        public ICommand HangUpCommand { get; }

        public bool CanHangUp
        {
            get
            {
                return this.canHangUp;
            }

            set
            {
                if (this.canHangUp == value)
                {
                    return;
                }

                this.canHangUp = value;
                this.OnPropertyChanged("CanHangUp");
            }
        }

        /// <summary>
        /// Nothing in this class assigns this flag, so it keeps its default of false unless set
        /// from outside.
        /// </summary>
        public bool CanHold
        {
            get
            {
                return this.canHold;
            }

            set
            {
                if (this.canHold == value)
                {
                    return;
                }

                this.canHold = value;
                this.OnPropertyChanged("CanHold");
            }
        }

        public ICommand ForwardCommand { get; }

        public bool CanForward
        {
            get
            {
                return this.canForward;
            }

            set
            {
                if (this.canForward == value)
                {
                    return;
                }

                this.canForward = value;
                this.OnPropertyChanged("CanForward");
            }
        }

        public ICommand UserDoormaticCommand { get; }

        public bool CanUseTextMessages
        {
            get
            {
                return this.canUseTextMessages;
            }

            set
            {
                if (this.canUseTextMessages == value)
                {
                    return;
                }

                this.canUseTextMessages = value;
                this.OnPropertyChanged("CanUseTextMessages");
            }
        }

        public ICommand EmergencyCallCommand { get; }

        public ICommand ToggleDoorCommand { get; }

        public bool CanToggleDoor
        {
            get
            {
                return this.canToggleDoor;
            }

            set
            {
                if (this.canToggleDoor == value)
                {
                    return;
                }

                this.canToggleDoor = value;
                this.OnPropertyChanged("CanToggleDoor");
            }
        }

        public ICommand SwitchDoorLightCommand { get; }

        public bool CanSwitchDoorLight
        {
            get
            {
                return this.canSwitchDoorLight;
            }

            set
            {
                if (this.canSwitchDoorLight == value)
                {
                    return;
                }

                this.canSwitchDoorLight = value;
                this.OnPropertyChanged("CanSwitchDoorLight");
            }
        }

        /// <summary>
        /// Set only by CallHandler_CurrentModeChanged, on the UI thread: true in either forward
        /// mode, false otherwise.
        /// </summary>
        public bool IsForwardModeActive
        {
            get
            {
                return this.isForwardModeActive;
            }

            set
            {
                if (this.isForwardModeActive == value)
                {
                    return;
                }

                this.isForwardModeActive = value;
                this.OnPropertyChanged("IsForwardModeActive");
            }
        }

        /// <summary>
        /// Computed on every read with no backing field, so it raises no change notification by
        /// itself; UpdateServiceStates raises one at the end of each connected refresh.
        /// </summary>
        public bool IsCallHeld => this.callHandler.CurrentSelectionType == SelectionType.Call &&
                                  this.callHandler.SelectedCall != null &&
                                  this.callHandler.SelectedCall.CallState.Equals(AccessCallState.OnHold);

        #endregion Properties

        #region Methods (12)

        // Public Methods (1)

        public void Reset()
        {
            // Unregister event listeners
            this.callHandler.SelectedCallChanged -= this.CallHandler_SelectedCallChanged;
            // CurrentModeChanged and CallDataUpdated stay subscribed after Reset, so
            // IsForwardModeActive and the two door flags can still change.
            this.callHandler.CurrentSelectionTypeChanged -= this.CallHandler_CurrentSelectionTypeChanged;
            this.callHandler.SelectedContactChanged -= this.CallHandler_SelectedContactChanged;
            this.callHandler.CallListUpdated -= this.CallHandler_CallListUpdated;
            this.viewModelCommunicationHelper.ServicePanelRefreshRequested -= this.ViewModelCommunicationHelper_ServicePanelRefreshRequested;
            Translator.CurrentCultureChanged -= this.CurrentCultureChangedHandler;
        }

        // Private Methods (11)

        private void ToggleDoorState()
        {
            logger.Debug("Trying to toggle door opener");
            this.SwitchDoor(true);
        }

        private async Task<bool> QueryCanToggleDoorState()
        {
            // ConfigureAwait(true) resumes on the captured context, so when awaited from the UI
            // thread the result comes back there.
            return await this.QueryCanSwitchDoor(true).ConfigureAwait(true);
        }

        private void SwitchDoorLight()
        {
            logger.Debug("Trying to toggle door light");
            this.SwitchDoor(false);
        }

        private async Task<bool> QueryCanSwitchDoorLight()
        {
            return await this.QueryCanSwitchDoor(false).ConfigureAwait(true);
        }

        private async Task<bool> QueryCanSwitchDoor(bool toggleOpener)
        {
            // Only Contact and Call selections can switch a door; any other selection type, such
            // as Number, disables both door commands.
            if (!this.callHandler.CurrentSelectionType.Equals(SelectionType.Contact)
                && !this.callHandler.CurrentSelectionType.Equals(SelectionType.Call))
            {
                return false;
            }

            if (this.callHandler.CurrentSelectionType.Equals(SelectionType.Contact))
            {
                // Only internal contacts carry door addresses that are queried; an external or
                // missing contact returns false without calling the state point handler.
                if (this.callHandler.SelectedContact == null || !this.callHandler.SelectedContact.ContactType.Equals(ContactType.Internal))
                {
                    return false;
                }

                var contact = this.callHandler.SelectedContact;
                // The same query serves both commands; the flag picks the opener address for the
                // door toggle and the light address for the door light.
                return toggleOpener
                           ? await this.statePointHandler.CanToggleStatePoint(contact.SystemId, contact.OpenerAddress).ConfigureAwait(true)
                           : await this.statePointHandler.CanToggleStatePoint(contact.SystemId, contact.LightAddress).ConfigureAwait(true);
            }

            if (this.callHandler.SelectedCall == null)
            {
                return false;
            }

            // For a call, no state point query is made: the command is enabled if the call carries
            // a non-empty address of the requested kind, e.g. DoorOpenerAddress "" gives false
            // while DoorLightAddress set still enables the light.
            return toggleOpener
                       ? !string.IsNullOrEmpty(this.callHandler.SelectedCall?.DoorOpenerAddress)
                       : !string.IsNullOrEmpty(this.callHandler.SelectedCall?.DoorLightAddress);
        }

        /// <summary>
        /// The Call check decides the source of the address; every other selection type, including
        /// Number, takes the contact path.
        /// </summary>
        private void SwitchDoor(bool switchOpener)
        {
            // Depending on selected type we get the address from SelectedCall or SelectedContact
            if (this.callHandler.CurrentSelectionType == SelectionType.Call)
            {
                if (this.callHandler.SelectedCall == null)
                {
                    logger.Warn("SelectedCall was empty.");
                    return;
                }

                // Local copy to prevent override by event handler
                CallViewModel call = this.callHandler.SelectedCall;

                // The call handler's selection can change between the null check and this use, so
                // reading it once into a local keeps SystemId and address from the same call.
                this.statePointHandler.ToggleStatePoint(call.SystemId,
                                                        switchOpener ? call.DoorOpenerAddress : call.DoorLightAddress);
            }
            else
            {
                if (this.callHandler.SelectedContact == null)
                {
                    logger.Warn("SelectedContact was empty.");
                    return;
                }

                // Local copy to prevent override by event handler
                ContactViewModel contact = this.callHandler.SelectedContact;

                this.statePointHandler.ToggleStatePoint(contact.SystemId,
                                                        switchOpener ? contact.OpenerAddress : contact.LightAddress);
            }
        }

        private bool QueryCanPickup()
        {
            // While an unattended forward is pending, pick up is disabled whatever is selected.
            if (this.callHandler.CurrentMode == SelectionMode.ForwardUnattended)
            {
                return false;
            }

            switch (this.callHandler.CurrentSelectionType)
            {
                case SelectionType.Call:
                    return this.callHandler.CanAcceptCall(this.callHandler.SelectedCall);
                case SelectionType.Contact:
                    return this.callHandler.CanCall(this.callHandler.SelectedContact);
                case SelectionType.Number:
                    {
                        // A typed number that equals a known contact's call number, compared
                        // case-insensitively in the current culture, is checked as a call to that
                        // contact; a number with no match falls back to the parameterless CanCall
                        // check.
                        var matchingContact = this.contactHandler.CurrentContacts.FirstOrDefault(cvm => cvm.CallNumber.Equals(callHandler.DirectDialNumber, StringComparison.CurrentCultureIgnoreCase));
                        return matchingContact != null ? this.callHandler.CanCall(matchingContact) : this.callHandler.CanCall();
                    }
            }

            return false;
        }

        private void OnPickup()
        {
            SelectionType selectionType = this.callHandler.CurrentSelectionType;

            if (selectionType.Equals(SelectionType.Contact))
            {
                // Dials the contact by system and call number; this path does not check CanCall
                // again and relies on CanPickup having gated the command.
                this.callHandler.Dial(this.callHandler.SelectedContact.SystemId, this.callHandler.SelectedContact.CallNumber);
            }
            else if (selectionType.Equals(SelectionType.Call) && this.callHandler.CanAcceptCall(this.callHandler.SelectedCall))
            {
                // Unlike the contact path, accepting re-checks CanAcceptCall, so a call that can
                // no longer be accepted is silently skipped.
                this.callHandler.Accept(this.callHandler.SelectedCall);
            }
            else if (selectionType.Equals(SelectionType.Number))
            {
                this.callHandler.DirectDial();
            }

            // The mode and selection type are read again after the action above, so they reflect
            // any change the dial, accept or direct dial made; in ForwardUnattended with a call
            // now selected, the mode returns to Normal.
            if (this.callHandler.CurrentMode != SelectionMode.ForwardUnattended)
            {
                return;
            }

            if (this.callHandler.CurrentSelectionType == SelectionType.Call)
            {
                this.callHandler.CurrentMode = SelectionMode.Normal;
            }
        }

        private bool QueryCanForward()
        {
            // With no calls at all, forwarding is off in every mode, including the forward modes.
            if (!this.callHandler.CallList.Any())
            {
                return false;
            }

            // Always allow to cancel forwarding
            if (this.callHandler.CurrentMode == SelectionMode.ForwardAttended || this.callHandler.CurrentMode == SelectionMode.ForwardUnattended)
            {
                return true;
            }

            if (this.callHandler.CurrentSelectionType != SelectionType.Call)
            {
                return false;
            }

            CallViewModel call = this.callHandler.SelectedCall;

            if (call == null)
            {
                return false;
            }

            // A held call can always be forwarded without asking the call handler, e.g. after
            // HoldCallForTransfer parked it.
            if (call.CallState == AccessCallState.OnHold)
            {
                return true;
            }

            return this.callHandler.CanForward(call);
        }

        private void OnForward()
        {
            // In Normal mode the command starts a forward; in either forward mode it cancels the
            // pending forward instead.
            if (this.callHandler.CurrentMode.Equals(SelectionMode.Normal))
            {
                if (!this.callHandler.CurrentSelectionType.Equals(SelectionType.Call))
                {
                    return;
                }

                // An incoming call switches to ForwardUnattended, where hang up with a contact
                // selected deflects it; a connected call is held for transfer. Calls in other
                // states are left untouched.
                if (this.callHandler.SelectedCall.CallState.Equals(AccessCallState.Incoming))
                {
                    this.callHandler.CurrentMode = SelectionMode.ForwardUnattended;
                    this.UpdateServiceStates();
                }
                else if (this.callHandler.SelectedCall.CallState.Equals(AccessCallState.Connected))
                {
                    // No refresh follows here; the flags update when the call handler raises its
                    // call or list events for the held call.
                    this.callHandler.HoldCallForTransfer(this.callHandler.SelectedCall);
                }
            }
            else
            {
                this.callHandler.CancelForward();
                this.UpdateServiceStates();
            }
        }

        /// <summary>
        /// In ForwardUnattended with a contact selected, hang up deflects the selected call to the
        /// contact the lists select on the call handler. A Number selection in that mode does
        /// nothing. In every other mode the selected call is hung up.
        /// </summary>
        private void OnHangUp()
        {
            if (this.callHandler.CurrentMode.Equals(SelectionMode.ForwardUnattended))
            {
                if (this.callHandler.CurrentSelectionType.Equals(SelectionType.Contact))
                {
                    logger.Debug("Deflecting call '{0}' to '{1}'", this.callHandler.SelectedCall, this.callHandler.SelectedContact);
                    this.callHandler.DeflectCall(this.callHandler.SelectedCall, this.callHandler.SelectedContact);
                }
                else if (this.callHandler.CurrentSelectionType == SelectionType.Call)
                {
                    // In ForwardUnattended with a call selected, the call is hung up just as in
                    // Normal mode, and the mode is not changed here.
                    logger.Debug("Hangup call '{0}' in mode ForwardUnattended", this.callHandler.SelectedCall);
                    this.callHandler.HangupCall(this.callHandler.SelectedCall);
                }
            }
            else
            {
                logger.Debug("Hangup call '{0}'", this.callHandler.SelectedCall);
                this.callHandler.HangupCall(this.callHandler.SelectedCall);

            }
        }

        private bool QueryCanHangUp()
        {
            // Passes SelectedCall even when a contact or number is selected, leaving the decision
            // to the call handler.
            return this.callHandler.CanHangup(this.callHandler.SelectedCall);
        }

        private void CallHandler_SelectedCallChanged(object sender, EventArgs e)
        {
            this.UpdateServiceStates();
        }

        private void CallHandler_SelectedContactChanged(object sender, EventArgs e)
        {
            this.UpdateServiceStates();
        }

        private void CallHandler_CallListUpdated(object sender, CallListUpdatedEventArgs e)
        {
            this.UpdateServiceStates();
        }

        private void CallHandler_CurrentModeChanged(object sender, EventArgs<SelectionMode> e)
        {
            // Mode changes may arrive on another thread; off the UI thread the handler re-queues
            // itself on the dispatcher with the same sender and arguments, so the property always
            // changes on the UI thread.
            if (dispatcher.CheckAccess())
            {
                switch (e.Value)
                {
                    case SelectionMode.ForwardAttended:
                    case SelectionMode.ForwardUnattended:
                        this.IsForwardModeActive = true;
                        break;

                    default:
                        this.IsForwardModeActive = false;
                        break;
                }
            }
            else
            {
                dispatcher.BeginInvoke(new EventHandler<EventArgs<SelectionMode>>(this.CallHandler_CurrentModeChanged),
                                       sender, e);
            }
        }

        private void CallHandler_CurrentSelectionTypeChanged(object sender, EventArgs<SelectionType> e)
        {
            this.UpdateServiceStates();
        }

        /// <summary>
        /// async void: callers continue as soon as the first await starts, so the door flags and
        /// the IsCallHeld notification arrive after the caller has moved on.
        /// </summary>
        private async void UpdateServiceStates()
        {
            // Without a session every command flag is cleared; IsCallHeld gets no notification on
            // this path.
            if (!this.sessionHandler.IsConnected)
            {
                this.CanUseTextMessages = false;
                this.CanForward = false;
                this.CanHangUp = false;
                this.CanPickup = false;
                this.CanSwitchDoorLight = false;
                this.CanToggleDoor = false;
                return;
            }

            // Text messages are never enabled, even with a connected session.
            this.CanUseTextMessages = false;
            this.CanForward = this.QueryCanForward();
            this.CanHangUp = this.QueryCanHangUp();
            this.CanPickup = this.QueryCanPickup();
            // The two door queries run one after the other, the light first, and each may wait on
            // the state point handler for contact selections.
            this.CanSwitchDoorLight = await this.QueryCanSwitchDoorLight().ConfigureAwait(true);
            this.CanToggleDoor = await this.QueryCanToggleDoorState().ConfigureAwait(true);

            OnPropertyChanged(nameof(this.IsCallHeld));
        }

        private async void CallHandler_CallDataUpdated(object sender, EventArgs e)
        {
            // Call data changes can alter door addresses or state point results without changing
            // the selection, so only the two door flags are refreshed here.
            this.CanSwitchDoorLight = await this.QueryCanSwitchDoorLight().ConfigureAwait(true);
            this.CanToggleDoor = await this.QueryCanToggleDoorState().ConfigureAwait(true);
        }

        private void CurrentCultureChangedHandler(object sender, CultureChangedEventArgs e)
        {
            // Nothing to do here right now.
        }

        private async void OnUserDoormatic(object parameter)
        {
            // UserDoormatic reads the handler's current instance on every access, so SystemId,
            // Address and Value are taken again after each await and can come from a replaced
            // instance.
            var canswitch = await this.doormaticHandler.CanToggleDoormatic(UserDoormatic.SystemId, UserDoormatic.Address).ConfigureAwait(true);
            // The door function is marked read-only whenever the check fails, and cleared again
            // when a later check succeeds.
            UserDoormatic.IsReadOnly = canswitch == false;
            if (!canswitch)
            {
                return;
            }

            // Switches to the opposite of the current Value, e.g. false becomes true; the command
            // does not wait on the result beyond this await.
            await this.doormaticHandler.SwitchDoormatic(UserDoormatic.SystemId, UserDoormatic.Address, !UserDoormatic.Value).ConfigureAwait(true);
        }

        private void ViewModelCommunicationHelper_ServicePanelRefreshRequested(object sender, EventArgs e)
        {
            // Lets other view models force the same full recomputation that the call handler
            // events trigger.
            this.UpdateServiceStates();
        }

        #endregion Methods
    }
}
