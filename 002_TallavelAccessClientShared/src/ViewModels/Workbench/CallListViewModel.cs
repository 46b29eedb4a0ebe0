/*
 * Keeps a list of calls in sync with a call handler and wires each call's video display control to
 * a stream source. PageOpening subscribes to stream-list changes and to call-list update messages,
 * and PageClosing removes both; the two calls have to be paired, or the handlers stay attached to
 * the stream handler and message manager. When a call is added, a weak handler watches its image
 * control, a vCard lookup fills in the picture and the video-reception flag, and AssignVideoSource
 * picks the stream entity and sets the control's source on the dispatcher thread. Double-click
 * acts on the handler's selected call according to its state, and the context menu is rebuilt from
 * the factory each time it opens.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.Annotations;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Handler.StreamHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.ClientShared.Miscellaneous;

namespace Tallavel.Access.ClientShared.ViewModels.Workbench
{
    /// <summary>
    /// Subclasses can set DroppedCommand through its protected setter and can override CallList and
    /// PageOpening.
    /// </summary>
    public abstract class CallListViewModel : NotificationLoggingBase
    {
        #region fields

        private readonly IVCardHandler vCardHandler_;
        private readonly IStreamHandler streamHandler_;
        private readonly IContextMenuFactory contextMenuFactory_;
        private readonly IMessageManager messageManager_;

        /// <summary>
        /// Local copy of the selection; the setter also writes it to CallHandler.SelectedCall,
        /// which is the value ExecuteDoubleClickCommand reads.
        /// </summary>
        private CallViewModel selectedCallViewModel_;
        private bool dropIsAllowed_;

        #endregion

        #region constructors and destructors

        protected CallListViewModel(
            ILogger logger,
            AppCommons appCommons,
            Dispatcher dispatcher,
            IMessageManager messageManager,
            ISessionContainer sessionContainer,
            IContextMenuFactory contextMenuFactory) : base(logger)
        {
            // The handlers are resolved once, so this view model keeps using the instances the
            // session container returned at construction.
            CallHandler = sessionContainer.GetCallHandler();
            vCardHandler_ = sessionContainer.GetVCardHandler();
            streamHandler_ = sessionContainer.GetStreamHandler();
            contextMenuFactory_ = contextMenuFactory;
            Dispatcher = dispatcher;
            AppCommons = appCommons;
            messageManager_ = messageManager;

            DoubleClickCommand = new SmartRelayCommand(ExecuteDoubleClickCommand);
            ContextActionsOpeningCommand = new SmartRelayCommand<CallViewModel>(ExecuteContextActionsOpeningCommand);
        }

        #endregion

        #region commands

        public ICommand DoubleClickCommand { get; }

        /// <summary>
        /// No value is assigned here; a subclass supplies it through the protected setter.
        /// </summary>
        public ICommand DroppedCommand { get; protected set; }

        public ICommand ContextActionsOpeningCommand { get; }

        public ICommand GotFocusCommand { get; }

        #endregion

        #region collection of commands
        /// <summary>
        /// Cleared and refilled on every context-menu opening, so it holds only the items for the
        /// call the menu was last opened on.
        /// </summary>
        public ObservableCollection<DynamicContextMenuItem<CallViewModel>> ContextActions { get; }  = new ObservableCollection<DynamicContextMenuItem<CallViewModel>>();

        #endregion

        #region properties

        /// <summary>
        /// Returns the handler's live collection without copying it, which is why update messages
        /// raise PropertyChanged for CallList by hand.
        /// </summary>
        public virtual ObservableCollection<CallViewModel> CallList => CallHandler.CurrentCallList;

        public CallViewModel SelectedCallViewModel
        {
            get => selectedCallViewModel_;
            set
            {
                selectedCallViewModel_ = value;
                // Writing through keeps the handler's selection and this view model's selection
                // the same call, so double-click acts on what the UI shows as selected.
                CallHandler.SelectedCall = value;
                OnPropertyChanged(nameof(SelectedCallViewModel));
            }
        }

        public bool DropIsAllowed
        {
            get => dropIsAllowed_;
            set
            {
                dropIsAllowed_ = value;
                OnPropertyChanged(nameof(DropIsAllowed));
            }
        }

        protected Dispatcher Dispatcher { get; }
        protected AppCommons AppCommons { get; }
        protected ICallHandler CallHandler { get; }

        #endregion

        public virtual void PageOpening()
        {
            if (streamHandler_ != null)
            {
                streamHandler_.StreamListChanged += StreamHandler__StreamListChanged;
            }
            // The subscription is keyed on this instance, which lets Unsubscribe<T>(this) in
            // PageClosing find and remove it.
            messageManager_?.Subscribe<CallHandlerCallListUpdatedMessage>(this, CallHandlerCallListUpdatedMessageReceived);
        }

        public void PageClosing()
        {
            if (streamHandler_ != null)
            {
                streamHandler_.StreamListChanged -= StreamHandler__StreamListChanged;
            }
            messageManager_?.Unsubscribe<CallHandlerCallListUpdatedMessage>(this);
        }

        /// <summary>
        /// Runs once per call-list change reported by the call handler and dispatches on the kind
        /// of change; any other enum value throws.
        /// </summary>
        private void CallHandlerCallListUpdatedMessageReceived(CallHandlerCallListUpdatedMessage message)
        {
            var updatedCallViewModel = message.CallViewModel;
            switch (message.CallListUpdate)
            {
                case CallListUpdate.Added:
                    Logger.Debug("Handling added call [{0}]", updatedCallViewModel);
                    // The weak subscription keeps the call view model from holding this list view
                    // model alive through the event.
                    WeakEventManager<CallViewModel, EventArgs>.AddHandler(updatedCallViewModel, nameof(CallViewModel.ImageControlChanged), CallViewModel_ImageControlChanged);

                    // trigger video attach here
                    if (updatedCallViewModel.VideoDisplayControl != null)
                    {
                        // A control that already exists when the call arrives may never raise
                        // ImageControlChanged, so the handler is invoked directly to attach video
                        // now.
                        CallViewModel_ImageControlChanged(updatedCallViewModel, EventArgs.Empty);
                    }

                    // On a failed lookup the call's Image and reception flag are left untouched,
                    // not overwritten with the reset out values.
                    var foundVCard = TryResolveVCard(updatedCallViewModel, out var supportsPortersVideo, out var foundImage);
                    if (foundVCard)
                    {
                        updatedCallViewModel.Image = foundImage;
                        updatedCallViewModel.PortersExtension.IsPortersVideoReceptionSupported = supportsPortersVideo;
                    }
                    break;
                case CallListUpdate.Removed:
                    Logger.Debug("Handling removed call [{0}]", updatedCallViewModel);
                    WeakEventManager<CallViewModel, EventArgs>.RemoveHandler(updatedCallViewModel, nameof(CallViewModel.ImageControlChanged), CallViewModel_ImageControlChanged);
                    break;
                case CallListUpdate.Updated:
                    Logger.Debug("Handling updated call [{0}]", updatedCallViewModel);
                    // Updates only reattach video when the call reports video changes; other
                    // updates just refresh the bindings below.
                    if (updatedCallViewModel.HasVideoUpdates)
                    {
                        CallViewModel_ImageControlChanged(updatedCallViewModel, EventArgs.Empty);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // trigger UI updates
            OnPropertyChanged(nameof(CallList));
            // Both notifications are raised even when the references are unchanged, so bindings
            // reread the list and the selection.
            OnPropertyChanged(nameof(SelectedCallViewModel));
        }

        /// <summary>
        /// Ignores senders that are not call view models, calls without a control, and calls with
        /// an empty VideoSourceEntity; this check runs before AssignVideoSource swaps in the camera
        /// entity for sinks, so a sink with an empty VideoSourceEntity is skipped here.
        /// </summary>
        private void CallViewModel_ImageControlChanged(object sender, EventArgs e)
        {
            if (!(sender is CallViewModel targetCallViewModel))
            {
                return;
            }

            if (targetCallViewModel.VideoDisplayControl == null || string.IsNullOrEmpty(targetCallViewModel.VideoSourceEntity))
            {
                return;
            }

            Logger.Trace("VideoDisplayControl property of CVM [{0}] has changed.", targetCallViewModel);
            if (Dispatcher.CheckAccess())
            {
                AssignVideoSource(targetCallViewModel);
            }
            else
            {
                // InvokeAsync only queues the work, so the control may change before it runs;
                // AssignVideoSource therefore checks the control again.
                Dispatcher.InvokeAsync(() => AssignVideoSource(targetCallViewModel));
            }
        }

        /// <summary>
        /// Wraps the vCard handler's result into a bool for the Added branch.
        /// </summary>
        private bool TryResolveVCard(CallViewModel addedItem, out bool supportsPortersVideo, out byte[] image)
        {
            var result = vCardHandler_.ResolveNumber(addedItem.CleanPhoneNumber, out supportsPortersVideo, out image);
            if (result.IsFailure)
            {
                // The out values are reset on failure, so callers see no partial data from a
                // failed lookup.
                image = null;
                supportsPortersVideo = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Chooses the stream entity: video sinks use the camera entity id instead of
        /// VideoSourceEntity, e.g. a sink with source "A" and camera "B" requests stream "B". It
        /// returns early when the entity is empty or no control exists.
        /// </summary>
        private void AssignVideoSource(CallViewModel targetCallViewModel)
        {
            var videoEntity = targetCallViewModel.VideoSourceEntity;

            if (targetCallViewModel.IsVideoSink)
            {
                videoEntity = targetCallViewModel.PortersExtension.PortersCameraEntityId;
            }

            if(string.IsNullOrEmpty(videoEntity))
            {
                return;
            }

            if (targetCallViewModel.VideoDisplayControl == null)
            {
                Logger.Debug("Unable to assign video stream to CVM [{0}], the image control is still empty.", targetCallViewModel);
                return;
            }

            Logger.Debug("Requesting video stream [{0}] for video control [{1}]", videoEntity, targetCallViewModel.VideoDisplayControl.Id);
            var getVideoResult = streamHandler_.GetVideoSourceForStream(videoEntity);
            // A missing stream is only logged; StreamListChanged calls this method again when a
            // matching stream becomes available.
            if (!getVideoResult.IsSuccess)
            {
                Logger.Info("No stream found for entity [{0}]", videoEntity);
                return;
            }

            // Reference comparison means the control is assigned only when a different source
            // object comes back, so repeated updates for the same stream leave it unchanged.
            if (!ReferenceEquals(targetCallViewModel.VideoDisplayControl.VideoSource, getVideoResult.Value))
            {
                Logger.Trace("Assigning VideoSource [{0}] to CVM [{1}]", getVideoResult.Value.Id, targetCallViewModel);
                targetCallViewModel.VideoDisplayControl.VideoSource = getVideoResult.Value;
            }
            else
            {
                Logger.Trace("Same VideoSource already assigned.");
            }
        }

        private void ExecuteContextActionsOpeningCommand(CallViewModel callViewModel)
        {
            Logger.Trace("Opening context menu");
            // Clearing happens before the null check, so opening the menu with no call under it
            // leaves the menu empty instead of showing stale items.
            ContextActions.Clear();
            if (callViewModel == null)
            {
                return;
            }

            var menuItems = contextMenuFactory_.CreateContextMenu(callViewModel);
            foreach (var menuItem in menuItems)
            {
                ContextActions.Add(menuItem);
            }
        }

        /// <summary>
        /// Works on CallHandler.SelectedCall, the value the SelectedCallViewModel setter writes.
        /// </summary>
        private void ExecuteDoubleClickCommand()
        {
            var selectedCall = CallHandler.SelectedCall;
            if (selectedCall == null)
            {
                return;
            }

            // Initiated, Running and PlainNotification calls are hung up, Incoming calls are
            // accepted only if CanAcceptCall allows it, and Ended and Undefined do nothing.
            switch (selectedCall.State)
            {
                case CallViewModelState.Initiated:
                    CallHandler.HangUpCall(selectedCall);
                    break;
                case CallViewModelState.Incoming:
                    if (CallHandler.CanAcceptCall(selectedCall))
                    {
                        CallHandler.AcceptCall(selectedCall);
                    }
                    break;
                case CallViewModelState.Running:
                    CallHandler.HangUpCall(selectedCall);
                    break;
                case CallViewModelState.PlainNotification:
                    CallHandler.HangUpCall(selectedCall);
                    break;
                case CallViewModelState.Ended:
                    break;
                case CallViewModelState.Undefined:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #region eventhandling

        /// <summary>
        /// Reacts to stream availability changes by attaching or detaching sources on the matching
        /// calls.
        /// </summary>
        private void StreamHandler__StreamListChanged(object sender, StreamListChangedEventArgs e)
        {
            if(e.Change == StreamListChange.StreamUnavailable) return; //there is no need to update anything, if one video source goes down
            
            Logger.Info("StreamListChanged event received");
            if (Dispatcher.CheckAccess())
            {
                if (e.Change == StreamListChange.StreamAvailable)
                {
                    // Only calls with no current source whose own entity or camera entity matches
                    // the new stream are assigned; calls that already have a source are left
                    // alone.
                    foreach (var callViewModel in CallList.Where(x => x.VideoDisplayControl?.VideoSource == null && (x.VideoSourceEntity == e.VideoSourceEntity || x.PortersExtension.PortersCameraEntityId == e.VideoSourceEntity)))
                    {
                        AssignVideoSource(callViewModel);
                    }
                }
                else if (e.Change == StreamListChange.StreamRemoved)
                {
                    // Only incoming calls that currently show the removed stream, through either
                    // entity, are cleared; calls of other types keep their source.
                    foreach (var callViewModel in CallList.Where(x =>
                        x.CallType == CallType.Incoming && x.VideoDisplayControl?.VideoSource != null &&
                        (x.VideoSourceEntity == e.VideoSourceEntity ||
                         x.PortersExtension.PortersCameraEntityId == e.VideoSourceEntity)))
                    {
                        if (callViewModel.VideoDisplayControl != null)
                        {
                            //only stop sink 
                            callViewModel.VideoDisplayControl.VideoSource = null;
                        }
                    }
                }
            }
            else
            {
                // Re-posts the same handler with the same arguments to the dispatcher thread,
                // where CheckAccess succeeds and the branches above run.
                Dispatcher.BeginInvoke(new EventHandler<StreamListChangedEventArgs>(StreamHandler__StreamListChanged),sender,e);
            }
        }

        #endregion
    }
}
