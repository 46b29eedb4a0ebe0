/*
 * Drives the call and door buttons of a service panel from the current selection and the call
 * handler's state. Selection messages and call-list messages both lead to UpdateServiceStates,
 * which recomputes every Can* flag from the selection fields and the call handler; an
 * operation-mode event does the same and also sets IsForwardModeActive. The commands re-check the
 * same selection rules before acting on the call, automation or door-function handler. PageOpening
 * attaches the subscriptions and the mode handler, and PageClosing with isShutDown true detaches
 * them; the door-function wrapper is filled on opening and cleared on every closing.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.Miscellaneous;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.AutomationHandler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Handler.DoorFunctionHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

namespace Tallavel.Access.ClientShared.ViewModels.Workbench;

/// <summary>
/// View model for the service panel; handlers come from the session container and are shared with
/// whatever else uses that session.
/// </summary>
public class ServicePanelViewModel : NotificationLoggingBase
{
    /// <summary>
    /// Kept so PageOpening can subscribe and a shutdown close can unsubscribe the same instance.
    /// </summary>
    private readonly IMessageManager messageManager_;

    /// <summary>
    /// Selection state below is written by OnCommunicationSelectionChangedMessageReceived and read
    /// by every Query and command method.
    /// </summary>
    private SelectionType currentSelectionType_;

    private VCardViewModel selectedVCard_;

    private bool canHangUp_;

    private bool canPickup_;

    private bool canForward_;

    private bool canToggleDoor_;

    private bool canSwitchDoorLight_;

    private bool isForwardModeActive_;

    /// <summary>
    /// Only consulted when the selection type is DirectDial.
    /// </summary>
    private string directDialNumber_;

    /// <summary>
    /// Each handler is fetched once here and reused for the lifetime of the view model.
    /// </summary>
    public ServicePanelViewModel(ILogger logger, AppCommons appCommons, SharedData sharedData,
        SessionData sessionData, ISessionContainer sessionContainer, IMessageManager messageManager) : base(logger)
    {
        AppCommons = appCommons;
        SharedData = sharedData;
        CurrentSessionData = sessionData;
        messageManager_ = messageManager;
        CallHandler = sessionContainer.GetCallHandler();
        AutomationHandler = sessionContainer.GetAutomationHandler();
        DoorFunctionHandler = sessionContainer.GetDoorFunctionHandler();
        VCardHandler = sessionContainer.GetVCardHandler();

        // Each command runs its method without consulting the matching Can* flag, so every command
        // method repeats its own selection checks.
        PickupCommand = new SmartRelayCommand(OnPickup);
        HangUpCommand = new SmartRelayCommand(ExecuteHangUpCommand);
        ForwardCommand = new SmartRelayCommand(ExecuteForwardCommand);
        ToggleDoorCommand = new SmartRelayCommand(ToggleDoorState);
        SwitchDoorLightCommand = new SmartRelayCommand(SwitchDoorLight);
        ToggleUserDoorFunctionCommand = new SmartRelayCommand(ExecuteUserDoorFunctionCommand);
    }

    public ICommand PickupCommand { get; }

    public ICommand HangUpCommand { get; }

    public ICommand ForwardCommand { get; }

    public ICommand ToggleUserDoorFunctionCommand { get; }

    public ICommand ToggleDoorCommand { get; }

    public ICommand SwitchDoorLightCommand { get; }

    /// <summary>
    /// Each flag setter raises a change notification on every assignment, even when the value is
    /// unchanged; UpdateServiceStates assigns all five each time.
    /// </summary>
    public bool CanPickup
    {
        get { return canPickup_; }
        set
        {
            canPickup_ = value;
            OnPropertyChanged(nameof(CanPickup));
        }
    }

    public bool CanHangUp
    {
        get { return canHangUp_; }
        set
        {
            canHangUp_ = value;
            OnPropertyChanged(nameof(CanHangUp));
        }
    }

    public bool CanForward
    {
        get { return canForward_; }
        set
        {
            canForward_ = value;
            OnPropertyChanged(nameof(CanForward));
        }
    }

    public bool CanToggleDoor
    {
        get { return canToggleDoor_; }
        set
        {
            canToggleDoor_ = value;
            OnPropertyChanged(nameof(CanToggleDoor));
        }
    }

    public bool CanSwitchDoorLight
    {
        get { return canSwitchDoorLight_; }
        set
        {
            canSwitchDoorLight_ = value;
            OnPropertyChanged(nameof(CanSwitchDoorLight));
        }
    }

    /// <summary>
    /// True while the call handler is in any operation mode other than None.
    /// </summary>
    public bool IsForwardModeActive
    {
        get { return isForwardModeActive_; }
        set
        {
            isForwardModeActive_ = value;
            OnPropertyChanged(nameof(IsForwardModeActive));
        }
    }

    /// <summary>
    /// Holds the door function that matches the session's door-function address, or nothing.
    /// </summary>
    public DoorFunctionWrapper DoorFunctionWrapper { get; } = new();

    protected ICallHandler CallHandler { get; }

    protected IAutomationHandler AutomationHandler { get; }

    protected IDoorFunctionHandler DoorFunctionHandler { get; }

    protected IVCardHandler VCardHandler { get; }

    protected AppCommons AppCommons { get; }

    protected SharedData SharedData { get; }

    protected SessionData CurrentSessionData { get; }

    protected SelectionType CurrentSelectionType
    {
        get { return currentSelectionType_; }
        set { SetProperty(ref currentSelectionType_, value); }
    }

    protected VCardViewModel SelectedVCard
    {
        get { return selectedVCard_; }
        set { SetProperty(ref selectedVCard_, value); }
    }

    /// <summary>
    /// States are computed once right away, so the buttons are correct before the first message
    /// arrives.
    /// </summary>
    public virtual void PageOpening()
    {
        messageManager_.Subscribe<CommunicationSelectionChangedMessage>(this, OnCommunicationSelectionChangedMessageReceived);
        messageManager_.Subscribe<CallHandlerCallListUpdatedMessage>(this, CallHandlerCallListUpdatedMessageReceived);

        UpdateServiceStates();
        if (CallHandler != null)
        {
            CallHandler.OperationModeChanged += CallHandler_OperationModeChanged;
        }

        // With no address configured, or no entry whose Key matches it, the wrapper is updated
        // with null and shows no door function.
        if (string.IsNullOrEmpty(CurrentSessionData.DoorFunctionAddress))
        {
            DoorFunctionWrapper.Update(null);
        }
        else
        {
            var viewModel =
                DoorFunctionHandler.DoorFunctionList.FirstOrDefault(
                    x => x.Key == CurrentSessionData.DoorFunctionAddress);
            DoorFunctionWrapper.Update(viewModel);
        }
    }

    /// <summary>
    /// With isShutDown false, only the selection and door function are reset. The message
    /// subscriptions and the mode handler stay attached, so states keep updating.
    /// </summary>
    public virtual void PageClosing(bool isShutDown = false)
    {
        SelectedVCard = null;
        CurrentSelectionType = default;

        DoorFunctionWrapper.Update(null);

        if (!isShutDown)
        {
            return;
        }

        if (CallHandler != null)
        {
            CallHandler.OperationModeChanged -= CallHandler_OperationModeChanged;
        }

        messageManager_?.Unsubscribe<CommunicationSelectionChangedMessage>(this);
        messageManager_?.Unsubscribe<CallHandlerCallListUpdatedMessage>(this);
    }

    /// <summary>
    /// Any mode other than None, such as Deflect or Transfer, counts as forward mode.
    /// </summary>
    protected virtual void CallHandler_OperationModeChanged(object sender, EventArgs e)
    {
        IsForwardModeActive = CallHandler.OperationMode != OperationMode.None;
        UpdateServiceStates();
    }

    private void ToggleDoorState()
    {
        Logger.Debug("Trying to toggle door opener");
        SwitchDoor(true);
    }

    /// <summary>
    /// A vCard contact can open the door if it has either a main or an alternative opener address;
    /// a selected call needs its own opener address. Any other selection type returns false.
    /// </summary>
    private bool QueryCanToggleDoorState()
    {
        if (currentSelectionType_ == SelectionType.VCardContact && selectedVCard_ != null)
        {
            return !string.IsNullOrEmpty(selectedVCard_.OpenerAddress) ||
                   !string.IsNullOrEmpty(selectedVCard_.AltOpenerAddress);
        }

        if (currentSelectionType_ == SelectionType.CallHandler && CallHandler.SelectedCall != null)
        {
            return !string.IsNullOrEmpty(CallHandler.SelectedCall.OpenerAddress);
        }

        return false;
    }

    private void SwitchDoorLight()
    {
        Logger.Debug("Trying to toggle door light");
        SwitchDoor(false);
    }

    /// <summary>
    /// Same selection rules as the door opener, but only the light address counts and there is no
    /// alternative.
    /// </summary>
    private bool QueryCanSwitchDoorLight()
    {
        if (currentSelectionType_ == SelectionType.VCardContact && selectedVCard_ != null)
        {
            return !string.IsNullOrEmpty(selectedVCard_.LightAddress);
        }

        if (currentSelectionType_ == SelectionType.CallHandler && CallHandler.SelectedCall != null)
        {
            return !string.IsNullOrEmpty(CallHandler.SelectedCall.LightAddress);
        }

        return false;
    }

    /// <summary>
    /// Resolves one automation address from the current selection and switches it. For the opener
    /// the main address wins and the alternative is used only when the main one is empty:
    /// OpenerAddress "" with AltOpenerAddress "B" switches "B". When the Query check fails the
    /// address stays empty and the method logs a warning and returns without switching.
    /// </summary>
    private void SwitchDoor(bool switchOpener)
    {
        var addr = string.Empty;

        if (switchOpener)
        {
            if (QueryCanToggleDoorState())
            {
                if (currentSelectionType_ == SelectionType.VCardContact && selectedVCard_ != null)
                {
                    addr = !string.IsNullOrEmpty(selectedVCard_.OpenerAddress)
                        ? selectedVCard_.OpenerAddress
                        : selectedVCard_.AltOpenerAddress;
                }
                else if (currentSelectionType_ == SelectionType.CallHandler && CallHandler.SelectedCall != null)
                {
                    addr = CallHandler.SelectedCall.OpenerAddress;
                }
            }


        }
        else if (QueryCanSwitchDoorLight())
        {
            if (currentSelectionType_ == SelectionType.VCardContact && selectedVCard_ != null)
            {
                addr = selectedVCard_.LightAddress;
            }
            else if (currentSelectionType_ == SelectionType.CallHandler && CallHandler.SelectedCall != null)
            {
                addr = CallHandler.SelectedCall.LightAddress;
            }
        }

        if (string.IsNullOrEmpty(addr))
        {
            Logger.Warn("Unable to toggle state point, address ist empty");
            return;
        }

        Logger.Debug("Toggling state point '{0}'", addr);

        // The automation item is built from the address alone and handed to the automation handler
        // to switch.
        var vm = new AutomationViewModel(addr);
        AutomationHandler.SwitchAutomationItem(vm);
    }

    /// <summary>
    /// Mirrors OnPickup. For direct dial, a vCard whose CallNumber equals the typed number lends
    /// its entity type to the check: typing "201" that matches a contact calls CanCall(entityType,
    /// "201"), otherwise the number-only overload decides.
    /// </summary>
    private bool QueryCanPickup()
    {
        if (currentSelectionType_ == SelectionType.VCardContact)
        {
            return CallHandler.CanCall(selectedVCard_.EntityType, selectedVCard_.CallNumber);
        }

        if (currentSelectionType_ == SelectionType.CallHandler && CallHandler.SelectedCall != null)
        {
            return CallHandler.CanAcceptCall(CallHandler.SelectedCall);
        }

        if (currentSelectionType_ != SelectionType.DirectDial)
        {
            return false;
        }

        if (string.IsNullOrEmpty(directDialNumber_))
        {
            return false;
        }

        var vCard =
            VCardHandler.VCards.FirstOrDefault(x => x.CallNumber == directDialNumber_);

        if (vCard is not null)
        {
            return CallHandler.CanCall(vCard.EntityType, directDialNumber_);
        }

        return CallHandler.CanCall(directDialNumber_);
    }

    /// <summary>
    /// Starts a call to the selected contact, accepts the selected incoming call, or dials the
    /// direct-dial number, in that order of selection types; any other selection does nothing.
    /// </summary>
    private void OnPickup()
    {
        if (currentSelectionType_ == SelectionType.VCardContact)
        {
            if (selectedVCard_ is null) return;
            CallHandler.InitiateCall(selectedVCard_.CallNumber);
        }
        else
        {
            if (currentSelectionType_ == SelectionType.CallHandler && CallHandler.SelectedCall != null)
            {
                CallHandler.AcceptCall(CallHandler.SelectedCall);
            }
            else
            {
                if (currentSelectionType_ != SelectionType.DirectDial) return;
                if (string.IsNullOrEmpty(directDialNumber_)) return;

                CallHandler.InitiateCall(directDialNumber_);
            }
        }
    }

    private bool QueryCanForward()
    {
        // Forwarding is useless for CTI
        if (CurrentSessionData.IsCtiClient)
        {
            return false;
        }

        // If there are no calls, the forwarding is useless.
        if (CallHandler.CurrentCallList.Count == 0)
        {
            return false;
        }

        // If we have an active forwarding mode, then return true to be able to cancel it.
        if (CallHandler.OperationMode == OperationMode.Transfer)
        {
            return true;
        }

        // In Deflect mode the button stays enabled only while the selected call is the forward
        // source, so that deflection can be cancelled.
        if (CallHandler.OperationMode == OperationMode.Deflect && CallHandler.SelectedCall is not null &&
            CallHandler.SelectedCall.IsForwardSource)
        {
            return true;
        }

        // There are no conditions for forwarding if there is no selection.
        if (CallHandler.SelectedCall == null)
        {
            return false;
        }

        CallViewModel viewModel = CallHandler.SelectedCall;

        // You can always transfer if there is a consultation call.
        if (viewModel.State == CallViewModelState.Consult)
        {
            return true;
        }

        // A call that can be put on hold or reactivated can start or continue a transfer.
        if (CallHandler.CanHoldCall(viewModel) || CallHandler.CanActivateCall(viewModel))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Without a selected call only a Transfer can be acted on, because cancelling a transfer needs
    /// no call.
    /// </summary>
    private void ExecuteForwardCommand()
    {
        var call = CallHandler.SelectedCall;

        if (call == null && CallHandler.OperationMode != OperationMode.Transfer)
        {
            return;
        }

        switch (CallHandler.OperationMode)
        {
            // Only the first applicable action runs: deflect, otherwise hold, otherwise activate.
            case OperationMode.None:
                if (CallHandler.CanDeflectCall(call))
                {
                    CallHandler.DeflectCall(call);
                }
                else if (CallHandler.CanHoldCall(call))
                {
                    CallHandler.HoldCall(call);
                }
                else if (CallHandler.CanActivateCall(call))
                {
                    CallHandler.ActivateCall(call);
                }
                break;
            case OperationMode.Deflect:
                CallHandler.CancelDeflectCall(call);
                break;
            case OperationMode.Transfer:
                CallHandler.CancelTransfer();
                break;
            // An operation mode outside the three handled ones throws.
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Refreshes the flags right away because the mode or call state may have changed.
        UpdateServiceStates();
    }

    /// <summary>
    /// While the selected call is the forward source and a vCard contact is selected, hanging up
    /// deflects that call to the contact's number instead of ending it.
    /// </summary>
    private void ExecuteHangUpCommand()
    {
        var selectedCall = CallHandler.SelectedCall;

        if (selectedCall is not null && selectedCall.IsForwardSource &&
            currentSelectionType_ == SelectionType.VCardContact)
        {
            CallHandler.DeflectCall(selectedCall, selectedVCard_.CallNumber);
        }
        else
        {
            CallHandler.HangUpCall(CallHandler.SelectedCall);
        }
    }

    /// <summary>
    /// The deflect case additionally needs the contact to be Available; otherwise hang-up is
    /// allowed only with a call selection and the handler's own CanHangUp.
    /// </summary>
    private bool QueryCanHangUp()
    {
        var callVm = CallHandler.SelectedCall;

        if (callVm != null && callVm.IsForwardSource &&
            currentSelectionType_ == SelectionType.VCardContact &&
            selectedVCard_.VCardStatus == VCardViewModelStatus.Available)
        {
            return true;
        }

        return currentSelectionType_ == SelectionType.CallHandler && CallHandler.CanHangUp();
    }

    /// <summary>
    /// Single place where all button flags are recomputed.
    /// </summary>
    private void UpdateServiceStates()
    {
        CanForward = QueryCanForward();
        CanHangUp = QueryCanHangUp();
        CanPickup = QueryCanPickup();
        CanSwitchDoorLight = QueryCanSwitchDoorLight();
        CanToggleDoor = QueryCanToggleDoorState();
    }

    /// <summary>
    /// Both the wrapper and the wrapped view model may be read-only; either one blocks the toggle,
    /// and a function still transitioning is also skipped.
    /// </summary>
    private void ExecuteUserDoorFunctionCommand()
    {
        if (DoorFunctionWrapper.IsReadOnly)
        {
            Logger.Warn("Trying to toggle the user's door function but it is 'READ ONLY'");
            return;
        }

        var vm = DoorFunctionWrapper.WrappedViewModel;

        if (vm.IsTransitioning || vm.IsReadOnly)
        {
            return;
        }

        Logger.Debug("Toggle user door function '{0}'", vm.Key);

        // The requested state is the inverse of the current value.
        var newState = !vm.Value;
        DoorFunctionHandler.SwitchDoorFunction(vm, newState);
    }

    /// <summary>
    /// A DoorFunction selection keeps the previous call or contact selection, yet the states are
    /// still refreshed. The backing fields are written directly, so no change notification is
    /// raised for CurrentSelectionType or SelectedVCard.
    /// </summary>
    private void OnCommunicationSelectionChangedMessageReceived(CommunicationSelectionChangedMessage message)
    {
        if (message.CurrentSelectionType != SelectionType.DoorFunction)
        {
            currentSelectionType_ = message.CurrentSelectionType;
            selectedVCard_ = message.SelectedViewModel;
            directDialNumber_ = message.DirectDialNumber;
        }

        UpdateServiceStates();
    }

    /// <summary>
    /// Call list changes can alter hold, accept and hang-up possibilities, so every flag is
    /// recomputed.
    /// </summary>
    private void CallHandlerCallListUpdatedMessageReceived(CallHandlerCallListUpdatedMessage message)
    {
        UpdateServiceStates();
    }
}
