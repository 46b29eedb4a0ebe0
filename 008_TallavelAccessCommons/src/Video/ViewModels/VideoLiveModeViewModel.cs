/*
 * Backs the live video page: it builds the camera list from the full camera list (optionally
 * favourites only and sorted by ScanIndex), shows up to four of those cameras in video controls
 * and binds each control to that camera's live stream decoder. VisibleCameras,
 * CurrentVideoDisplays, AvailableCameras and the private selected camera are shared by every step.
 * PageWillBeOpened subscribes to snapshot updates and resets to single video mode, and
 * PageWillBeClosed undoes both. A mode change first detaches the old decoders, then
 * AdjustDisplayToVideoMode picks the cameras and SwapVisibleCameras cancels or binds streams.
 * Commands take snapshots, dial the camera's indoor contact, or toggle its door light or opener
 * through a context menu that is rebuilt each time it opens.
 */
namespace Tallavel.Access.Commons.Video.ViewModels
{
    using Gu.Localization;
    using Tallavel.Access.BusinessLogic;
    using Tallavel.Access.BusinessLogic.CallHandling;
    using Tallavel.Access.BusinessLogic.ContactHandling;
    using Tallavel.Access.BusinessLogic.StatePointHandling;
    using Tallavel.Access.BusinessLogic.VideoHandling;
    using Tallavel.Access.BusinessLogic.VideoStreamHandling;
    using Tallavel.Access.Commons.Other;
    using Tallavel.Access.ControlLibrary.Commands;
    using Tallavel.Access.Localization.SupportedLanguages;
    using Tallavel.Access.Logging;
    using Tallavel.Access.VideoPlugin;
    using Tallavel.Access.VideoPlugin.Controls;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Threading;

    /// <summary>
    ///   The view model for the live mode page.
    /// </summary>
    public class VideoLiveModeViewModel : VideoListBaseViewModel
    {
        /// <summary>
        /// The constructor logs through the base class Logger, while every other method here logs
        /// through this static class logger.
        /// </summary>
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        ///   Wrapped component for the class
        /// </summary>
        private readonly ICallHandler                              callHandler;
        /// <summary>
        /// Used only to resolve a camera to its indoor contact in
        /// GetContactViewModelForCameraViewModel.
        /// </summary>
        private readonly IContactHandler                           contactHandler;
        /// <summary>
        /// Checks and toggles the contact's LightAddress and OpenerAddress state points for the
        /// door light and open door menu actions.
        /// </summary>
        private readonly IStatePointHandler                        statePointHandler;
        /// <summary>
        /// Read on page open to copy AllowSnapshots into IsSnapshotEnabled.
        /// </summary>
        private readonly AppCommons                                commons;
        /// <summary>
        /// One instance for the view model's lifetime, so a bound menu sees the Clear and Add calls
        /// that OnContextActionsOpening makes each time the menu opens.
        /// </summary>
        private readonly ObservableCollection<TallavelContextMenuItem<CameraViewModel>> contextActions = new ObservableCollection<TallavelContextMenuItem<CameraViewModel>>();
        /// <summary>
        /// Stays 5 until PageWillBeOpened copies the value from the video settings.
        /// </summary>
        private          int                                    snapshotBlockTime = 5;
        private          bool                                   contextMenuEnabled = true;
        /// <summary>
        /// The camera that snapshots and single video mode act on. It is set by OnSelectCamera, by
        /// SwitchCameras (first visible slot) and by AdjustDisplayToVideoMode (slot 0 of the new
        /// layout), and it can be null.
        /// </summary>
        private          CameraViewModel                        selectedCameraViewModel;
        /// <summary>
        /// Mirrors AppCommons.AllowSnapshots after the page opens; while false, the context menu
        /// offers no snapshot item.
        /// </summary>
        private          bool                                   isSnapshotEnabled;

        /// <summary>
        /// Returns the field itself rather than a copy, so bindings follow the rebuilt menu items.
        /// </summary>
        public ObservableCollection<TallavelContextMenuItem<CameraViewModel>> ContextActions => this.contextActions;

        /// <summary>
        /// Initiates a new instance of the <see cref="VideoLiveModeViewModel"/> class.
        /// </summary>
        /// <param name="businessHandlerFactory">This is the business handler factory to initiate the other handler properties</param>
        /// <param name="applicationStateHandler">An instance of the <see cref="IApplicationStateHandler"/> to change the application panes</param>
        /// <param name="appCommons">The central settings for the application</param>
        /// <param name="videoDisplayMode">the video display mode of the view model</param>
        public VideoLiveModeViewModel(
            IBusinessHandlerFactory businessHandlerFactory,
            IApplicationStateHandler applicationStateHandler,
            AppCommons appCommons,
            VideoDisplayMode videoDisplayMode)
            : base(businessHandlerFactory, applicationStateHandler)
        {
            // The base constructor has already run with these arguments. These checks only stop a
            // null factory or state handler from reaching the handler creation below.
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }
            if (applicationStateHandler == null)
            {
                throw new ArgumentNullException(nameof(applicationStateHandler));
            }

            this.Logger.Info(@"Initiating new instance");

            // Each view model gets its own handler instances from the factory.
            this.callHandler = businessHandlerFactory.CreateCallHandler();
            this.contactHandler = businessHandlerFactory.CreateContactHandler();
            this.statePointHandler = businessHandlerFactory.CreateStatePointHandler();

            // Starts in the requested mode, but PageWillBeOpened switches to single video mode on
            // every open. IsActiveCameraArea is forced to false.
            this.CurrentVideoMode = new VideoMode(videoDisplayMode)
                                    {
                                        IsActiveCameraArea = false
                                    };

            // ChangeVideoModeCommand is the only typed command; the other commands receive an
            // untyped parameter and cast or parse it themselves.
            this.ChangeVideoModeCommand = new RelayCommand<VideoDisplayMode>(this.OnChangeVideoMode);
            this.SelectCameraCommand = new RelayCommand(this.OnSelectCamera);
            this.SaveCommand = new RelayCommand(this.OnSaveCommand);
            this.VideoControlDoubleClickCommand = new RelayCommand(this.OnVideoControlDoubleClick);
            this.ContextActionsOpeningCommand = new RelayCommand(this.OnContextActionsOpening);
            this.commons = appCommons;
        }

        public ICommand ChangeVideoModeCommand { get; }

        public ICommand SaveCommand { get; }

        public ICommand SelectCameraCommand { get; }
        public ICommand VideoControlDoubleClickCommand { get; }
        public ICommand ContextActionsOpeningCommand { get; }

        #region public video decoder controls that update their decoders

        /// <summary>
        /// Each of the four display properties maps to a fixed slot (0 to 3) of
        /// CurrentVideoDisplays. The setter skips a value equal to the current control and
        /// otherwise hands it to the base ApplyVideoDisplayUpdate before notifying.
        /// </summary>
        public VideoControl FirstVideoDisplay
        {
            get
            {
                return this.CurrentVideoDisplays[0];
            }

            set
            {
                if (Equals(this.FirstVideoDisplay, value))
                {
                    return;
                }

                this.ApplyVideoDisplayUpdate(value, 0);
                this.OnPropertyChanged(nameof(this.FirstVideoDisplay));
            }
        }

        /// <summary>
        /// Same pattern as FirstVideoDisplay, for slot 1.
        /// </summary>
        public VideoControl SecondVideoDisplay
        {
            get
            {
                return this.CurrentVideoDisplays[1];
            }

            set
            {
                if (Equals(this.SecondVideoDisplay, value))
                {
                    return;
                }

                this.ApplyVideoDisplayUpdate(value, 1);
                this.OnPropertyChanged(nameof(this.SecondVideoDisplay));
            }
        }

        /// <summary>
        /// Same pattern as FirstVideoDisplay, for slot 2.
        /// </summary>
        public VideoControl ThirdVideoDisplay
        {
            get
            {
                return this.CurrentVideoDisplays[2];
            }

            set
            {
                if (Equals(this.ThirdVideoDisplay, value))
                {
                    return;
                }

                this.ApplyVideoDisplayUpdate(value, 2);
                this.OnPropertyChanged(nameof(this.ThirdVideoDisplay));
            }
        }

        /// <summary>
        /// Same pattern as FirstVideoDisplay, for slot 3.
        /// </summary>
        public VideoControl FourthVideoDisplay
        {
            get
            {
                return this.CurrentVideoDisplays[3];
            }

            set
            {
                if (Equals(this.FourthVideoDisplay, value))
                {
                    return;
                }

                this.ApplyVideoDisplayUpdate(value, 3);
                this.OnPropertyChanged(nameof(this.FourthVideoDisplay));
            }
        }

        #endregion

        #region Properties that determine if a specific camera viewer statement is displayed or not. First camera is always displayed

        /// <summary>
        /// Is false both for an empty list and for an empty slot 0. SwitchCameras and
        /// OnChangeVideoMode also raise these visibility properties explicitly after changing
        /// VisibleCameras.
        /// </summary>
        [DependsOn(nameof(VisibleCameras))]
        public bool IsCameraOneVisible
        {
            get
            {
                return this.VisibleCameras.Any() && this.VisibleCameras[0] != null;
            }
        }

        [DependsOn(nameof(VisibleCameras))]
        public bool IsCameraTwoVisible
        {
            // The count check keeps the index in range when fewer than two slots exist.
            get
            {
                return this.VisibleCameras.Count >= 2 && this.VisibleCameras[1] != null;
            }
        }

        [DependsOn(nameof(VisibleCameras))]
        public bool IsCameraThreeVisible
        {
            get
            {
                return this.VisibleCameras.Count >= 3 && this.VisibleCameras[2] != null;
            }
        }

        [DependsOn(nameof(VisibleCameras))]
        public bool IsCameraFourVisible
        {
            get
            {
                return this.VisibleCameras.Count >= 4 && this.VisibleCameras[3] != null;
            }
        }

        /// <summary>
        /// Gives the 1-based position of the first visible camera in AvailableCameras. For example,
        /// if slot 0 holds AvailableCameras[4], the result is 5. With no visible cameras it returns
        /// 0. A null slot 0 not found in the list gives IndexOf -1, which also yields 0.
        /// </summary>
        public int FirstCameraIndex
        {
            get
            {
                if (!this.VisibleCameras.Any())
                {
                    return 0;
                }

                return this.AvailableCameras.IndexOf(this.VisibleCameras[0]) + 1;
            }
        }

        /// <summary>
        /// Gives the 1-based position of the last non-null visible camera. For example, with slots
        /// [A, B, null, null] and B at AvailableCameras[6], the result is 7. An empty list also
        /// returns 0, because All is true for no elements.
        /// </summary>
        public int LastVisibleCameraIndex
        {
            get
            {
                if (this.VisibleCameras.All(x => x == null))
                {
                    return 0;
                }

                // Slot 0 is only a starting value. Because at least one slot is non-null at this
                // point, the loop always overwrites it with a real camera, even when slot 0 is
                // null.
                var lastUnNullCameraViewModel = this.VisibleCameras[0];
                foreach (var cameraViewModel in this.VisibleCameras.ToArray())
                {
                    if (cameraViewModel != null)
                    {
                        lastUnNullCameraViewModel = cameraViewModel;
                    }
                }

                return this.AvailableCameras.IndexOf(lastUnNullCameraViewModel) + 1;
            }
        }

        #endregion

        #region Properties that are displayed in command menu

        /// <summary>
        /// Notifies through this class's three-argument OnPropertyChanged, which for this name just
        /// raises a plain change notification.
        /// </summary>
        public int SnapshotBlockTime
        {
            get
            {
                return this.snapshotBlockTime;
            }

            set
            {
                if (this.snapshotBlockTime == value)
                {
                    return;
                }

                var oldValue = this.SnapshotBlockTime;
                this.snapshotBlockTime = value;
                var newValue = this.SnapshotBlockTime;
                this.OnPropertyChanged(nameof(this.SnapshotBlockTime), oldValue, newValue);
            }
        }

        /// <summary>
        /// Same notification path as SnapshotBlockTime; OnContextActionsOpening reads this value to
        /// decide whether to offer a snapshot.
        /// </summary>
        public bool IsSnapshotEnabled
        {
            get
            {
                return this.isSnapshotEnabled;
            }

            set
            {
                if (this.isSnapshotEnabled == value)
                {
                    return;
                }

                var oldValue = this.IsSnapshotEnabled;
                this.isSnapshotEnabled = value;
                var newValue = this.IsSnapshotEnabled;
                this.OnPropertyChanged(nameof(this.IsSnapshotEnabled), oldValue, newValue);
            }
        }

        #endregion

        // The condition to show the context app bar

        /// <summary>
        ///   Gets/sets a value indicating whether the live mode app bar shall be visible
        /// </summary>
        public virtual bool ContextMenuEnabled
        {
            // Starts true, and nothing in this class changes it except this setter.
            get
            {
                return this.contextMenuEnabled;
            }

            set
            {
                if (this.contextMenuEnabled == value)
                {
                    return;
                }

                var oldValue = this.ContextMenuEnabled;
                this.contextMenuEnabled = value;
                var newValue = this.ContextMenuEnabled;
                this.OnPropertyChanged(nameof(this.ContextMenuEnabled), oldValue, newValue);
            }
        }

        #region Overrides of BaseViewModel

        /// <summary>
        ///     Performs page specific tasks that has to be completed when the page will be opened
        /// </summary>
        public override void PageWillBeOpened()
        {
            // The base page-open logic runs first, before settings, scrolling state and the
            // snapshot subscription are prepared.
            void InitVideoLiveModeViewModel()
            {
                base.PageWillBeOpened();

                logger.Info(@"Preparing video live mode viewmodel");
                this.SnapshotBlockTime = this.SettingsHandler.VideoSettings.SnapshotBlockTime;

                // Scrolling right is possible only when there are more cameras than visible slots;
                // for example, 6 cameras with 4 visible slots gives true. These flags stand only
                // if the mode change below does nothing, because AdjustDisplayToVideoMode
                // overwrites them.
                this.CanScrollRight = this.AvailableCameras.Count > this.CurrentVideoMode.VisibleCameraCount;
                this.OnPropertyChanged(nameof(this.CameraCount));

                this.CanScrollLeft = false;
                this.CanScrollRight = this.AvailableCameras.Count > this.CurrentVideoMode.VisibleCameraCount;

                // Removing the handler before adding it keeps a single subscription when the page
                // is opened repeatedly.
                this.CameraHandler.SnapshotViewModelListUpdated -= this.CameraHandlerOnSnapshotViewModelListUpdated;
                this.CameraHandler.SnapshotViewModelListUpdated += this.CameraHandlerOnSnapshotViewModelListUpdated;

                // If the view model is already in single video mode, this only raises the
                // CurrentVideoMode notification and does not rebuild the displayed cameras.
                this.OnChangeVideoMode(VideoDisplayMode.SingleVideoMode);

                this.IsSnapshotEnabled = this.commons.AllowSnapshots;

                this.DisplaySnapshotsForCamera();
            }

            // On the UI thread the setup runs at once under SyncObject. From another thread it is
            // queued with BeginInvoke and runs later without the lock, so this method returns
            // before setup is done.
            if (this.Dispatcher.CheckAccess())
            {
                lock (this.SyncObject)
                {
                    InitVideoLiveModeViewModel();
                }

                return;
            }

            this.Dispatcher.BeginInvoke((Action)InitVideoLiveModeViewModel);
        }

        /// <summary>
        ///     Performs page specific tasks that has to be completed when the page will be closed
        /// </summary>
        public override void PageWillBeClosed()
        {
            // Clears the JumpToSelectedSnapshot callbacks that DisplaySnapshotsForCamera set and
            // stops snapshot updates, then leaves the base close logic for last.
            void ReleaseVideoLiveModeViewModel()
            {
                logger.Info(@"Releasing video live mode viewmodel");
                foreach (var cameraViewModel in this.AvailableCameras)
                {
                    cameraViewModel.JumpToSelectedSnapshot = null;
                }

                this.CameraHandler.SnapshotViewModelListUpdated -= this.CameraHandlerOnSnapshotViewModelListUpdated;

                base.PageWillBeClosed();
            }

            // Same thread handling as PageWillBeOpened: synchronous under the lock on the UI
            // thread, queued otherwise.
            if (this.Dispatcher.CheckAccess())
            {
                lock (this.SyncObject)
                {
                    ReleaseVideoLiveModeViewModel();
                }

                return;
            }

            this.Dispatcher.BeginInvoke((Action)ReleaseVideoLiveModeViewModel);
        }

        /// <summary>
        /// For any property except the four display properties, this raises a plain change
        /// notification. For a display property it raises none and only detaches the decoder from
        /// the outgoing control when that control is being replaced. Within this class, only
        /// SnapshotBlockTime, IsSnapshotEnabled and ContextMenuEnabled use this overload.
        /// </summary>
        public void OnPropertyChanged(string propertyName, object before, object after)
        {
            // A null or empty name is ignored without any notification.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            if (!propertyName.Equals(nameof(this.FirstVideoDisplay), StringComparison.InvariantCultureIgnoreCase)
                && !propertyName.Equals(nameof(this.SecondVideoDisplay), StringComparison.InvariantCultureIgnoreCase)
                && !propertyName.Equals(nameof(this.ThirdVideoDisplay), StringComparison.InvariantCultureIgnoreCase)
                && !propertyName.Equals(nameof(this.FourthVideoDisplay), StringComparison.InvariantCultureIgnoreCase))
            {
                this.OnPropertyChanged(propertyName);
                return;
            }

            // Without a previous control there is no decoder to release.
            var beforeControl = before as VideoControl;
            if (beforeControl == null)
            {
                return;
            }

            var afterControl = after as VideoControl;
            // Replacing a control with nothing releases the old control's decoder.
            if (afterControl == null)
            {
                beforeControl.VideoDecoder = null;
                return;
            }

            // Ids are compared case-insensitively. A control with the same Id keeps its decoder;
            // any other Id detaches it.
            if (beforeControl.Id.Equals(
                afterControl.Id,
                StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            beforeControl.VideoDecoder = null;
        }

        #endregion

        /// <summary>
        ///   Switches the list of displayed cameras in the direction depicted by <paramref name="direction"/>.
        /// </summary>
        /// <param name="direction">the direction to go</param>
        protected override void SwitchCameras(SwitchingDirection direction)
        {
            // The base method moves the visible window first, so the index and visibility
            // properties raised below reflect the new cameras.
            base.SwitchCameras(direction);

            this.OnPropertyChanged(nameof(this.LastVisibleCameraIndex));
            this.OnPropertyChanged(nameof(this.FirstCameraIndex));

            this.OnPropertyChanged(nameof(this.IsCameraOneVisible));
            this.OnPropertyChanged(nameof(this.IsCameraTwoVisible));
            this.OnPropertyChanged(nameof(this.IsCameraThreeVisible));
            this.OnPropertyChanged(nameof(this.IsCameraFourVisible));

            // With no first camera, both scroll flags are turned off, and neither the selected
            // camera nor the snapshots are updated.
            if (!this.VisibleCameras.Any() || this.VisibleCameras[0] == null)
            {
                this.CanScrollLeft = false;
                this.CanScrollRight = false;
                return;
            }

            // For example, with 10 cameras, 4 visible slots and the first visible camera at index
            // 4: left is possible (4 > 0) and right is possible (4 + 4 = 8 < 10). A camera missing
            // from the list gives -1, which disables scrolling left.
            var firstIndex = this.AvailableCameras.IndexOf(this.VisibleCameras[0]);

            this.CanScrollLeft = firstIndex > 0;

            firstIndex += this.CurrentVideoMode.VisibleCameraCount;
            this.CanScrollRight = firstIndex < this.AvailableCameras.Count;

            if (this.VisibleCameras.Any())
            {
                // The first visible camera becomes the selection, so a later switch to single mode
                // shows it.
                this.selectedCameraViewModel = this.VisibleCameras[0];
            }

            this.DisplaySnapshotsForCamera();
        }

        #region Implementation of VideoListBaseViewModel

        protected override IEnumerable<CameraViewModel> BuildCameraList()
        {
            // When LiveModeFavoritesOnly is set, only favourites are kept. With custom sort,
            // OrderBy is stable, so cameras with equal ScanIndex keep their original order. The
            // result is always a new list.
            var videoSettings = this.SettingsHandler.VideoSettings;
            var resultingCameras = (videoSettings.LiveModeFavoritesOnly
                                        ? this.FullCameraList.Where(cam => cam.IsFavorite).ToList()
                                        : this.FullCameraList.ToList());

            if (!videoSettings.UseCustomSortInLiveMode)
            {
                return resultingCameras;
            }

            return resultingCameras.OrderBy(cvm => cvm.ScanIndex).ToList();
        }

        protected override void AddCameraViewModels(IReadOnlyList<CameraViewModel> addedCameras)
        {
            var videoSettings = this.SettingsHandler.VideoSettings;
            // In this branch a null list goes straight into Where, which throws
            // ArgumentNullException itself. The null check below covers only the non-favourites
            // path.
            if (videoSettings.LiveModeFavoritesOnly)
            {
                foreach (var cameraViewModel in addedCameras.Where(cvm => cvm.IsFavorite))
                {
                    this.AvailableCameras.Add(cameraViewModel);
                }

                return;
            }

            if (addedCameras == null)
            {
                throw new ArgumentNullException(nameof(addedCameras));
            }

            // New cameras are appended to the end without ScanIndex sorting, and they are not
            // placed into any visible slot.
            foreach (var addedCamera in addedCameras)
            {
                this.AvailableCameras.Add(addedCamera);
            }
        }

        /// <summary>
        ///   Overrides the handling of removed camera view models. This method ensures that every active stream that gets removed will be shut down.
        /// </summary>
        /// <param name="removedCameras">the cameras that are removed</param>
        /// <exception cref="ArgumentNullException">If the <paramref name="removedCameras"/> are <c>null</c></exception>
        protected override void RemoveCameraViewModels(IReadOnlyList<CameraViewModel> removedCameras)
        {
            if (removedCameras == null)
            {
                throw new ArgumentNullException(nameof(removedCameras));
            }

            // Each removed camera is marked unavailable even if it was not in AvailableCameras.
            foreach (var cameraViewModel in removedCameras)
            {
                cameraViewModel.VideoAvailability = VideoAvailability.Unavailable;

                if (this.AvailableCameras.Contains(cameraViewModel))
                {
                    this.AvailableCameras.Remove(cameraViewModel);
                }

                // Only a camera that is currently shown has its stream cancelled; the returned
                // stream is discarded. The camera is not taken out of its VisibleCameras slot
                // here.
                if (this.VisibleCameras.Contains(cameraViewModel))
                {
                    LiveStream liveStream;
                    this.VideoStreamHandler.CancelVideoStream(cameraViewModel.SystemId, cameraViewModel.Entity, out liveStream, false);
                }
            }
        }

        #endregion

        /// <summary>
        ///   Called when the <see cref="ChangeVideoModeCommand"/> command is executed.
        /// </summary>
        /// <param name="videoDisplayModeToSelect">the new display mode to switch to</param>
        private void OnChangeVideoMode(VideoDisplayMode videoDisplayModeToSelect)
        {
            // An unchanged mode skips all rebuilding and only notifies CurrentVideoMode.
            if (this.CurrentVideoMode.VideoLiveMode != videoDisplayModeToSelect)
            {
                logger.Debug(@"Changing display mode of live mode to '{0}'", videoDisplayModeToSelect);

                // To improve performance it is necessary to decouple the video decoder of the latest configuration from the control
                foreach (var videoControl in this.CurrentVideoDisplays)
                {
                    if (videoControl != null)
                    {
                        videoControl.VideoDecoder = null;
                    }
                }

                // This has to run before VideoLiveMode is updated, because
                // AdjustDisplayToVideoMode logs the current mode as the old one and reads the
                // selected camera to decide the layout.
                var updatedDisplay = this.AdjustDisplayToVideoMode(videoDisplayModeToSelect);
                this.SwapVisibleCameras(updatedDisplay);

                this.CurrentVideoMode.VideoLiveMode = videoDisplayModeToSelect;

                this.OnPropertyChanged(nameof(this.LastVisibleCameraIndex));
                this.OnPropertyChanged(nameof(this.FirstCameraIndex));

                this.OnPropertyChanged(nameof(this.IsCameraOneVisible));
                this.OnPropertyChanged(nameof(this.IsCameraTwoVisible));
                this.OnPropertyChanged(nameof(this.IsCameraThreeVisible));
                this.OnPropertyChanged(nameof(this.IsCameraFourVisible));

                this.DisplaySnapshotsForCamera();
            }

            // Raised whether or not the mode changed.
            this.OnPropertyChanged(nameof(this.CurrentVideoMode));
        }

        private void SwapVisibleCameras(IReadOnlyList<CameraViewModel> camerasToDisplay)
        {
            // Release the old cameras from view
            foreach (var cameraViewModel in this.VisibleCameras.Except(camerasToDisplay).ToArray())
            {
                if (cameraViewModel != null)
                {
                    cameraViewModel.VideoAvailability = VideoAvailability.Unavailable;
                    LiveStream stream;
                    this.VideoStreamHandler.CancelVideoStream(cameraViewModel.SystemId, cameraViewModel.Entity, out stream, false);
                }
            }

            // Display the new cameras
            for (var i = 0; i < 4; i++)
            {
                // If the camera is not yet available (was not among the visible controls before) it can be NULL.
                var cameraViewModel = camerasToDisplay[i];
                // Reads exactly four entries from camerasToDisplay, VisibleCameras and
                // CurrentVideoDisplays, so each must hold at least four slots;
                // AdjustDisplayToVideoMode always returns four. A control slot can be null when no
                // view control has been assigned yet.
                var controlToDisplayCameraIn = this.CurrentVideoDisplays[i];

                // The slot is overwritten even with null, so unused slots become empty.
                this.VisibleCameras[i] = cameraViewModel;

                if (cameraViewModel == null)
                {
                    if (controlToDisplayCameraIn != null)
                    {
                        // Release the media element

                        controlToDisplayCameraIn.VideoDecoder = null;
                    }

                    continue;
                }

                // The live stream is requested again for every shown camera, including ones that
                // stay in view, and the stream's IsVideoAvailable decides the camera's
                // availability.
                var streamToBind = this.VideoStreamHandler.GetLiveStream(cameraViewModel.SystemId, cameraViewModel.Entity);
                cameraViewModel.VideoAvailability = streamToBind.IsVideoAvailable ? VideoAvailability.Available : VideoAvailability.Unavailable;

                // Download camera stream
                if (controlToDisplayCameraIn != null)
                {
                    // Dispose the media element

                    controlToDisplayCameraIn.VideoDecoder = null;
                    // The control's decoder is cleared before the new one is assigned; a camera
                    // that stays in view gets its own stream's decoder assigned again.
                    controlToDisplayCameraIn.VideoDecoder = streamToBind.VideoDecoder;
                }
            }
        }

        private CameraViewModel[] AdjustDisplayToVideoMode(VideoDisplayMode videoDisplayModeToSelect)
        {
            logger.Info(@"Switching display from '{0}' to '{1}'", this.CurrentVideoMode.VideoLiveMode, videoDisplayModeToSelect);
            var targetVideoMode = new VideoMode(videoDisplayModeToSelect);
            var firstCameraDisplayed = 0;
            var newCameras = new CameraViewModel[4];

            // Single mode keeps the selected camera only if it is still available. It is placed in
            // slot 0, and the scroll position is its index in AvailableCameras.
            if (videoDisplayModeToSelect.Equals(VideoDisplayMode.SingleVideoMode) && this.selectedCameraViewModel != null && this.AvailableCameras.Contains(this.selectedCameraViewModel))
            {
                // Switch back to single video mode when required
                firstCameraDisplayed = this.AvailableCameras.IndexOf(this.selectedCameraViewModel);
                newCameras[0] = this.AvailableCameras[firstCameraDisplayed];
            }
            else
            {
                // Every other case shows cameras from the start of the list. For example, with 3
                // cameras and 4 visible slots the result is [c0, c1, c2, null].
                for (var i = 0; i < targetVideoMode.VisibleCameraCount; i++)
                {
                    newCameras[i] = null;
                    if (i < this.AvailableCameras.Count)
                    {
                        newCameras[i] = this.AvailableCameras[i];
                    }
                }
            }

            // The selection follows slot 0 and becomes null when no camera is available.
            this.selectedCameraViewModel = newCameras[0];

            this.CanScrollLeft = firstCameraDisplayed > 0;
            // For example, selected camera at index 5 of 8 with a SwitchingCameraCount of 1: left
            // is true (5 > 0) and right is true (5 + 1 = 6 < 8).
            this.CanScrollRight = firstCameraDisplayed + targetVideoMode.SwitchingCameraCount < this.AvailableCameras.Count;

            return newCameras;
        }

        private void CameraHandlerOnSnapshotViewModelListUpdated(object sender, ListUpdatedEventArgs<SnapshotViewModel> listUpdatedEventArgs)
        {
            // The event can arrive on any thread. Off the UI thread, the handler queues itself on
            // the dispatcher with the same arguments; on the UI thread it refreshes every visible
            // camera's snapshots and ignores the event details.
            if (this.Dispatcher.CheckAccess())
            {
                this.DisplaySnapshotsForCamera();
                return;
            }

            this.Dispatcher.BeginInvoke(new Action<object, ListUpdatedEventArgs<SnapshotViewModel>>(this.CameraHandlerOnSnapshotViewModelListUpdated), sender, listUpdatedEventArgs);
        }

        private void OnSelectCamera(object parameter)
        {
            // The parameter's text is read as a slot number; for example, "2" selects
            // VisibleCameras[2]. Non-numeric text is ignored.
            if (!int.TryParse(parameter.ToString(), out var index))
            {
                return;
            }

            // The selection is stored before the contact lookup, so a later snapshot or single
            // mode uses this camera even when it has no indoor contact.
            this.selectedCameraViewModel = this.VisibleCameras[index];
            if (this.selectedCameraViewModel == null)
            {
                return;
            }

            ContactViewModel contactViewModel;

            // Without an indoor contact the call handler's selected contact is cleared, but the
            // selection type is still set to contact.
            if (!this.GetContactViewModelForCameraViewModel(this.selectedCameraViewModel, out contactViewModel))
            {
                this.callHandler.SelectedContact = null;
                this.callHandler.CurrentSelectionType = SelectionType.SelectedItemIsContact;
                return;
            }

            this.callHandler.SelectedContact = contactViewModel;
            this.callHandler.CurrentSelectionType = SelectionType.SelectedItemIsContact;
        }

        private void OnSaveCommand(object parameter)
        {
            if (!this.VisibleCameras.Any())
            {
                return;
            }

            // Slot 0 is the fallback when nothing has been selected yet.
            var cameraViewModel = this.VisibleCameras[0];

            // Ensure that the select camera view model is definitely not null
            if (this.selectedCameraViewModel == null)
            {
                logger.Warn(@"'{0}' was null, using first visible camera as default '{1}'.", nameof(this.selectedCameraViewModel), cameraViewModel?.Key);
            }
            else
            {
                cameraViewModel = this.selectedCameraViewModel;
            }

            // A snapshot is requested only when the camera's video is available.
            if (cameraViewModel == null || !cameraViewModel.VideoAvailability.Equals(VideoAvailability.Available))
            {
                return;
            }

            this.CameraHandler.MakeSnapshot(cameraViewModel.SystemId, cameraViewModel.Entity);
        }

        private void OnVideoControlDoubleClick(object parameter)
        {
            var cameraViewModel = parameter as CameraViewModel;
            // Dialling requires the camera's Status not to be Unavailable and its indoor contact's
            // Status to be Available. This checks Status rather than the VideoAvailability used
            // for snapshots.
            if (cameraViewModel == null || cameraViewModel.Status.Equals(CameraStatus.Unavailable))
            {
                return;
            }

            ContactViewModel contactViewModel;

            if (!this.GetContactViewModelForCameraViewModel(cameraViewModel, out contactViewModel))
            {
                return;
            }

            if (!contactViewModel.Status.Equals(ContactStatus.Available))
            {
                return;
            }

            this.callHandler.Dial(contactViewModel.SystemId, contactViewModel.CallNumber);
        }

        private async void OnContextActionsOpening(object parameter)
        {
            // The list is cleared before the parameter is checked, so an invalid parameter leaves
            // an empty menu instead of the previous camera's actions.
            contextActions.Clear();

            var cameraViewModel = parameter as CameraViewModel;
            if (cameraViewModel == null)
            {
                return;
            }

            // One executor serves all items; ContextMenuExecuteCommandHandler tells them apart by
            // the item's action.
            var executor = new RelayCommand(this.ContextMenuExecuteCommandHandler);
            string translatedContextActionName;

            // A snapshot item needs only available video and enabled snapshots. The later items
            // all require an indoor contact.
            if (cameraViewModel.VideoAvailability.Equals(VideoAvailability.Available) && this.IsSnapshotEnabled)
            {
                translatedContextActionName = Translator<UIStrings>.Translate(ContextAction.MakeSnapshot.ToString(), Translator.CurrentCulture);
                contextActions.Add(new TallavelContextMenuItem<CameraViewModel>(ContextAction.MakeSnapshot, translatedContextActionName, executor, cameraViewModel));
            }

            ContactViewModel contactViewModel;
            if (!this.GetContactViewModelForCameraViewModel(cameraViewModel, out contactViewModel))
            {
                return;
            }

            if (this.callHandler.CanCall(contactViewModel))
            {
                translatedContextActionName = Translator<UIStrings>.Translate("Call", Translator.CurrentCulture);
                contextActions.Add(new TallavelContextMenuItem<CameraViewModel>(ContextAction.Call, translatedContextActionName, executor, cameraViewModel));
            }

            // Because this method is async void, the door light and door opener items are added
            // after each awaited check, possibly while the menu is already shown. The order is
            // always snapshot, call, light, door.
            if (await this.statePointHandler.CanToggleStatePoint(contactViewModel.SystemId, contactViewModel.LightAddress))
            {
                translatedContextActionName = Translator<UIStrings>.Translate("SwitchDoorLight", Translator.CurrentCulture);
                contextActions.Add(new TallavelContextMenuItem<CameraViewModel>(ContextAction.SwitchDoorLight, translatedContextActionName, executor, cameraViewModel));
            }

            if (await this.statePointHandler.CanToggleStatePoint(contactViewModel.SystemId, contactViewModel.OpenerAddress))
            {
                translatedContextActionName = Translator<UIStrings>.Translate("OpenDoor", Translator.CurrentCulture);
                contextActions.Add(new TallavelContextMenuItem<CameraViewModel>(ContextAction.OpenDoor, translatedContextActionName, executor, cameraViewModel));
            }
        }

        private async void ContextMenuExecuteCommandHandler(object parameter)
        {
            var menuItem = parameter as TallavelContextMenuItem<CameraViewModel>;
            if (menuItem == null)
            {
                return;
            }

            // ContextItems pairs the action (Key) with the camera (Value).
            var cameraViewModel = menuItem.ContextItems.Value;
            // Snapshots need no contact, so this action is handled before the contact lookup.
            if (menuItem.ContextItems.Key == ContextAction.MakeSnapshot)
            {
                if (cameraViewModel != null && cameraViewModel.VideoAvailability.Equals(VideoAvailability.Available))
                {
                    this.CameraHandler.MakeSnapshot(cameraViewModel.SystemId, cameraViewModel.Entity);
                }

                return;
            }

            ContactViewModel contactViewModel;
            if (!this.GetContactViewModelForCameraViewModel(cameraViewModel, out contactViewModel))
            {
                return;
            }

            // Every action checks its condition again at execution time, because the contact or
            // state point may have changed since the menu was built. Other actions do nothing.
            switch (menuItem.ContextItems.Key)
            {
                case ContextAction.Call:
                    if (this.callHandler.CanCall(contactViewModel))
                    {
                        this.callHandler.Dial(contactViewModel.SystemId, contactViewModel.CallNumber);
                    }

                    break;

                case ContextAction.SwitchDoorLight:
                    if (await this.statePointHandler.CanToggleStatePoint(contactViewModel.SystemId, contactViewModel.LightAddress))
                    {
                        await this.statePointHandler.ToggleStatePoint(contactViewModel.SystemId, contactViewModel.LightAddress);
                    }

                    break;

                case ContextAction.OpenDoor:
                    if (await this.statePointHandler.CanToggleStatePoint(contactViewModel.SystemId, contactViewModel.OpenerAddress))
                    {
                        await this.statePointHandler.ToggleStatePoint(contactViewModel.SystemId, contactViewModel.OpenerAddress);
                    }

                    break;
            }
        }

        /// <summary>
        ///   Gets the contact view model by iterating the <see cref="IContactHandler.CurrentContacts"/> checking for key equality.
        /// </summary>
        /// <param name="cameraViewModel">the camera view model to get the contact from</param>
        /// <param name="contactViewModel">the matching contact this method returns</param>
        /// <returns><c>true</c> if a matching contact has been found, otherwise <c>false</c>.</returns>
        private bool GetContactViewModelForCameraViewModel(CameraViewModel cameraViewModel, out ContactViewModel contactViewModel)
        {
            // Resolve the contact for this camera view model
            contactViewModel = this.contactHandler.CurrentContacts.FirstOrDefault(ct => ct.SystemId.Equals(cameraViewModel.SystemId) && ct.EntityId == cameraViewModel.Entity && ct.ContactType.Equals(ContactType.Indoor));

            // A match needs the same SystemId, an EntityId equal to the camera's Entity and the
            // Indoor contact type. If several contacts match, the first in CurrentContacts wins.
            return contactViewModel != null;
        }

        private void DisplaySnapshotsForCamera()
        {
            // Only non-null slots are refreshed. Cameras that have left the view keep their old
            // listing and callback until the page closes.
            var camerasToDisplay = this.VisibleCameras.Where(cvm => cvm != null).ToArray();

            for (var i = 0; i < camerasToDisplay.Length; i++)
            {
                var cvm = camerasToDisplay[i];
                // Keeps the newest snapshots by Time, up to MaxSnapshotDisplay; for example, with
                // 7 snapshots and a maximum of 3, the three newest remain.
                var selectedSnapshots = this.CameraHandler.CurrentSnapshots
                    .Where(svm => svm.SystemId.Equals(cvm.SystemId) && svm.CameraId == cvm.Entity)
                    .OrderByDescending(svm => svm.Time)
                    .Take(this.CurrentVideoMode.MaxSnapshotDisplay)
                    .ToList();

                // The existing collection is cleared and refilled in place rather than replaced,
                // so bindings to SnapshotListing stay attached.
                cvm.SnapshotListing.Clear();
                foreach (var snapshotViewModel in selectedSnapshots)
                {
                    cvm.SnapshotListing.Add(snapshotViewModel);
                }

                // PageWillBeClosed sets this callback back to null for every available camera.
                cvm.JumpToSelectedSnapshot = this.ApplicationStateHandler.CaptureItemSelected;
            }
        }
    }
}
