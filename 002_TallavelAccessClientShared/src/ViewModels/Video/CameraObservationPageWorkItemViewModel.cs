/*
 * Drives a camera observation page that shows up to four live video streams and lets the user pick
 * a camera, save a snapshot or call the contact tied to a camera. The live video view model
 * decides which cameras are visible. Its VisibleCamerasUpdated event, and setting any of the four
 * display controls, attach stream sources from the stream handler to the display slots 0 to 3. The
 * selected camera and its slot index together drive IsSnapshotPossible. A one-shot timer blocks
 * further snapshots for a while after each save, and PageOpening and PageClosing bracket the
 * page's use of the live video view model.
 */
using System;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Miscellaneous;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler.ImageMemoryHandler;
using Tallavel.Access.DomainLogic.Handler.StreamHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.VideoReceiverModule.Controls;

namespace Tallavel.Access.ClientShared.ViewModels.Video
{
    /// <summary>
    /// A page view model whose context menu entries are built for a camera view model.
    /// </summary>
    public sealed class CameraObservationPageWorkItemViewModel : ContextMenuWorkItemPageBaseViewModel<DomainLogic.Handler.CameraHandler.CameraViewModel>
    {
        #region fields

        /// <summary>
        /// The four handlers below are fetched once from the session container in the constructor
        /// and are never replaced.
        /// </summary>
        private readonly IStreamHandler streamHandler_;
        private readonly IImageMemoryHandler imageMemoryHandler_;
        private readonly IVCardHandler vCardHandler_;
        private readonly ICallHandler callHandler_;
        private readonly DomainLogic.Handler.SharedData sharedData_;
        private readonly IContextMenuFactory contextMenuFactory_;

        /// <summary>
        /// One-shot timer that blocks snapshots after a save. IsSnapshotPossible reports false
        /// while it is enabled.
        /// </summary>
        private readonly Timer blockSnapShotTimer_ = new Timer();
        /// <summary>
        /// Loaded from the shared video settings in PageOpening. The timer interval comes from
        /// AppConstants instead, so changing this value does not change how long snapshots stay
        /// blocked.
        /// </summary>
        private int snapshotBlockTime_ = 5;

        /// <summary>
        /// Read and written directly by ExecuteChangeVideoModeCommand, which bypasses SetProperty
        /// and so raises the change notification itself.
        /// </summary>
        private VideoDisplayMode currentVideoDisplayDisplayMode_ = VideoDisplayMode.SingleVideoMode;

        /// <summary>
        /// The display slots map to indexes 0 to 3 of LiveVideoViewModel.VisibleCameras through
        /// GetVideoControlForIndex and the index passed from each setter.
        /// </summary>
        private VideoDisplayControl firstVideoDisplay_;
        private VideoDisplayControl secondVideoDisplay_;
        private VideoDisplayControl thirdVideoDisplay_;
        private VideoDisplayControl fourthVideoDisplay_;

        private ImageMemoryViewModel selectedImageMemoryViewModel_;
        private DomainLogic.Handler.CameraHandler.CameraViewModel selectedCameraViewModel_;

        /// <summary>
        /// Slot index of the selected camera within the visible camera list. It is -1 when IndexOf
        /// finds no match, and GetVideoControlForIndex then returns null.
        /// </summary>
        private int selectedCameraIndex_;

        #endregion

        #region ctor

        public CameraObservationPageWorkItemViewModel(ILogger logger, AppCommons appCommons, DomainLogic.Handler.SharedData sharedData,
            Dispatcher dispatcher, IClientSharedViewModelFactory clientSharedViewModelFactory, ISessionContainer sessionContainer, IContextMenuFactory contextMenuFactory)
            : base(logger, dispatcher)
        {
            streamHandler_ = sessionContainer.GetStreamHandler();
            imageMemoryHandler_ = sessionContainer.GetImageMemoryHandler();
            vCardHandler_ = sessionContainer.GetVCardHandler();
            callHandler_ = sessionContainer.GetCallHandler();

            contextMenuFactory_ = contextMenuFactory;
            sharedData_ = sharedData;
            // Only cameras passing the sensors-enabled filter are offered. The event subscription
            // is removed again only in PageClosing on shutdown.
            LiveVideoViewModel = clientSharedViewModelFactory.CreateLiveVideoViewModel(DomainLogic.Handler.CameraHandler.CameraListFilter.SensorsEnabledCameraFilter);
            LiveVideoViewModel.VisibleCamerasUpdated += LiveVideoViewModel_VisibleCamerasUpdated;
            // Context menu entries are produced only for the full client app type, as checked in
            // FillContextActions.
            IsContextMenuEnabled = appCommons.AppType == AppType.FullClient;

            blockSnapShotTimer_.Elapsed += BlockSnapShotTimer__Tick;
            blockSnapShotTimer_.Interval = AppConstants.ImageMemoryTime;//ms
            // With AutoReset false, the timer raises Elapsed once per Start. Enabled therefore
            // drops back to false after one interval, and the tick handler also calls Stop.
            blockSnapShotTimer_.AutoReset = false;

            ChangeVideoModeCommand = new SmartRelayCommand<VideoDisplayMode>(ExecuteChangeVideoModeCommand);
            SaveCommand = new SmartRelayCommand<object>(ExecuteSaveCommand);
            SelectCameraCommand = new SmartRelayCommand<DomainLogic.Handler.CameraHandler.CameraViewModel>(ExecuteSelectCameraCommand);
            VideoControlDoubleClickCommand = new SmartRelayCommand<DomainLogic.Handler.CameraHandler.CameraViewModel>(ExecuteVideoControlDoubleClickCommand);
        }

        #endregion

        #region properties

        public ICommand ChangeVideoModeCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand SelectCameraCommand { get; }
        public ICommand VideoControlDoubleClickCommand { get; }

        public ILiveVideoViewModel LiveVideoViewModel { get; }

        public override string DisplayName => "CameraObservationPageWorkItemViewModel";

        public int SnapshotBlockTime
        {
            get
            {
                return snapshotBlockTime_;
            }
            set
            {
                SetProperty(ref snapshotBlockTime_, value);
            }
        }

        public VideoDisplayControl FirstVideoDisplay
        {
            get
            {
                return firstVideoDisplay_;
            }
            set
            {
                var extraChanges = new Action<VideoDisplayControl>(control => OnPropertyChanged("IsSnapshotPossible"));
                // The fixed index 0 ties this control to the first visible camera. The other three
                // setters pass 1, 2 and 3.
                var callback = new Action<VideoDisplayControl, VideoDisplayControl>((previous, next) => UpdateVideoControl(previous, next, 0));
                SetProperty(ref firstVideoDisplay_, value, callback, extraChanges);
            }
        }

        public VideoDisplayControl SecondVideoDisplay
        {
            get
            {
                return secondVideoDisplay_;
            }
            set
            {
                var extraChanges = new Action<VideoDisplayControl>(control => OnPropertyChanged("IsSnapshotPossible"));
                var callback = new Action<VideoDisplayControl, VideoDisplayControl>((previous, next) => UpdateVideoControl(previous, next, 1));
                SetProperty(ref secondVideoDisplay_, value, callback, extraChanges);
            }
        }

        public VideoDisplayControl ThirdVideoDisplay
        {
            get
            {
                return thirdVideoDisplay_;
            }
            set
            {
                var extraChanges = new Action<VideoDisplayControl>(control => OnPropertyChanged("IsSnapshotPossible"));
                var callback = new Action<VideoDisplayControl, VideoDisplayControl>((previous, next) => UpdateVideoControl(previous, next, 2));
                SetProperty(ref thirdVideoDisplay_, value, callback, extraChanges);
            }
        }

        public VideoDisplayControl FourthVideoDisplay
        {
            get
            {
                return fourthVideoDisplay_;
            }
            set
            {
                var extraChanges = new Action<VideoDisplayControl>(control => OnPropertyChanged("IsSnapshotPossible"));
                var callback = new Action<VideoDisplayControl, VideoDisplayControl>((previous, next) => UpdateVideoControl(previous, next, 3));
                SetProperty(ref fourthVideoDisplay_, value, callback, extraChanges);
            }
        }

        public bool IsCameraOneVisible
        {
            get
            {
                // Each of these four checks first makes sure the list is long enough for its slot,
                // then rejects a null entry at that position.
                return LiveVideoViewModel.VisibleCameras.Any() && LiveVideoViewModel.VisibleCameras[0] != null;
            }
        }

        public bool IsCameraTwoVisible
        {
            get
            {
                return LiveVideoViewModel.VisibleCameras.Count >= 2 && LiveVideoViewModel.VisibleCameras[1] != null;
            }
        }

        public bool IsCameraThreeVisible
        {
            get
            {
                return LiveVideoViewModel.VisibleCameras.Count >= 3 && LiveVideoViewModel.VisibleCameras[2] != null;
            }
        }

        public bool IsCameraFourVisible
        {
            get
            {
                return LiveVideoViewModel.VisibleCameras.Count >= 4 && LiveVideoViewModel.VisibleCameras[3] != null;
            }
        }

        public VideoDisplayMode CurrentVideoDisplayMode
        {
            get
            {
                return currentVideoDisplayDisplayMode_;
            }
            set
            {
                SetProperty(ref currentVideoDisplayDisplayMode_, value);
            }
        }

        public ImageMemoryViewModel SelectedImageMemoryViewModel
        {
            get
            {
                return selectedImageMemoryViewModel_;
            }
            set
            {
                SetProperty(ref selectedImageMemoryViewModel_, value);
            }
        }

        public DomainLogic.Handler.CameraHandler.CameraViewModel SelectedCameraViewModel
        {
            get
            {
                return selectedCameraViewModel_;
            }
            set
            {
                // Switching to a different camera stops the block timer, so a block started by a
                // save on one camera does not carry over to the next camera.
                var callback = new Action<DomainLogic.Handler.CameraHandler.CameraViewModel, DomainLogic.Handler.CameraHandler.CameraViewModel>((current, next) =>
                {
                    if (!Equals(current, next))
                    {
                        blockSnapShotTimer_?.Stop();
                    }
                });

                var extraChanges = new Action<DomainLogic.Handler.CameraHandler.CameraViewModel>(model => OnPropertyChanged("IsSnapshotPossible"));
                SetProperty(ref selectedCameraViewModel_, value, callback, extraChanges);
            }
        }

        public bool IsSnapshotPossible
        {
            get
            {
                // Every condition must hold. There must be a selected camera, no running block
                // timer, a display control at the selected slot and a source on that control
                // reporting available video. For example, if the selected camera sits at index 2
                // while only two slots are wired, no control is found and the result is false.
                if(SelectedCameraViewModel == null)
                {
                    return false;
                }

                if(blockSnapShotTimer_ != null && blockSnapShotTimer_.Enabled)
                {
                    return false;
                }

                var videoControl = GetVideoControlForIndex(selectedCameraIndex_);

                if(videoControl == null)
                {
                    return false;
                }

                return videoControl.VideoSource != null && videoControl.VideoSource.IsVideoAvailable;
            }
        }

        #endregion

        #region methods

        public override void PageClosing(bool isShutDown = false)
        {
            // LiveVideoViewModel.PageClosing is called here on every close. On a normal close the
            // subscriptions stay in place so the page can be opened again.
            base.PageClosing(isShutDown);

            LiveVideoViewModel.PageClosing(isShutDown);
            blockSnapShotTimer_?.Stop();

            if(!isShutDown)
            {
                return;
            }

            // On shutdown the live video view model gets a second PageClosing call without
            // arguments, and both event handlers are detached.
            if(LiveVideoViewModel != null)
            {
                LiveVideoViewModel.PageClosing();
                LiveVideoViewModel.VisibleCamerasUpdated -= LiveVideoViewModel_VisibleCamerasUpdated;
            }

            if(blockSnapShotTimer_ != null)
            {
                blockSnapShotTimer_.Stop();
                blockSnapShotTimer_.Elapsed -= BlockSnapShotTimer__Tick;
            }
        }

        public override void PageOpening()
        {
            // The live video view model is opened first so its visible list is filled before the
            // first camera is selected.
            LiveVideoViewModel.PageOpening();

            if(LiveVideoViewModel.VisibleCameras.Any())
            {
                selectedCameraIndex_ = 0;
                SelectedCameraViewModel = LiveVideoViewModel.VisibleCameras[0];
            }

            SnapshotBlockTime = sharedData_.VideoSettings.SnapshotBlockTime;
        }

        protected override void FillContextActions(DomainLogic.Handler.CameraHandler.CameraViewModel cameraViewModel)
        {
            if(!IsContextMenuEnabled)
            {
                return;
            }

            // IsSnapshotPossible is evaluated once, when the menu is built, so the entries reflect
            // the snapshot state at that moment.
            foreach(var item in contextMenuFactory_.CreateContextMenu(cameraViewModel, IsSnapshotPossible))
            {
                ContextActions.Add(item);
            }
        }

        private void ExecuteChangeVideoModeCommand(VideoDisplayMode videoDisplayMode)
        {
            // Visible cameras are recomputed only when the mode really changes. The notification
            // at the end is raised in both cases.
            if(currentVideoDisplayDisplayMode_ != videoDisplayMode)
            {
                // Stays null for the multi-video modes. Only single mode passes the selected
                // camera to UpdateVisibleCameras.
                DomainLogic.Handler.CameraHandler.CameraViewModel camera = null;

                switch(videoDisplayMode)
                {
                    case VideoDisplayMode.FourVideoMode:
                        LiveVideoViewModel.MaxVisibleCameras = 4;
                        break;
                    case VideoDisplayMode.HorizontalTwoVideoMode:
                    case VideoDisplayMode.VerticalTwoVideoMode:
                        LiveVideoViewModel.MaxVisibleCameras = 2;
                        break;
                    case VideoDisplayMode.SingleVideoMode:
                        camera = selectedCameraViewModel_;
                        LiveVideoViewModel.MaxVisibleCameras = 1;
                        break;
                }

                currentVideoDisplayDisplayMode_ = videoDisplayMode;
                LiveVideoViewModel.UpdateVisibleCameras(camera);
            }
            OnPropertyChanged("CurrentVideoDisplayMode");
        }

        private void LiveVideoViewModel_VisibleCamerasUpdated(object sender, EventArgs e)
        {
            // The array snapshot only fixes the loop count. Each camera is still read from the
            // live list by index.
            var cameras = LiveVideoViewModel.VisibleCameras.ToArray();

            for(var i = 0; i < cameras.Length; i++)
            {
                var camera = LiveVideoViewModel.VisibleCameras[i];
                // A source is requested for every visible camera, including those at index 4 or
                // above, which have no control and are skipped with a warning.
                var videoSourceResult = streamHandler_.GetVideoSourceForStream(camera.Key);
                var videoControl = GetVideoControlForIndex(i);

                if(videoControl == null)
                {
                    Logger.Warn("No VideoControl found for index '{0}'", i);
                    continue;
                }

                // The old source is cleared before assigning, so a failed lookup leaves the slot
                // empty instead of showing the previous camera's stream.
                videoControl.VideoSource = null;

                // The property pattern accepts only a successful result carrying a non-null
                // source.
                if(videoSourceResult is { IsSuccess: true, Value: not null })
                {
                    Logger.Debug("Assigning IVideoSource '{0}' to VideoDisplay '{1}', video is available. '{2}'", videoSourceResult.Value.Id, videoControl.Id, videoSourceResult.Value.IsVideoAvailable);
                    Logger.Trace("Camera '{0}' using IVideoSource '{1}'", camera.Key, videoSourceResult.Value.Id);
                    videoControl.VideoSource = videoSourceResult.Value;
                }
                else
                {
                    Logger.Warn("Unable to assign new VideoSource to VideoControl");
                }
            }

            OnPropertyChanged("IsCameraOneVisible");
            OnPropertyChanged("IsCameraTwoVisible");
            OnPropertyChanged("IsCameraThreeVisible");
            OnPropertyChanged("IsCameraFourVisible");

            // The slot index is recomputed because the selected camera may have moved within the
            // new list or left it, in which case IndexOf yields -1.
            selectedCameraIndex_ = LiveVideoViewModel.VisibleCameras.IndexOf(SelectedCameraViewModel);
            OnPropertyChanged("IsSnapshotPossible");

            if(!LiveVideoViewModel.VisibleCameras.Any())
            {
                return;
            }

            // When the selection is missing or no longer visible, the first visible camera becomes
            // selected. For example, going from four-video mode with the camera at index 3 down to
            // two cameras resets the selection to index 0.
            if(SelectedCameraViewModel == null || !LiveVideoViewModel.VisibleCameras.Contains(SelectedCameraViewModel))
            {
                selectedCameraIndex_ = 0;
                SelectedCameraViewModel = LiveVideoViewModel.VisibleCameras.First();
            }
        }

        /// <summary>
        /// Called from the display setters with that slot's fixed index. It expects VisibleCameras
        /// to hold a camera at the given index when a non-null control is set.
        /// </summary>
        private void UpdateVideoControl(VideoDisplayControl current, VideoDisplayControl next, int index)
        {
            if(current != null)
            {
                // The source is detached from the outgoing control so it no longer shows this
                // slot's stream.
                current.VideoSource = null;
            }

            if(next != null)
            {
                var camera = LiveVideoViewModel.VisibleCameras[index];
                var videoSourceResult = streamHandler_.GetVideoSourceForStream(camera.Key);
                // A weak event subscription, so the subscription by itself does not keep this view
                // model alive. IsSnapshotPossible is recomputed whenever the control's video
                // availability changes.
                WeakEventManager<VideoDisplayControl, EventArgs>.AddHandler(next, "IsVideoAvailableChanged", (sender, args) =>
                {
                    OnPropertyChanged("IsSnapshotPossible");
                });
                // Unlike the VisibleCamerasUpdated handler, a successful result is assigned here
                // even if its value is null.
                next.VideoSource = videoSourceResult.IsSuccess ? videoSourceResult.Value : null;
            }

            OnPropertyChanged("IsSnapshotPossible");
        }

        private void ExecuteSaveCommand(object obj)
        {
            if(SelectedCameraViewModel != null)
            {
                // The image memory is triggered with the selected camera's key. With no selection,
                // nothing is saved.
                imageMemoryHandler_.TriggerImageMemory(SelectedCameraViewModel.Key);
            }
            // The timer starts even when nothing was saved, so the save button stays disabled for
            // one interval either way.
            blockSnapShotTimer_?.Start();
            OnPropertyChanged("IsSnapshotPossible");
        }

        private void ExecuteVideoControlDoubleClickCommand(DomainLogic.Handler.CameraHandler.CameraViewModel cameraViewModel)
        {
            // The contact is matched by comparing the vCard's EntityId with the camera key, and
            // the first match wins. No match means nothing happens.
            var contactCard = vCardHandler_.VCards.FirstOrDefault(x => x.EntityId == cameraViewModel.Key);

            if(contactCard == null)
            {
                return;
            }

            // A call is started only if the call handler accepts this entity type and number.
            if(callHandler_.CanCall(contactCard.EntityType, contactCard.CallNumber))
            {
                callHandler_.InitiateCall(contactCard.CallNumber);
            }
        }

        private void ExecuteSelectCameraCommand(DomainLogic.Handler.CameraHandler.CameraViewModel cameraViewModel)
        {
            // The setter stops the block timer when the camera differs. The slot index is then
            // recomputed from the visible list, and is -1 if the camera is not shown.
            SelectedCameraViewModel = cameraViewModel;
            selectedCameraIndex_ = LiveVideoViewModel.VisibleCameras.IndexOf(cameraViewModel);
            OnPropertyChanged("IsSnapshotPossible");
        }

        private VideoDisplayControl GetVideoControlForIndex(int index)
        {
            // Any index outside 0 to 3, including -1, yields null. Callers treat that as "no
            // control".
            switch(index)
            {
                case 0:
                    return firstVideoDisplay_;
                case 1:
                    return secondVideoDisplay_;
                case 2:
                    return thirdVideoDisplay_;
                case 3:
                    return fourthVideoDisplay_;
                default:
                    return null;
            }
        }

        private void BlockSnapShotTimer__Tick(object sender, EventArgs e)
        {
            // Stop keeps Enabled false so IsSnapshotPossible can turn true again. The notification
            // tells bindings to re-read it.
            blockSnapShotTimer_.Stop();
            OnPropertyChanged("IsSnapshotPossible");
        }
        #endregion
    }
}
