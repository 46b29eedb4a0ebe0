/*
 * Backs a WPF call list: it shows the call handler's calls, keeps the selected call in step with
 * the handler in both directions, builds a right-click menu of call actions for each call state,
 * and acts on double-clicks and on contacts dropped onto the list. It also attaches live video
 * decoders to each call's image control as calls are added, change state or are removed. Controls
 * known to have a decoder are tracked in a concurrent map keyed by system id and contact entity
 * id. Handler events may arrive off the UI thread, so the video handlers re-post themselves to the
 * dispatcher captured in the constructor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Gu.Localization;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.BusinessLogic.StatePointHandling;
using Tallavel.Access.BusinessLogic.VideoHandling;
using Tallavel.Access.BusinessLogic.VideoStreamHandling;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.ControlLibrary;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.ControlLibrary.Other.DragAndDrop;
using Tallavel.Access.Localization.SupportedLanguages;
using Tallavel.Access.Logging;
using Tallavel.Access.VideoPlugin;
using Tallavel.Access.VideoPlugin.Controls;
using NotificationBase = Tallavel.Access.ControlLibrary.NotificationBase;

namespace Tallavel.Access.Commons.TallavelConnect.ViewModels
{
    /// <summary>
    /// Raises property changes through NotificationBase so bindings re-read CallList, SelectedCall,
    /// DropIsAllowed and the lazily built DoubleClickCommand.
    /// </summary>
    public class TallavelConnectCallListViewModel : NotificationBase
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly IStatePointHandler statePointHandler;
        private readonly IVideoStreamHandler videoStreamHandler;
        private readonly AppCommons commons;
        /// <summary>
        /// Keys are "{SystemId}_{Contact.EntityId}", so system "S1" with entity "42" gives "S1_42";
        /// TryAdd keeps the first control for a key, and entries leave the map when the call is
        /// removed or its image control becomes null.
        /// </summary>
        private readonly ConcurrentDictionary<string, VideoControl> availableDisplays
            = new ConcurrentDictionary<string, VideoControl>();

        /// <summary>
        /// Created on first read of DoubleClickCommand and reused afterwards.
        /// </summary>
        private RelayCommand doubleClickCommand;
        private CallViewModel selectedcall;
        /// <summary>
        /// Starts true; when false, opening the context menu leaves ContextActions exactly as it
        /// was.
        /// </summary>
        private bool contextMenuEnabled = true;

        /// <summary>
        /// Rebuilt on every menu opening; items all share one command and carry their action key
        /// and call.
        /// </summary>
        public ObservableCollection<TallavelContextMenuItem<CallViewModel>> ContextActions { get; }
            = new ObservableCollection<TallavelContextMenuItem<CallViewModel>>();

        /// <summary>
        /// Throws ArgumentNullException for either null argument, wires commands and handler
        /// events, then replays an already active call in CTI viewer mode.
        /// </summary>
        public TallavelConnectCallListViewModel(IBusinessHandlerFactory businessHandlerFactory, AppCommons appCommons)
        {
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }

            // The dispatcher of the constructing thread is kept, so the view model must be built
            // on the UI thread for the CheckAccess/BeginInvoke marshalling below to work.
            this.Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            this.commons = appCommons ?? throw new ArgumentNullException(nameof(appCommons));
            this.CallHandler = businessHandlerFactory.CreateCallHandler();
            this.statePointHandler = businessHandlerFactory.CreateStatePointHandler();
            this.videoStreamHandler = businessHandlerFactory.CreateVideoStreamHandler();

            var callHandler = businessHandlerFactory.CreateCallHandler();
            callHandler.SelectedCallChanged += this.CallHandler_SelectedCallChanged;
            callHandler.CurrentSelectionTypeChanged += this.CallHandler_CurrentSelectionTypeChanged;

            this.GotFocusCommand = new RelayCommand(this.OnGotFocus);
            this.ContextActionsOpeningCommand = new RelayCommand(this.ExecuteContextActionsOpeningCommand, CanExecuteContextActionsOpeningCommand);
            // The lambda adapts the parameterless CanExecuteDroppedCommand to the command's
            // object-parameter predicate.
            this.DroppedCommand = new RelayCommand(this.ExecuteDroppedCommand, _ => CanExecuteDroppedCommand());

            this.videoStreamHandler.LiveStreamVideoAvailabilityChanged += this.VideoStreamHandler_LiveStreamVideoAvailabilityChanged;
            this.CallHandler.CallListUpdated += this.CallHandler_CallListUpdated;

            this.ViewModelOpenFromConstructors();
        }

        /// <summary>
        /// Returns the handler's own collection rather than a copy, so changes made by the handler
        /// show up directly; derived classes may override it.
        /// </summary>
        public virtual ObservableCollection<CallViewModel> CallList => this.CallHandler.CallList;

        /// <summary>
        /// An equal value returns early, which ends the round trip with
        /// CallHandler_SelectedCallChanged; otherwise the double-click binding is refreshed, the
        /// new call is pushed to the handler, and only then is SelectedCall announced.
        /// </summary>
        public CallViewModel SelectedCall
        {
            get => this.selectedcall;
            set
            {
                // Static object.Equals, so null on either side compares without throwing.
                if (Equals(this.selectedcall, value))
                {
                    return;
                }

                this.selectedcall = value;
                this.OnPropertyChanged(nameof(this.DoubleClickCommand));
                this.OnSelectedCallChanged();
                this.OnPropertyChanged(nameof(this.SelectedCall));
            }
        }

        public bool ContextMenuEnabled
        {
            get => this.contextMenuEnabled;
            set
            {
                if (this.contextMenuEnabled == value)
                {
                    return;
                }

                this.contextMenuEnabled = value;
                this.OnPropertyChanged(nameof(this.ContextMenuEnabled));
            }
        }

        public ICommand GotFocusCommand { get; }

        /// <summary>
        /// Lazy creation; the SelectedCall setter raises this property's change so bindings pick up
        /// the command.
        /// </summary>
        public ICommand DoubleClickCommand => this.doubleClickCommand ?? (this.doubleClickCommand = new RelayCommand(this.OnDoubleClick));

        /// <summary>
        /// Always true here; it is re-announced whenever the handler's selection type changes so
        /// overrides get re-read.
        /// </summary>
        public virtual bool DropIsAllowed => true;

        public ICommand ContextActionsOpeningCommand { get; }

        public ICommand DroppedCommand { get; }

        protected System.Windows.Threading.Dispatcher Dispatcher { get; }

        protected ICallHandler CallHandler { get; }

        /// <summary>
        /// Detaches only the selection handlers from CallHandler; the list-update and
        /// video-availability subscriptions stay attached.
        /// </summary>
        public void Reset()
        {
            this.CallHandler.SelectedCallChanged -= this.CallHandler_SelectedCallChanged;
            this.CallHandler.CurrentSelectionTypeChanged -= this.CallHandler_CurrentSelectionTypeChanged;
        }

        /// <summary>
        /// Does nothing outside CTI viewer mode; with an active call it posts a synthetic Added
        /// update, so that call is handled later on the dispatcher thread rather than inline.
        /// </summary>
        public void ViewModelOpenFromConstructors()
        {
            if (!this.commons.IsCtiViewer)
            {
                return;
            }

            if (this.CallHandler.ActiveCall != null)
            {
                this.Dispatcher.BeginInvoke(
                    new EventHandler<CallListUpdatedEventArgs>(
                        this.CallHandler_CallListUpdated),
                    this.CallHandler,
                    new CallListUpdatedEventArgs(CallListUpdate.Added, this.CallHandler.ActiveCall));
            }
        }

        /// <summary>
        /// Ignores null args; each of the three update kinds does its own video bookkeeping, and
        /// every path that does not return early ends by re-announcing CallList.
        /// </summary>
        protected virtual void CallHandler_CallListUpdated(object sender, CallListUpdatedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            logger.Debug($"CallList updated '{e.Update}'");

            // Added calls of unknown type or without a contact are skipped entirely, including the
            // CallList notification.
            if (e.Update.Equals(CallListUpdate.Added))
            {
                var cvm = e.CallViewModel;

                if (cvm.CallType.Equals(AccessCallType.Unknown) || cvm.Contact == null)
                {
                    return;
                }

                // A ready image control is recorded at once; otherwise a weak subscription waits
                // for ImageControlChanged without the call holding this view model alive.
                if (cvm.ImageControl != null)
                {
                    var key = $"{cvm.SystemId}_{cvm.Contact.EntityId}";
                    this.availableDisplays.TryAdd(key, cvm.ImageControl);
                }
                else
                {
                    System.Windows.WeakEventManager<CallViewModel, EventArgs>.AddHandler(cvm, nameof(CallViewModel.ImageControlChanged), this.Cvm_ImageControlChanged);
                }
            }
            else if (e.Update.Equals(CallListUpdate.StateChanged))
            {
                var cvm = e.CallViewModel;
                if (!cvm.HasVideo || cvm.ImageControl == null || cvm.ImageControl.VideoDecoder != null)
                {
                    return;
                }

                var liveStream = this.videoStreamHandler.RequestVideoStream(cvm.SystemId, cvm.CallFieldEntity, callStream: true);
                cvm.ImageControl.VideoDecoder = liveStream.VideoDecoder;
                // Availability follows the stream just requested: IsVideoAvailable true gives
                // Available, false gives Unavailable.
                cvm.VideoAvailability = liveStream.IsVideoAvailable ? VideoAvailability.Available : VideoAvailability.Unavailable;
            }
            else if (e.Update.Equals(CallListUpdate.Removed))
            {
                var cvm = e.CallViewModel;
                if (cvm.HasVideo && cvm.ImageControl != null && cvm.HasVideo
                    && this.videoStreamHandler.CancelVideoStream(cvm.SystemId, cvm.CallFieldEntity, out _, callStream: true))
                {
                    cvm.VideoAvailability = VideoAvailability.Unavailable;
                    cvm.ImageControl.VideoDecoder = null;
                }

                System.Windows.WeakEventManager<CallViewModel, EventArgs>.RemoveHandler(cvm, nameof(CallViewModel.ImageControlChanged), this.Cvm_ImageControlChanged);

                // With an empty display map or no contact there is nothing to clean up, and the
                // method returns before the CallList notification.
                if (!this.availableDisplays.Any() || cvm?.Contact == null)
                {
                    return;
                }

                var cvmKey = $"{cvm.SystemId}_{cvm.Contact.EntityId}";
                // A control found under the call's key loses its decoder as well.
                this.availableDisplays.TryRemove(cvmKey, out var control);
                if (control != null)
                {
                    control.VideoDecoder = null;
                }
            }

            this.OnPropertyChanged(nameof(this.CallList));
        }

        /// <summary>
        /// All three predicates always return true, so the commands are never disabled.
        /// </summary>
        private static bool CanExecuteContextActionsOpeningCommand(object param) => true;

        private static bool CanExecuteContextActionCommand() => true;

        private static bool CanExecuteDroppedCommand() => true;

        /// <summary>
        /// Clears the menu, then fills it from the clicked call; a parameter that is not a
        /// CallViewModel leaves the menu empty.
        /// </summary>
        private void ExecuteContextActionsOpeningCommand(object parameter)
        {
            if (!this.ContextMenuEnabled)
            {
                return;
            }

            this.ContextActions.Clear();

            if (!(parameter is CallViewModel call))
            {
                return;
            }

            var text = string.Empty;
            // One command serves every item; ExecuteContextActionCommand tells the items apart by
            // their action key.
            var relayCommand = new RelayCommand(this.ExecuteContextActionCommand);

            // Call-control entries appear only outside CTI viewer mode and depend on the selected
            // call's state; door entries below are added in both modes.
            if (!this.commons.IsCtiViewer)
            {
                // Incoming: Accept only when the handler allows it, Decline always; an incoming
                // call that cannot be accepted shows only Decline.
                if (this.SelectedCall.CallState.Equals(AccessCallState.Incoming))
                {
                    if (this.CallHandler.CanAcceptCall(this.SelectedCall))
                    {
                        text = Translator<UIStrings>.Translate("AcceptCall", Translator.CurrentCulture);
                        this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.AcceptCall, text, relayCommand, call));
                    }

                    text = Translator<UIStrings>.Translate("DeclineCall", Translator.CurrentCulture);
                    this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.RejectCall, text, relayCommand, call));
                }
                else if (this.SelectedCall.CallState.Equals(AccessCallState.Connected))
                {
                    if (this.CallHandler.CanHoldCall(this.SelectedCall))
                    {
                        text = Translator<UIStrings>.Translate("ForwardModeCall", Translator.CurrentCulture);
                        this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.HoldCall, text, relayCommand, call));
                    }

                    if (this.CallHandler.CanExecuteRedirection(this.SelectedCall))
                    {
                        text = Translator<UIStrings>.Translate("ActiveCallAreaTransferButtonToolTip", Translator.CurrentCulture);
                        // Transfer items carry SelectedCall, but the transfer itself picks its
                        // calls from the list.
                        this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.ExecuteRedirection, text, relayCommand, this.SelectedCall));
                    }

                    text = Translator<UIStrings>.Translate("FinishCall", Translator.CurrentCulture);
                    this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.EndCall, text, relayCommand, call));
                }
                else if (this.SelectedCall.CallState.Equals(AccessCallState.OnHold))
                {
                    // Unhold is offered only while the handler is in Forward or Transfer mode.
                    if (this.CallHandler.CurrentMode == SelectionMode.Forward || this.CallHandler.CurrentMode == SelectionMode.Transfer)
                    {
                        text = Translator<UIStrings>.Translate("UnholdCall", Translator.CurrentCulture);
                        this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.ActivateCall, text, relayCommand, call));
                    }

                    if (this.CallHandler.CanExecuteRedirection(this.SelectedCall))
                    {
                        text = Translator<UIStrings>.Translate("ActiveCallAreaTransferButtonToolTip", Translator.CurrentCulture);
                        this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.ExecuteRedirection, text, relayCommand, this.SelectedCall));
                    }

                    text = Translator<UIStrings>.Translate("FinishCall", Translator.CurrentCulture);
                    this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.EndCall, text, relayCommand, call));
                }
                else if (this.SelectedCall.CallState.Equals(AccessCallState.OutgoingCall))
                {
                    if (this.CallHandler.CanExecuteRedirection(this.SelectedCall))
                    {
                        text = Translator<UIStrings>.Translate("ActiveCallAreaTransferButtonToolTip", Translator.CurrentCulture);
                        this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.ExecuteRedirection, text, relayCommand, this.SelectedCall));
                    }

                    text = Translator<UIStrings>.Translate("FinishCall", Translator.CurrentCulture);
                    this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.EndCall, text, relayCommand, call));
                }
            }

            // Door entries need the selected call's type to be Incoming and the clicked call to
            // have a contact; each appears only when its address is non-empty.
            if (!this.SelectedCall.CallType.Equals(AccessCallType.Incoming) || call.Contact == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(call.DoorLightAddress))
            {
                text = Translator<UIStrings>.Translate("SwitchDoorLight", Translator.CurrentCulture);
                this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.SwitchDoorLight, text, relayCommand, call));
            }

            if (!string.IsNullOrEmpty(call.DoorOpenerAddress))
            {
                text = Translator<UIStrings>.Translate("OpenDoor", Translator.CurrentCulture);
                this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.OpenDoor, text, relayCommand, call));
            }
        }

        /// <summary>
        /// Ignores anything that is not a menu item; the item's key picks the action and its value
        /// is the call acted on.
        /// </summary>
        private void ExecuteContextActionCommand(object parameter)
        {
            if (!(parameter is TallavelContextMenuItem<CallViewModel> item))
            {
                return;
            }

            logger.Debug($"Executing context action '{item.ContextItems.Key}'");

            var call = item.ContextItems.Value;

            switch (item.ContextItems.Key)
            {
                case ContextAction.AcceptCall:
                    // Checks are repeated here because the call may have changed between opening
                    // the menu and clicking an item.
                    if (this.CallHandler.CanAcceptCall(item.Item))
                    {
                        this.CallHandler.Accept(call);
                    }

                    break;
                case ContextAction.RejectCall:
                    if (call.CallState.Equals(AccessCallState.Incoming))
                    {
                        this.CallHandler.HangupCall(call);
                    }

                    break;
                case ContextAction.HoldCall:
                    if (call.CallState.Equals(AccessCallState.Connected))
                    {
                        this.CallHandler.HoldCallForTransfer(call);
                    }

                    break;
                case ContextAction.EndCall:
                    // EndCall hangs up with no state check.
                    this.CallHandler.HangupCall(call);
                    break;
                case ContextAction.ActivateCall:
                    // Cancels the forward on the handler as a whole; no call is passed.
                    this.CallHandler.CancelForward();
                    break;
                case ContextAction.OpenDoor:
                    // Both door actions toggle a state point on the call's system, addressed by
                    // the stored door address.
                    this.statePointHandler.ToggleStatePoint(call.SystemId, call.DoorOpenerAddress);
                    break;
                case ContextAction.SwitchDoorLight:
                    this.statePointHandler.ToggleStatePoint(call.SystemId, call.DoorLightAddress);
                    break;
                case ContextAction.ExecuteRedirection:
                    // The source is the first OnHold call and the target the first outgoing or
                    // connected call in list order, whatever call the item carries.
                    var sourceCall = this.CallHandler.CallList.FirstOrDefault(c => c.CallState == AccessCallState.OnHold);
                    var targetCall = this.CallHandler.CallList.FirstOrDefault(c => c.CallState == AccessCallState.OutgoingCall || c.CallState == AccessCallState.Connected);
                    // Without both a source and a target, a warning is logged and no transfer is
                    // attempted.
                    if (sourceCall == null || targetCall == null)
                    {
                        logger.Warn("Source or target call was null");
                        return;
                    }

                    logger.Info("Forwarding '" + sourceCall.Contact?.Key + "' to '" + targetCall.Contact?.Key);
                    this.CallHandler.TransferCall(sourceCall, targetCall);
                    break;
            }
        }

        /// <summary>
        /// Only contact drags are handled; any other parameter or drag object returns without
        /// effect.
        /// </summary>
        private void ExecuteDroppedCommand(object parameter)
        {
            if (!CanExecuteDroppedCommand())
            {
                return;
            }

            if (!(parameter is DragDropObject dragDropObject))
            {
                return;
            }

            if (!(dragDropObject.DragObject is ContactViewModel contactViewModel))
            {
                return;
            }

            // Dropping onto empty space dials the contact when the handler allows it and returns
            // before the selection mode is reset.
            if (dragDropObject.DropObject == null)
            {
                if (this.CallHandler.CanCall(contactViewModel))
                {
                    this.CallHandler.Dial(contactViewModel.SystemId, contactViewModel.CallNumber);
                }

                return;
            }

            // A call with a different number, compared case-insensitively, is deflected to the
            // contact only if it is incoming and the contact is not calling, not unavailable and
            // not a door station.
            if (dragDropObject.DropObject is CallViewModel callViewModel && !callViewModel.CallNumber.Equals(contactViewModel.CallNumber, StringComparison.OrdinalIgnoreCase))
            {
                if (callViewModel.CallState.Equals(AccessCallState.Incoming) &&
                    contactViewModel.Status != ContactStatus.Calling &&
                    contactViewModel.Status != ContactStatus.NotAvailable &&
                    contactViewModel.ContactType != ContactType.DoorStation)
                {
                    this.CallHandler.DeflectCall(callViewModel, contactViewModel);
                }
            }

            // Any drop onto an object, whether it deflected or not, ends in SelectionMode.None.
            this.CallHandler.CurrentMode = SelectionMode.None;
        }

        /// <summary>
        /// Focusing the list marks the current selection as user-made, but only when a call is
        /// selected.
        /// </summary>
        private void OnGotFocus(object parameter)
        {
            if (this.SelectedCall != null)
            {
                this.CallHandler.CurrentSelectionType = SelectionType.User;
            }
        }

        /// <summary>
        /// With no selection the switch value is null and no case matches; outgoing and connected
        /// calls hang up, a held call cancels the forward, and an incoming call is accepted only
        /// when allowed.
        /// </summary>
        private void OnDoubleClick(object parameter)
        {
            switch (this.SelectedCall?.CallState)
            {
                case AccessCallState.OutgoingCall:
                    this.CallHandler.HangupCall(this.SelectedCall);
                    break;
                case AccessCallState.Connected:
                    this.CallHandler.HangupCall(this.SelectedCall);
                    break;
                case AccessCallState.OnHold:
                    this.CallHandler.CancelForward();
                    break;
                case AccessCallState.Incoming:
                    if (this.CallHandler.CanAcceptCall(this.SelectedCall))
                    {
                        this.CallHandler.Accept(this.SelectedCall);
                    }

                    break;
            }
        }

        private void CallHandler_CurrentSelectionTypeChanged(object sender, BusinessLogic.Other.EventArgs<SelectionType> e) => this.OnPropertyChanged(nameof(this.DropIsAllowed));

        /// <summary>
        /// Copies the handler's selection in; the equality check here and in the setter stops the
        /// setter pushing the same call back.
        /// </summary>
        private void CallHandler_SelectedCallChanged(object sender, EventArgs e)
        {
            if (!Equals(this.SelectedCall, this.CallHandler.SelectedCall))
            {
                this.SelectedCall = this.CallHandler.SelectedCall;
            }
        }

        /// <summary>
        /// Writes the new selection to the handler and marks it as user-made; this runs from the
        /// SelectedCall setter.
        /// </summary>
        private void OnSelectedCallChanged()
        {
            this.CallHandler.SelectedCall = this.SelectedCall;
            this.CallHandler.CurrentSelectionType = SelectionType.User;
        }

        /// <summary>
        /// Off the UI thread it re-posts itself to the dispatcher with the same arguments; on the
        /// UI thread it starts or ends video for the call whose image control changed.
        /// </summary>
        private void Cvm_ImageControlChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                if (!(sender is CallViewModel cvm) || cvm.Contact == null)
                {
                    return;
                }

                var cvmKey = $"{cvm.SystemId}_{cvm.Contact.EntityId}";

                // A new control on a call with video gets a freshly requested stream, and
                // availability comes from that stream.
                if (cvm.ImageControl != null)
                {
                    if (cvm.HasVideo)
                    {
                        var liveStream = this.videoStreamHandler.RequestVideoStream(cvm.SystemId, cvm.CallFieldEntity, callStream: true);
                        cvm.ImageControl.VideoDecoder = liveStream.VideoDecoder;
                        cvm.VideoAvailability = liveStream.IsVideoAvailable ? VideoAvailability.Available : VideoAvailability.Unavailable;
                    }
                }
                else
                {
                    // With the control gone, the stream is cancelled for video calls, the call is
                    // marked Unavailable and its entry leaves the display map.
                    if (cvm.HasVideo && this.videoStreamHandler.CancelVideoStream(cvm.SystemId, cvm.CallFieldEntity, out _, callStream: false))
                    {
                        Console.WriteLine("Handle stream");
                    }

                    cvm.VideoAvailability = VideoAvailability.Unavailable;
                    this.availableDisplays.TryRemove(cvmKey, out var _);
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new EventHandler(this.Cvm_ImageControlChanged), sender, e);
            }
        }

        /// <summary>
        /// Marshals to the dispatcher the same way, then finds the first call whose system id
        /// matches and whose non-empty entity matches the stream's case-insensitively.
        /// </summary>
        private void VideoStreamHandler_LiveStreamVideoAvailabilityChanged(object sender, BusinessLogic.Other.EventArgs<LiveStream> e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                // Searches a snapshot array of the list.
                var call = this.CallList.ToArray().FirstOrDefault(x => x.SystemId.Equals(e.Value.SystemId) && !string.IsNullOrEmpty(x.CallFieldEntity) && x.CallFieldEntity.Equals(e.Value.Entity, StringComparison.OrdinalIgnoreCase));
                if (call == null)
                {
                    return;
                }

                // In CTI viewer mode a video call whose image control still has no decoder gets
                // one here.
                if (this.commons.IsCtiViewer && call.HasVideo && call.ImageControl != null && call.ImageControl.VideoDecoder == null)
                {
                    var liveStream = this.videoStreamHandler.RequestVideoStream(call.SystemId, call.CallFieldEntity, callStream: true);
                    call.ImageControl.VideoDecoder = liveStream.VideoDecoder;
                }

                // Availability comes from the event's stream, not from the stream requested above.
                call.VideoAvailability = e.Value.IsVideoAvailable ? VideoAvailability.Available : VideoAvailability.Unavailable;
            }
            else
            {
                this.Dispatcher.BeginInvoke(new ItemEventHandler<LiveStream>(this.VideoStreamHandler_LiveStreamVideoAvailabilityChanged), sender, e);
            }
        }
    }
}
