/*
 * Keeps a source call and a target call picked from the call handler's current call list, and
 * exposes them to a WPF view. It also binds their video streams to display controls and handles
 * transfer, accept or hang-up, mute, context menus and a snapshot save. PageOpening subscribes to
 * call-list messages and the image memory event. Each message is moved onto the dispatcher thread,
 * where UpdateSourceCallAndTargetCall picks both slots. The slot setters then push streams into
 * the controls and raise change notifications. PageClosing stops the save timer every time but
 * drops the message and image-memory subscriptions only on shutdown.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Miscellaneous;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Handler.ImageMemoryHandler;
using Tallavel.Access.DomainLogic.Handler.StreamHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.VideoReceiverModule.Controls;
using Tallavel.Access.VideoReceiverModule.DomainLogic;
using Timer = System.Timers.Timer;

namespace Tallavel.Access.ClientShared.ViewModels.ActiveCallArea
{
    public class ActiveCallAreaViewModel : NotificationLoggingBase
    {
        #region Fields

        /// <summary>
        /// One-shot block after a save; while it runs IsImageMemoryEnabled is false.
        /// System.Timers.Timer takes AppConstants.ImageMemoryTime as milliseconds.
        /// </summary>
        private readonly Timer blockSnapShotTimer_ = new Timer(AppConstants.ImageMemoryTime);
        private readonly IContextMenuFactory contextMenuFactory_;
        private readonly IImageMemoryHandler imageMemoryHandler_;
        private readonly IMessageManager messageManager_;
        private CallViewModel sourceCall_;
        private CallViewModel targetCall_;
        private VideoDisplayControl videoDisplayControl_;
        private VideoDisplayControl targetVideoDisplayControl_;
        private ActiveCallSelectionType selectedCallType_;
        /// <summary>
        /// -1 means not measured yet. It stays -1 while there is no branding path, so the getter
        /// tries again on each read.
        /// </summary>
        private int originalImageWidth_ = -1;
        private int originalImageHeight_ = -1;
        private int callRenderVolume_;
        /// <summary>
        /// Set by a save and cleared only when the image memory handler reports a created image, so
        /// a second save waits for the first one to finish.
        /// </summary>
        private bool isImageMemoryBlocked_;

        #endregion

        /// <summary>
        /// All three handlers are fetched from the session container once, here, and kept for the
        /// life of the view model.
        /// </summary>
        protected ActiveCallAreaViewModel(ILogger logger, AppCommons appCommons, SessionData sessionData, SharedData sharedData, Dispatcher dispatcher, IMessageManager messageManager, ISessionContainer sessionContainer, IContextMenuFactory contextMenuFactory) : base(logger)
        {
            AppCommons = appCommons;
            SessionData = sessionData;
            SharedData = sharedData;
            Dispatcher = dispatcher;
            imageMemoryHandler_ = sessionContainer.GetImageMemoryHandler();
            CallHandler = sessionContainer.GetCallHandler();
            StreamHandler = sessionContainer.GetStreamHandler();
            contextMenuFactory_ = contextMenuFactory;
            messageManager_ = messageManager;

            CallSelectedCommand = new SmartRelayCommand<CallViewModel>(ExecuteCallSelectedCommand);
            DoubleClickCommand = new SmartRelayCommand<CallViewModel>(ExecuteDoubleClickCommand);
            ContextActionsOpeningCommand = new SmartRelayCommand<CallViewModel>(ExecuteContextActionsOpeningCommand);
            // A transfer needs both slots filled; each call-list message makes WPF ask again, so the buttons follow the slots.
            ForwardingCommand = new SmartRelayCommand(ExecuteForwardingCommand, () => sourceCall_ != null && targetCall_ != null);
            SaveCommand = new SmartRelayCommand(ExecuteSaveCommand);
            MuteCallCommand = new SmartRelayCommand<CallViewModel>(ExecuteMuteCallCommand);

            // AutoReset false makes the timer fire a single Elapsed per Start, after which Enabled
            // is false again and saving can reopen.
            blockSnapShotTimer_.AutoReset = false;
        }

        #region Events

        /// <summary>
        /// Raised only when a removal leaves no active calls; see CallListChanged's use in the
        /// message handler.
        /// </summary>
        public event EventHandler CallListChanged;
        /// <summary>
        /// Raised on every PageClosing, whether or not the app is shutting down.
        /// </summary>
        public event EventHandler ViewModelClosing;

        #endregion

        #region Public properties

        public ObservableCollection<DynamicContextMenuItem<CallViewModel>> ContextActions { get; } =
            new ObservableCollection<DynamicContextMenuItem<CallViewModel>>();

        public ICommand CallSelectedCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand ForwardingCommand { get; }
        public ICommand DoubleClickCommand { get; }
        public ICommand LostFocusCommand { get; }
        public ICommand MuteCallCommand { get;  }
        public ICommand ContextActionsOpeningCommand { get; }

        public string BrandingImagePath => AppCommons.BrandingUri;

        public int OriginalImageWidth
        {
            // Loads the branding image synchronously once and caches its pixel width. For example,
            // a 320×80 image is decoded on the first read and 320 is returned from the field
            // afterwards.
            get
            {
                if (originalImageWidth_ >= 0)
                    return originalImageWidth_;

                if (string.IsNullOrEmpty(BrandingImagePath))
                    return originalImageWidth_;

                var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri(BrandingImagePath);
                // OnLoad decodes the whole image during EndInit, so PixelWidth is ready on the
                // next line.
                bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                originalImageWidth_ = bitmapImage.PixelWidth;

                return originalImageWidth_;
            }
        }


        public int OriginalImageHeight
        {
            // Same caching as OriginalImageWidth, but this getter loads the image again on its own
            // to read the height.
            get
            {
                if (originalImageHeight_ >= 0)
                    return originalImageHeight_;

                if (string.IsNullOrEmpty(BrandingImagePath))
                    return originalImageHeight_;

                var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri(BrandingImagePath);
                bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                originalImageHeight_ = bitmapImage.PixelHeight;

                return originalImageHeight_;
            }
        }

        public virtual CallViewModel SourceCall
        {
            get => sourceCall_;
            // BeforeSourceCallUpdate gets the previous and next call so the video control can be
            // switched. The bindings that depend on the slot are refreshed afterwards.
            set
            {
                SetProperty(ref sourceCall_, value, BeforeSourceCallUpdate,
                    model =>
                    {
                        UpdateProperties();
                    }, nameof(SourceCall));
            }
        }

        public virtual CallViewModel TargetCall
        {
            get => targetCall_;
            set
            {
                // Unlike SourceCall, there is no pre-change hook here; the target's video is bound
                // only through TargetVideoControlUpdateRequested.
                SetProperty(ref targetCall_, value, null, model =>
                {
                    UpdateProperties();
                }, nameof(TargetCall));
            }
        }

        public ActiveCallSelectionType SelectedCallType
        {
            get => selectedCallType_;
            // SoundVolume follows the selected slot's call volume. If that slot is empty or NoCall
            // is chosen, it falls back to the render volume from the telephony settings.
            set => SetProperty(ref selectedCallType_, value, null, x =>
            {
                switch (x)
                {
                    case ActiveCallSelectionType.SourceCall when sourceCall_ != null:
                        SoundVolume = sourceCall_.CallVolume;
                        break;
                    case ActiveCallSelectionType.TargetCall when targetCall_ != null:
                        SoundVolume = targetCall_.CallVolume;
                        break;
                    default:
                        SoundVolume = SharedData.TelephonySettings.RenderVolume;
                        break;
                }
            }, nameof(SelectedCallType));
        }

        /// <summary>
        /// A missing source call also gives OutgoingOrNoCall, because null is not equal to
        /// CallType.Incoming.
        /// </summary>
        public virtual ActiveCallType ActiveCallType =>
            SourceCall?.CallType != CallType.Incoming ? ActiveCallType.OutgoingOrNoCall : ActiveCallType.Incoming;

        public virtual bool IsVideoCall => SourceCall != null && SourceCall.IsVideoDisplayAvailable;

        public bool SourceCallRequested =>
            SourceCall != null && SourceCall.State == CallViewModelState.Requested;

        public bool TargetCallRequested =>
            TargetCall != null && TargetCall.State == CallViewModelState.Requested;

        public VideoDisplayControl VideoDisplayControl
        {
            get => videoDisplayControl_;
            set => SetProperty(ref videoDisplayControl_, value, VideoDisplayControlUpdateRequested,
                nameof(VideoDisplayControl));
        }

        public virtual bool IsTargetCallVideoCall => TargetCall != null && TargetCall.IsVideoDisplayAvailable;

        public VideoDisplayControl TargetVideoDisplayControl
        {
            get => targetVideoDisplayControl_;
            set => SetProperty(ref targetVideoDisplayControl_, value, TargetVideoControlUpdateRequested,
                nameof(TargetVideoDisplayControl));
        }

        public bool SourceCallActive =>
            SourceCall != null && SourceCall.State == CallViewModelState.InCall;

        public bool TargetCallActive =>
            TargetCall != null && TargetCall.State == CallViewModelState.InCall;

        public bool IsSipCall => !SessionData.IsCtiClient;

        /// <summary>
        /// All five conditions must hold: no running block timer, the feature enabled in the
        /// session, no save still pending, and a source call that is a video source.
        /// </summary>
        public bool IsImageMemoryEnabled =>
            !blockSnapShotTimer_.Enabled && SessionData.ImageMemoryEnabled && !isImageMemoryBlocked_ && sourceCall_ != null &&
            sourceCall_.IsVideoSource;

        /// <summary>
        /// The split view appears only in Management mode and only while the call list holds at
        /// least one call.
        /// </summary>
        public bool ShowSplitView =>
            CallHandler.CurrentCallList.Any() && CallHandler.OperationMode == OperationMode.Management;

        public int SoundVolume
        {
            get => callRenderVolume_;
            set => SetProperty(ref callRenderVolume_, value, nameof(SoundVolume));
        }

        public bool IsSoundControlAvailable
        {
            // CTI clients never get sound control. SIP clients need telephony devices enabled and
            // both a capture and a render device set.
            get
            {
                if (SessionData.IsCtiClient)
                    return false;

                if (!SharedData.TelephonySettings.EnableTelephonyDevices)
                    return false;

                return SharedData.TelephonySettings.CaptureDevice != null 
                       && SharedData.TelephonySettings.RenderDevice != null;
            }
        }

        public bool IsSaveVideoContentAvailable
        {
            get
            {
                if (SourceCall != null && SourceCall.IsVideoSource)
                    return true;

                return false;
            }
        }

        #endregion

        #region Protected properties

        protected Dispatcher Dispatcher { get; }
        protected ICallHandler CallHandler { get; }
        protected IStreamHandler StreamHandler { get; }
        protected AppCommons AppCommons { get; }
        protected SharedData SharedData { get; }
        protected SessionData SessionData { get; }
        protected bool DisplayStoryCalls { get; set; }

        #endregion

        #region Public Interface

        /// <summary>
        /// Hooks the timer, the call-list messages and the image memory event, then publishes the
        /// session-level flags that call updates do not refresh.
        /// </summary>
        public virtual void PageOpening()
        {
            blockSnapShotTimer_.Elapsed += BlockSnapShotTimer__Elapsed;

            messageManager_?.Subscribe<CallHandlerCallListUpdatedMessage>(this, CallHandlerCallListUpdatedMessageReceived);

            if (imageMemoryHandler_ != null)
            {
                imageMemoryHandler_.ImageMemoryCreated += ImageMemoryHandler__ImageMemoryCreated;
            }

            OnPropertyChanged(nameof(IsSipCall));
            OnPropertyChanged(nameof(IsSoundControlAvailable));
            OnPropertyChanged(nameof(IsImageMemoryEnabled));

            UpdateProperties();
        }

        /// <summary>
        /// With isShutDown false, the message and image memory subscriptions stay in place, so the
        /// slots keep following the call list while the page is closed.
        /// </summary>
        public virtual void PageClosing(bool isShutDown = false)
        {
            blockSnapShotTimer_.Stop();
            blockSnapShotTimer_.Elapsed -= BlockSnapShotTimer__Elapsed;

            ViewModelClosing?.Invoke(this, EventArgs.Empty);

            if (!isShutDown)
                return;

            messageManager_?.Unsubscribe<CallHandlerCallListUpdatedMessage>(this);

            if (imageMemoryHandler_ != null)
            {
                imageMemoryHandler_.ImageMemoryCreated -= ImageMemoryHandler__ImageMemoryCreated;
            }
        }

        #endregion

        #region Non public methods
        /// <summary>
        /// Raises change notifications for every property derived from the two slots. Overrides can
        /// add their own, since this runs after each slot change and each call-list message.
        /// </summary>
        protected virtual void UpdateProperties()
        {
            OnPropertyChanged(nameof(SourceCall));
            OnPropertyChanged(nameof(TargetCall));
            OnPropertyChanged(nameof(SourceCallActive));
            OnPropertyChanged(nameof(IsImageMemoryEnabled));
            OnPropertyChanged(nameof(TargetCallActive));
            OnPropertyChanged(nameof(SourceCallRequested));
            OnPropertyChanged(nameof(TargetCallRequested));
            OnPropertyChanged(nameof(IsVideoCall));
            OnPropertyChanged(nameof(ShowSplitView));
            OnPropertyChanged(nameof(TargetVideoDisplayControl));
            OnPropertyChanged(nameof(IsTargetCallVideoCall));
            OnPropertyChanged(nameof(IsSaveVideoContentAvailable));
        }

        /// <summary>
        /// Covers three cases when the view swaps its display control. A newly attached control
        /// gets the source call's stream, or none. A detached control is cleared. A control
        /// replaced by a different one is cleared before the new one gets the stream. Setting the
        /// same control again changes nothing.
        /// </summary>
        protected virtual void VideoDisplayControlUpdateRequested(VideoDisplayControl current,
            VideoDisplayControl next)
        {
            UpdateProperties();
            if (current == null && next != null)
            {
                if (SourceCall != null && SourceCall.IsVideoDisplayAvailable)
                {
                    var source = StreamHandler.GetVideoSourceForStream(SourceCall.VideoSourceEntity);
                    // If no stream can be found for the entity, the control keeps whatever source
                    // it had.
                    if (source.IsSuccess)
                    {
                        next.VideoSource = source.Value;
                    }
                }
                else
                {
                    next.VideoSource = null;
                }
            }
            else if (current != null && next == null)
            {
                current.VideoSource = null;
            }
            else if (current != null && !Equals(current, next))
            {
                current.VideoSource = null;
                if (SourceCall != null && SourceCall.IsVideoDisplayAvailable)
                {
                    var source = StreamHandler.GetVideoSourceForStream(SourceCall.VideoSourceEntity);
                    if (source.IsSuccess)
                    {
                        next.VideoSource = source.Value;
                    }
                }
            }
        }

        /// <summary>
        /// In Management mode the source is the first forwarding source that is not an unattended
        /// source. The target is the first other call that is requested, in call, on hold, or in
        /// the Incoming state without IsIncoming. In any other mode only the source is chosen and
        /// the target becomes null.
        /// </summary>
        protected virtual void UpdateSourceCallAndTargetCall()
        {
            CallViewModel source = null;
            CallViewModel target = null;

            if (CallHandler.OperationMode == OperationMode.Management)
            {
                source = CallHandler.CurrentCallList.FirstOrDefault(x => x.IsForwardSource && !x.IsUnattendedSource);
                target = CallHandler.CurrentCallList.FirstOrDefault(x => !x.IsForwardSource && (x.State == CallViewModelState.Requested || x.State == CallViewModelState.InCall ||
                                                                                                x.State == CallViewModelState.Hold ||
                                                                                                (x.State == CallViewModelState.Incoming && !x.IsIncoming)));
            }
            else
            {
                // An active call wins. Otherwise the oldest genuinely incoming call wins, and
                // failing that the oldest call in the Incoming state. For example, with incoming
                // calls stamped t=1 and t=2 and nothing active, the t=1 call becomes the source.
                source = CallHandler.CurrentCallList.FirstOrDefault(x =>
                    x.State == CallViewModelState.Requested || x.State == CallViewModelState.InCall ||
                    x.State == CallViewModelState.Reconnecting);

                if (source == null)
                {
                    source = CallHandler.CurrentCallList.Where(x => x.State == CallViewModelState.Incoming && x.IsIncoming && x.CallType == CallType.Incoming).OrderBy(x => x.TimeStamp)
                        .FirstOrDefault();

                    if (source == null)
                    {
                        source = CallHandler.CurrentCallList.Where(x => x.State == CallViewModelState.Incoming)
                            .OrderBy(x => x.TimeStamp).FirstOrDefault();
                    }
                }
            }

            // Selection moves only when a slot goes from empty to filled, so replacing an existing
            // call leaves the user's choice alone. If both slots fill in the same pass, the target
            // wins because it is handled last.
            var selectNewSourceCallViewModel = SourceCall == null;
            SourceCall = source;
            if (selectNewSourceCallViewModel && SourceCall != null)
            {
                SelectedCallType = ActiveCallSelectionType.SourceCall;
                CallHandler.SelectedCall = SourceCall;
            }

            var selectNewTargetCallViewModel = TargetCall == null;
            TargetCall = target;
            if (selectNewTargetCallViewModel && TargetCall != null)
            {
                SelectedCallType = ActiveCallSelectionType.TargetCall;
                CallHandler.SelectedCall = TargetCall;
            }

            // With both slots empty, SoundVolume falls back to the render volume through the
            // SelectedCallType setter.
            if (SourceCall == null && TargetCall == null)
            {
                SelectedCallType = ActiveCallSelectionType.NoCall;
            }
        }

        /// <summary>
        /// CTI clients cannot transfer. An unattended transfer re-picks both slots at once. A
        /// regular transfer leaves that to the call-list messages that follow.
        /// </summary>
        protected virtual void ExecuteForwardingCommand()
        {
            if (SessionData.IsCtiClient)
                return;

            if (CallHandler.CanUnattendedCallTransfer(sourceCall_, targetCall_))
            {
                CallHandler.UnattendedCallTransfer(sourceCall_, targetCall_);
                UpdateSourceCallAndTargetCall();
            }
            else
            {
                CallHandler.TransferCall(sourceCall_, targetCall_);
            }
        }

        /// <summary>
        /// Works like VideoDisplayControlUpdateRequested, but for the target slot. On first attach,
        /// a target that only receives video shows the stream of SessionData.PortersDeskCamera.
        /// When the control is replaced, only a target that is a video source gets a stream.
        /// </summary>
        private void TargetVideoControlUpdateRequested(VideoDisplayControl current,
            VideoDisplayControl next)
        {
            UpdateProperties();
            if (current == null && next != null)
            {
                if (TargetCall != null && (TargetCall.IsVideoSource || TargetCall.IsVideoSink))
                {
                    var source =
                        StreamHandler.GetVideoSourceForStream(TargetCall.IsVideoSource
                            ? TargetCall.VideoSourceEntity
                            : SessionData.PortersDeskCamera);
                    if (source.IsSuccess)
                    {
                        next.VideoSource = source.Value;
                    }
                }
                else
                {
                    next.VideoSource = null;
                }
            }
            else if (current != null && next == null)
            {
                current.VideoSource = null;
            }
            else if (current != null && !Equals(current, next))
            {
                current.VideoSource = null;
                if (TargetCall != null && TargetCall.IsVideoSource)
                {
                    var source = StreamHandler.GetVideoSourceForStream(TargetCall.VideoSourceEntity);
                    if (source.IsSuccess)
                    {
                        next.VideoSource = source.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Call-list messages can arrive on any thread. Off the UI thread the handler posts itself
        /// back through BeginInvoke, so the slots and bindings are only touched on the dispatcher
        /// thread.
        /// </summary>
        private void CallHandlerCallListUpdatedMessageReceived(CallHandlerCallListUpdatedMessage message)
        {
            if (Dispatcher.CheckAccess())
            {
                Logger.Debug("CallListUpdatedMessage '{0}' received", message.CallListUpdate);
                UpdateSourceCallAndTargetCall();
                UpdateProperties();
                CommandManager.InvalidateRequerySuggested();

                // Listeners hear about the list only when a removal leaves zero active calls, not
                // on every change.
                if (message.CallListUpdate == CallListUpdate.Removed && message.ActiveCallCount == 0)
                {
                    CallListChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new Action<CallHandlerCallListUpdatedMessage>(CallHandlerCallListUpdatedMessageReceived), message);
            }
        }

        /// <summary>
        /// Clears only the pending-save block; IsImageMemoryEnabled stays false until the block
        /// timer has also elapsed.
        /// </summary>
        private void ImageMemoryHandler__ImageMemoryCreated(object sender, EventArgs e)
        {
            isImageMemoryBlocked_ = false;
            OnPropertyChanged(nameof(IsImageMemoryEnabled));
        }

        /// <summary>
        /// Any call other than the current target counts as the source selection. Clicking a held
        /// call also asks the call handler to swap the source and target calls.
        /// </summary>
        private void ExecuteCallSelectedCommand(CallViewModel callViewModel)
        {
            if (callViewModel == null)
                return;

            CallHandler.SelectedCall = callViewModel;

            var selectedCallType = ActiveCallSelectionType.SourceCall;

            if (TargetCall != null && Equals(TargetCall, callViewModel))
            {
                selectedCallType = ActiveCallSelectionType.TargetCall;
            }

            SelectedCallType = selectedCallType;

            if (callViewModel.State == CallViewModelState.Hold)
            {
                CallHandler.SwapCalls(SourceCall, TargetCall);
            }
        }

        /// <summary>
        /// Double-clicking a requested or connected call hangs it up. An incoming call is accepted
        /// when the handler allows it. Idle, held and reconnecting calls are ignored, and a state
        /// outside these throws ArgumentOutOfRangeException.
        /// </summary>
        private void ExecuteDoubleClickCommand(CallViewModel callViewModel)
        {
            if (SessionData.IsCtiClient)
                return;

            if (callViewModel == null)
                return;

            switch (callViewModel.State)
            {
                case CallViewModelState.Requested:
                    CallHandler.HangUpCall(callViewModel);
                    break;
                case CallViewModelState.Incoming:
                    if (!CallHandler.CanAcceptCall(callViewModel))
                        break;

                    CallHandler.AcceptCall(callViewModel);
                    break;
                case CallViewModelState.InCall:
                    CallHandler.HangUpCall(callViewModel);
                    break;
                case CallViewModelState.Idle:
                case CallViewModelState.Hold:
                case CallViewModelState.Reconnecting:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The list is cleared first, so a menu opened on nothing, or on another call, never shows
        /// the previous call's actions.
        /// </summary>
        private void ExecuteContextActionsOpeningCommand(CallViewModel callViewModel)
        {
            ContextActions.Clear();

            if (callViewModel == null)
                return;

            var actions = contextMenuFactory_.CreateContextMenu(callViewModel);

            foreach (var action in actions)
            {
                ContextActions.Add(action);
            }
        }

        /// <summary>
        /// The block flag is raised and announced before the trigger, so the save control is off
        /// while the handler works. The timer then keeps it off for ImageMemoryTime milliseconds.
        /// Saving reopens only when both the ImageMemoryCreated event has arrived and the timer has
        /// elapsed.
        /// </summary>
        private void ExecuteSaveCommand()
        {
            if (!IsImageMemoryEnabled)
                return;

            isImageMemoryBlocked_ = true;
            OnPropertyChanged(nameof(IsImageMemoryEnabled));

            imageMemoryHandler_.TriggerImageMemory(sourceCall_.VideoSourceEntity);

            blockSnapShotTimer_.Start();
            OnPropertyChanged(nameof(IsImageMemoryEnabled));
        }

        /// <summary>
        /// Runs before the source slot changes. Clearing the slot stops any pending save block. For
        /// a new video source, the display control gets its stream here rather than waiting for a
        /// control swap. A non-video source leaves the control as it is.
        /// </summary>
        private void BeforeSourceCallUpdate(CallViewModel previous, CallViewModel next)
        {
            if (next == null)
            {
                blockSnapShotTimer_.Stop();
            }
            else
            {
                if (next.IsVideoSource)
                {
                    var result = StreamHandler.GetVideoSourceForStream(next.VideoSourceEntity);
                    if (result.IsFailure)
                        return;

                    if (VideoDisplayControl != null)
                    {
                        // A control with a stream of the same Id is left untouched. A different
                        // stream is removed first, so the control lets go of the old stream before
                        // the new one is set.
                        if (VideoDisplayControl.VideoSource == null)
                        {
                            VideoDisplayControl.VideoSource = result.Value;
                        }
                        else if (VideoDisplayControl.VideoSource.Id != result.Value.Id)
                        {
                            VideoDisplayControl.VideoSource = null;
                            VideoDisplayControl.VideoSource = result.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the mute state: the call's current IsMuted value decides whether the handler
        /// mutes or unmutes it.
        /// </summary>
        private void ExecuteMuteCallCommand(CallViewModel callViewModel)
        {
            Logger.Debug("Executing mute/unmute command on [{0}]", callViewModel);

            if (callViewModel.IsMuted)
            {
                CallHandler.UnMuteCall(callViewModel);
            }
            else
            {
                CallHandler.MuteCall(callViewModel);
            }
        }

        /// <summary>
        /// Runs on the timer's thread once the one-shot interval ends. It only prompts bindings to
        /// reread IsImageMemoryEnabled, which no longer sees the timer as enabled.
        /// </summary>
        private void BlockSnapShotTimer__Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            OnPropertyChanged(nameof(IsImageMemoryEnabled));
        }
        #endregion
    }
}
