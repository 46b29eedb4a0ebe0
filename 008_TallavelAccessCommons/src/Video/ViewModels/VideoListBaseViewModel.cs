/*
 * Abstract base view model for a video page that shows a fixed window of camera slots taken from a
 * longer camera list. PageWillBeOpened sizes the slot lists from the current VideoMode. It then
 * selects and sorts cameras into FullCameraList and passes the derived class's BuildCameraList
 * output through AddCameraViewModel, which subscribes each camera and requests streams for the
 * first slots. Later camera list updates are marshalled onto the dispatcher thread and handed to
 * the abstract add/remove hooks. The left and right commands shift the window through
 * AvailableCameras, cancelling streams for cameras that leave it and attaching decoders for those
 * that enter. PageWillBeClosed undoes all of this on the dispatcher thread.
 */
namespace Tallavel.Access.Commons.Video.ViewModels
{
    #region using

    using Tallavel.Access.Commons.Other;
    using Tallavel.Access.Commons.TallavelConnect.ViewModels;
    using Tallavel.Access.BusinessLogic;
    using Tallavel.Access.BusinessLogic.ConfigurationHandling;
    using SettingsFiles = Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles;
    using Tallavel.Access.BusinessLogic.Other;
    using Tallavel.Access.BusinessLogic.SubscriptionHandling;
    using Tallavel.Access.BusinessLogic.VideoHandling;
    using Tallavel.Access.BusinessLogic.VideoStreamHandling;
    using Tallavel.Access.ControlLibrary.Commands;
    using Tallavel.Access.Logging;
    using Tallavel.Access.VideoPlugin;
    using Tallavel.Access.VideoPlugin.Controls;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    #endregion /* Using */        

    public abstract class VideoListBaseViewModel : PageViewModelBase
    {
        #region Variables

        /// <summary>
        /// One logger shared by all instances, also exposed to derived classes through Logger.
        /// </summary>
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly ISubscriptionHandler subscriptionHandler;

        private VideoMode videoMode;

        private ObservableCollection<CameraViewModel> visibleCameras;

        /// <summary>
        /// One entry per visible slot, index-aligned with VisibleCameras; a null entry means no
        /// video control is attached to that slot yet.
        /// </summary>
        private List<VideoControl> currentVideoDisplays = new List<VideoControl>();

        private Boolean canScrollRight;
        private Boolean canScrollLeft = false;
        private Boolean isSnapshotPossible = false;

        /// <summary>
        /// Static, so this single lock object is shared by every instance of every derived class,
        /// not just one page.
        /// </summary>
        private static readonly Object syncObject = new Object();

        #endregion /* Variables */

        #region Constructor

        /// <summary>
        /// Only the factory is null-checked; applicationStateHandler is stored as given, even if
        /// null. All handlers come from the factory, and the availability event is hooked here,
        /// before any page is opened.
        /// </summary>
        protected VideoListBaseViewModel(IBusinessHandlerFactory businessHandlerFactory, IApplicationStateHandler applicationStateHandler)
        {
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }

            this.CameraHandler = businessHandlerFactory.CreateCameraHandler();
            this.ApplicationStateHandler = applicationStateHandler;
            this.SettingsHandler = businessHandlerFactory.CreateSettingsHandler();
            this.VideoStreamHandler = businessHandlerFactory.CreateVideoStreamHandler();
            this.subscriptionHandler = businessHandlerFactory.CreateSubscriptionHandler();

            this.VideoStreamHandler.LiveStreamVideoAvailabilityChanged += this.VideoStreamHandler_LiveStreamVideoAvailabilityChanged;

            // Both commands ignore their parameter and go through the virtual SwitchCameras, so a
            // derived class can change switching for both buttons in one place.
            this.RightButtonCommand = new RelayCommand(
                (param) =>
                {
                    this.OnRightButtonExecute();
                });

            this.LeftButtonCommand = new RelayCommand(
                (param) =>
                {
                    this.OnLeftButtonExecute();
                });
        }

        #endregion /* Constructor */

        #region Public Properties

        public ICommand LeftButtonCommand { private set; get; }

        public ICommand RightButtonCommand { private set; get; }

        /// <summary>
        /// PageWillBeOpened reads this mode's flags to choose the slot count and camera filter, so
        /// it should hold the intended mode before the page opens.
        /// </summary>
        public VideoMode CurrentVideoMode
        {
            get { return this.videoMode; }
            set
            {
                if (Equals(this.videoMode, value))
                {
                    return;
                }

                this.videoMode = value;
                this.OnPropertyChanged(nameof(CurrentVideoMode));
            }
        }

        public override String DisplayName
        {
            get { return "VideoListBaseViewModel"; }
        }

        public ObservableCollection<CameraViewModel> AvailableCameras { get; } = new ObservableCollection<CameraViewModel>();

        protected List<CameraViewModel> FullCameraList { get; } = new List<CameraViewModel>();

        /// <summary>
        /// Rebuilt with null placeholders on every open, so that AddCameraViewModel and the switch
        /// methods can assign by index rather than append.
        /// </summary>
        public ObservableCollection<CameraViewModel> VisibleCameras
        {
            get { return visibleCameras; }
            protected set
            {
                if (Equals(this.VisibleCameras, value))
                {
                    return;
                }

                visibleCameras = value;
                this.OnPropertyChanged(nameof(VisibleCameras));
            }
        }

        /// <summary>
        /// Computed from AvailableCameras, so change notification is never automatic; it is raised
        /// by hand in the update and availability handlers.
        /// </summary>
        public int CameraCount
        {
            get { return this.AvailableCameras.Count; }
        }

        public Boolean CanScrollRight 
        {
            get { return this.canScrollRight; }
            protected set 
            {
                if( this.canScrollRight == value)
                {
                    return;
                }

                this.canScrollRight = value;
                this.OnPropertyChanged(nameof(CanScrollRight));
            }
        }
        
        public Boolean CanScrollLeft 
        {
            get { return this.canScrollLeft; }
            protected set
            {
                if (this.canScrollLeft == value)
                {
                    return;
                }

                this.canScrollLeft = value;
                this.OnPropertyChanged(nameof(CanScrollLeft));
            }
        }

        public Boolean IsSnapshotPossible
        {
            get { return this.isSnapshotPossible; }

            set
            {
                if (this.isSnapshotPossible == value)
                {
                    return;
                }

                this.isSnapshotPossible = value;
                this.OnPropertyChanged(nameof(IsSnapshotPossible));
            }
        }

        #endregion /* Public Properties */

        #region Protected Properties
        protected ISettingsHandler SettingsHandler { get; }

        protected ICameraHandler CameraHandler { get; }

        protected IVideoStreamHandler VideoStreamHandler { get; }

        protected IApplicationStateHandler ApplicationStateHandler { get; }

        protected ILog Logger { get { return VideoListBaseViewModel.logger; } }

        /// <summary>
        /// Replaced wholesale in PageWillBeOpened; individual slots are changed in place by
        /// ApplyVideoDisplayUpdate and the switch methods.
        /// </summary>
        protected List<VideoControl> CurrentVideoDisplays
        {
            get { return this.currentVideoDisplays; }
            set
            {
                if (Equals(this.CurrentVideoDisplays, value))
                {
                    return;
                }

                this.currentVideoDisplays = value;
                this.OnPropertyChanged(nameof(CurrentVideoDisplays));
            }
        }


        protected Object SyncObject { get { return VideoListBaseViewModel.syncObject; } }

        #endregion /* Protected Properties */
                    
        #region Public Methods

        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Rebuilds the camera lists from scratch on every open, so opening twice does not
        /// duplicate entries.
        /// </summary>
        public override void PageWillBeOpened()
        {
            logger.Info("Preparing video list base viewmodel");

            // Active camera area is tested first, so a mode flagged as both active area and scan
            // gets two slots, not one; any other mode gets four.
            if (this.CurrentVideoMode.IsActiveCameraArea)
            {
                this.VisibleCameras = new ObservableCollection<CameraViewModel>() { null, null };
                this.CurrentVideoDisplays = new List<VideoControl>() { null, null };
            }
            else if (this.CurrentVideoMode.IsScanMode)
            {
                this.VisibleCameras = new ObservableCollection<CameraViewModel>() { null };
                this.CurrentVideoDisplays = new List<VideoControl>() { null };
            }
            else
            {
                this.VisibleCameras = new ObservableCollection<CameraViewModel>() { null, null, null, null };
                this.CurrentVideoDisplays = new List<VideoControl>() { null, null, null, null };
            }

            // The update handler is detached before the lists are cleared and rebuilt, and
            // reattached afterwards, so an update can't touch half-built lists; the -= before +=
            // also keeps repeated opens from hooking it twice.
            this.AvailableCameras.Clear();
            this.FullCameraList.Clear();
            this.CameraHandler.CameraListUpdated -= this.CameraHandler_CameraListUpdated;

            CameraViewModel[] cameras;
            // Selection by mode and settings: scan mode with FavoritesOnly takes favorites by
            // name; scan mode with CustomList takes scanned cameras by ScanIndex or name; non-scan
            // modes take all cameras or only favorites, depending on ShowHomeFavoritesOnly (active
            // area) or LiveModeFavoritesOnly, sorted by SortIndex or name. Any other scan setting
            // falls through to all cameras by name.
            if (this.CurrentVideoMode.IsScanMode && this.SettingsHandler.VideoSettings.ScanMode.Equals(SettingsFiles.ScanMode.FavoritesOnly))
            {
                logger.Debug("VideoListBaseViewModel: IsScanMode and FavoritesOnly");
                cameras = this.CameraHandler.CurrentCameras
                    .Where(x => x.IsFavorite)
                    .OrderBy(x => x.DisplayName)
                    .ToArray();
            }
            else if (this.CurrentVideoMode.IsScanMode && this.SettingsHandler.VideoSettings.ScanMode.Equals(SettingsFiles.ScanMode.CustomList))
            {
                logger.Debug("VideoListBaseViewModel: IsScanMode and CustomList");
                var tempCameraList = this.CameraHandler.CurrentCameras.Where(x => x.IsScanned);
                cameras = this.SettingsHandler.VideoSettings.UseCustomSortInScanMode ?
                    tempCameraList
                    .OrderBy(x => x.ScanIndex)
                    .ToArray() :
                    tempCameraList
                    .OrderBy(x => x.DisplayName)
                    .ToArray();
            }
            else if (!this.CurrentVideoMode.IsScanMode && this.CurrentVideoMode.IsActiveCameraArea)
            {
                logger.Debug("VideoListBaseViewModel: IsActiveCameraArea and ShowHomeFavoritesOnly '{0}'", this.SettingsHandler.VideoSettings.ShowHomeFavoritesOnly);
                var tempCameraList = this.SettingsHandler.VideoSettings.ShowHomeFavoritesOnly ?
                     this.CameraHandler.CurrentCameras.Where(x => x.IsFavorite) :
                     this.CameraHandler.CurrentCameras;
                cameras = this.SettingsHandler.VideoSettings.UseCustomSortInLiveMode ?
                    tempCameraList
                    .OrderBy(x => x.SortIndex)
                    .ToArray() :
                    tempCameraList
                    .OrderBy(x => x.DisplayName)
                    .ToArray();
            }
            else if (!this.CurrentVideoMode.IsScanMode && !this.CurrentVideoMode.IsActiveCameraArea)
            {
                logger.Debug("VideoListBaseViewModel: IsScanMode and no IsActiveCameraArea and LiveModeFavoritesOnly '{0}'", this.SettingsHandler.VideoSettings.LiveModeFavoritesOnly);

                var tempCameraList = this.SettingsHandler.VideoSettings.LiveModeFavoritesOnly ?
                     this.CameraHandler.CurrentCameras.Where(x => x.IsFavorite) :
                     this.CameraHandler.CurrentCameras;
                cameras = this.SettingsHandler.VideoSettings.UseCustomSortInLiveMode ?
                    tempCameraList
                    .OrderBy(x => x.SortIndex)
                    .ToArray() :
                    tempCameraList
                    .OrderBy(x => x.DisplayName)
                    .ToArray();
            }
            else
            {
                logger.Debug("VideoListBaseViewModel: Simply dump all cameras into the list");
                cameras = this.CameraHandler.CurrentCameras
                    .OrderBy(x => x.DisplayName)
                    .ToArray();
            }

            logger.Debug("VideoListBaseViewModel: FullCameraList contains '{0}' cameras", cameras.Length);
            this.FullCameraList.AddRange(cameras);

            // Counts the slots filled so far; AddCameraViewModel advances it only when it actually
            // places a camera in a slot.
            Int32 index = 0;

            // The cameras actually shown come from the derived BuildCameraList, not directly from
            // the array chosen above.
            foreach (var cameraViewModel in this.BuildCameraList())
            {
                this.AddCameraViewModel(cameraViewModel, ref index);
            }

            this.CameraHandler.CameraListUpdated += this.CameraHandler_CameraListUpdated;

            base.PageWillBeOpened();
        }

        /// <summary>
        /// Teardown must touch UI-bound collections, so off the UI thread it is posted
        /// asynchronously and may finish after this method returns.
        /// </summary>
        public override void PageWillBeClosed()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.ReleaseVideoListBaseViewModel();
            }
            else
            {
                this.Dispatcher.BeginInvoke(
                    new Action(this.ReleaseVideoListBaseViewModel));
            }
        }
        #endregion /* Public Methods*/

        #region Internal Private Methods

        /// <summary>
        /// Order matters: the update handler is detached first so no update re-adds cameras while
        /// the lists are being emptied.
        /// </summary>
        private void ReleaseVideoListBaseViewModel()
        {
            logger.Info("Release video list base viewmodel");

            this.CameraHandler.CameraListUpdated -= this.CameraHandler_CameraListUpdated;

            // Iterates a copy so the collection can be cleared afterwards; each available camera
            // gets one unsubscribe to match its subscribe in AddCameraViewModel.
            foreach (var camera in this.AvailableCameras.ToArray())
            {
                this.subscriptionHandler.UnsubscribeDoorCamera(camera.Entity);
            }

            this.AvailableCameras.Clear();
            this.FullCameraList.Clear();

            // The visible cameras are copied before the collection is cleared, leaving it with
            // zero slots until the next PageWillBeOpened recreates the placeholders.
            var cvms = this.VisibleCameras.ToArray();
            this.VisibleCameras.Clear();
            foreach (var cvm in cvms)
            {
                if (cvm != null)
                {
                    cvm.VideoAvailability = VideoAvailability.NoVideoAvailable;

                    this.VideoStreamHandler.CancelVideoStream(cvm.SystemId, cvm.Entity, out LiveStream stream);
                    cvm.SnapshotListing.Clear();
                }
            }
            // Display controls are kept but lose their decoders, so no stream keeps rendering into
            // them after close.
            foreach (var videoDisplay in this.CurrentVideoDisplays.Where(videoDisplay => videoDisplay != null))
            {
                videoDisplay.VideoDecoder = null;
            }

            base.PageWillBeClosed();
        }

        #endregion /* Internal Private Methods */

        #region Protected Methods

        /// <summary>
        /// Any direction other than Right is treated as Left.
        /// </summary>
        protected virtual void SwitchCameras(SwitchingDirection direction)
        {
            if (direction == SwitchingDirection.Right)
            {
                this.ExecuteCameraSwitchRight();
            }
            else
            {
                this.ExecuteCameraSwitchLeft();
            }
        }

        /// <summary>
        /// Called once per open; its result is fed in order through AddCameraViewModel, so its
        /// order decides which cameras fill the first slots.
        /// </summary>
        protected abstract IEnumerable<CameraViewModel> BuildCameraList();

        /// <summary>
        /// index must be a valid slot of CurrentVideoDisplays. A null value with an existing
        /// control detaches that control's decoder and empties the slot; otherwise the slot takes
        /// value, and if a camera sits in it, that camera's live stream decoder is attached.
        /// </summary>
        protected void ApplyVideoDisplayUpdate(VideoControl value, Int32 index)
        {
            if (value == null && this.CurrentVideoDisplays[index] != null)
            {
                this.CurrentVideoDisplays[index].VideoDecoder = null;
                this.CurrentVideoDisplays[index] = null;
                return;
            }

            if (this.CurrentVideoDisplays[index] == null && value != null)
            {
                this.CurrentVideoDisplays[index] = value;
            }

            if (this.CurrentVideoDisplays[index] != null && value != null && this.CurrentVideoDisplays[index] != value)
            {
                this.CurrentVideoDisplays[index] = value;
            }

            // The slot lists are separate collections, so the camera lookup is bounded by
            // VisibleCameras, which is empty after close.
            if (index < this.VisibleCameras.Count)
            {
                var vm = this.VisibleCameras[index];
                if (vm != null && this.CurrentVideoDisplays[index] != null)
                {
                    var stream = this.VideoStreamHandler.GetLiveStream(vm.SystemId, vm.Entity);
                    this.CurrentVideoDisplays[index].VideoDecoder = stream.VideoDecoder;
                }
            }

            // Leaves the slot holding exactly value, whatever the branches above did.
            this.CurrentVideoDisplays[index] = value;
        }

        /// <summary>
        /// Raised by the stream handler, possibly off the UI thread; Invoke blocks until the
        /// matching visible camera has been updated on the dispatcher thread.
        /// </summary>
        protected virtual void VideoStreamHandler_LiveStreamVideoAvailabilityChanged(Object sender, EventArgs<LiveStream> e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // A match needs the same SystemId and an Entity equal under ordinal
                // case-insensitive comparison; null placeholder slots are skipped, and a stream
                // for a camera not visible is ignored.
                var vm = this.VisibleCameras?.Where(x => x != null)?.FirstOrDefault(c => c.SystemId.Equals(e.Value.SystemId) && c.Entity.Equals(e.Value.Entity, StringComparison.OrdinalIgnoreCase));
                if (vm == null) { return; }

                vm.VideoAvailability = e.Value.IsVideoAvailable ? VideoAvailability.VideoAvailable : VideoAvailability.NoVideoAvailable;
            }));

            this.OnPropertyChanged(nameof(this.CameraCount));
        }

        /// <summary>
        /// Runs the whole update on the dispatcher thread: when called from another thread it
        /// re-posts itself with the same sender and arguments and returns.
        /// </summary>
        private void CameraHandler_CameraListUpdated(Object sender, ListUpdatedEventArgs<CameraViewModel> e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                logger.Debug("Updated added '{0}' and removed '{1}' or updated '{2}' cameras", e.AddedItems.Count, e.DeletedItems.Count, e.UpdatedItems.Count);

                // FullCameraList is updated before the derived hooks run, so they see the new
                // list; UpdatedItems are only logged here.
                this.FullCameraList.AddRange(e.AddedItems);
                this.FullCameraList.RemoveAll(x => e.DeletedItems.Contains(x));

                this.AddCameraViewModels(e.AddedItems);
                this.RemoveCameraViewModels(e.DeletedItems);
                this.OnPropertyChanged(nameof(this.CameraCount));
            }
            else
            {
                this.Dispatcher.BeginInvoke(new EventHandler<ListUpdatedEventArgs<CameraViewModel>>(this.CameraHandler_CameraListUpdated), sender, e);
            }
        }

        /// <summary>
        /// Called on the dispatcher thread with the cameras just added to FullCameraList; the
        /// matching remove hook gets those just removed.
        /// </summary>
        protected abstract void AddCameraViewModels(IReadOnlyList<CameraViewModel> addedCameras);

        protected abstract void RemoveCameraViewModels(IReadOnlyList<CameraViewModel> removedCameras);

        /// <summary>
        /// Adds a camera to AvailableCameras once and subscribes it once. It also fills slot index
        /// while free slots remain below VisibleCameraCount, requesting its stream and advancing
        /// index. A duplicate camera is neither re-subscribed nor shown twice.
        /// </summary>
        private void AddCameraViewModel(CameraViewModel cvm, ref Int32 index)
        {
            /* Available */
            if (!this.AvailableCameras.Contains(cvm))
            {
                // The subscription is tied to the first insertion, matching the single unsubscribe
                // per camera in ReleaseVideoListBaseViewModel.
                this.AvailableCameras.Add(cvm);
                /* Subscribe */
                this.subscriptionHandler.SubscribeDoorCamera(cvm.Entity);
            }

            /* Visible */
            if (this.VisibleCameras.Contains(cvm) || index >= this.CurrentVideoMode.VisibleCameraCount)
            {
                // A camera already visible, or one arriving after all VisibleCameraCount slots are
                // filled, stays available but gets no slot and no stream request.
                return;
            }

            this.VisibleCameras[index] = cvm;
            this.VideoStreamHandler.RequestVideoStream(cvm.SystemId, cvm.Entity, false);
            ++index;
        }

        private void OnRightButtonExecute()
        {
            this.SwitchCameras(SwitchingDirection.Right);
        }

        private void OnLeftButtonExecute()
        {
            this.SwitchCameras(SwitchingDirection.Left);
        }

        /// <summary>
        /// Moves the window back by SwitchingCameraCount positions from the first visible camera;
        /// IndexOf yields -1 when slot 0 is empty.
        /// </summary>
        private void ExecuteCameraSwitchLeft()
        {
            logger.Debug("Switching camera to the left");
            var index = this.AvailableCameras.IndexOf(this.VisibleCameras[0]);
            index -= this.CurrentVideoMode.SwitchingCameraCount;

            var newCameras = new List<CameraViewModel>();

            // In the active camera area the old first camera is kept and the camera before it is
            // put in front, wrapping to the end. For example, with 5 cameras, slot 0 holding
            // camera 0 and SwitchingCameraCount 1, index -1 wraps to 4, giving [camera 4, camera
            // 0].
            if (this.CurrentVideoMode.IsActiveCameraArea)
            {
                newCameras.Add(this.VisibleCameras[0]);
                if (index < 0)
                {
                    index = this.AvailableCameras.Count - 1;
                }

                if (this.AvailableCameras.Count > index)
                {
                    newCameras.Add(this.AvailableCameras[index]);
                    newCameras.Reverse();
                }
            }
            else
            {
                // Outside the active area, consecutive cameras are taken from the computed index
                // upward, with no wrap-around, until VisibleCameraCount are collected.
                do
                {
                    newCameras.Add(this.AvailableCameras[index++]);
                }

                while (newCameras.Count < this.CurrentVideoMode.VisibleCameraCount);
            }

            // Each camera leaving the window has its stream cancelled; it is first marked as
            // having no video only when the stream's Counter is 1.
            foreach (var dc in this.VisibleCameras.Except(newCameras).ToArray())
            {
                if (dc != null)
                {
                    if (this.VideoStreamHandler.GetLiveStream(dc.SystemId, dc.Entity).Counter == 1)
                    {
                        dc.VideoAvailability = VideoAvailability.NoVideoAvailable;
                    }

                    this.VideoStreamHandler.CancelVideoStream(dc.SystemId, dc.Entity, out LiveStream stream);
                }
            }
            // Assigns one new camera per slot. A slot with a display gets the stream's decoder and
            // its real availability; a slot without one is marked as having no video.
            for (Int32 i = 0; i < this.CurrentVideoMode.VisibleCameraCount; i++)
            {
                var camera = newCameras[i];
                var stream = this.VideoStreamHandler.GetLiveStream(camera.SystemId, camera.Entity);
                // When CallVideos is positive and equals Counter, Counter is raised by one before
                // the camera is shown here.
                if (stream.CallVideos > 0 && stream.CallVideos == stream.Counter)
                {
                    ++stream.Counter;
                }

                this.VisibleCameras[i] = camera;
                if (this.CurrentVideoDisplays[i] != null)
                {
                    this.CurrentVideoDisplays[i].VideoDecoder = stream.VideoDecoder;
                    camera.VideoAvailability = stream.IsVideoAvailable ? VideoAvailability.VideoAvailable : VideoAvailability.NoVideoAvailable;
                }
                else
                {
                    camera.VideoAvailability = VideoAvailability.NoVideoAvailable;
                }
            }
        }

        /// <summary>
        /// Advances the window from the first visible camera by one, or by two in four-video mode;
        /// an empty slot 0 gives IndexOf -1, so the start is 0 or 1.
        /// </summary>
        private void ExecuteCameraSwitchRight()
        {
            logger.Debug("Switching camera to the right");
            var index = this.AvailableCameras.IndexOf(this.VisibleCameras[0]) + 1;
            if (this.CurrentVideoMode.VideoLiveMode == VideoDisplayMode.FourVideoMode)
            {
                ++index;
            }

            var newCameras = new List<CameraViewModel>();

            // A start past the end wraps to the first camera.
            if (index >= this.AvailableCameras.Count)
            {
                index = 0;
            }

            // Collects up to VisibleCameraCount cameras. Reaching the end wraps to 0 in the active
            // area and stops otherwise. For example, with 3 cameras, slot 0 on camera 2 and two
            // slots, the start 3 wraps to 0, giving [camera 0, camera 1]; with 5 cameras in
            // four-video mode and slot 0 on camera 2, the start is 4 and only [camera 4] is taken.
            do
            {
                newCameras.Add(this.AvailableCameras[index++]);

                if (index >= this.AvailableCameras.Count)
                {
                    if (this.CurrentVideoMode.IsActiveCameraArea)
                    {
                        index = 0;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            while (newCameras.Count < this.CurrentVideoMode.VisibleCameraCount);

            // Same cancellation rule as for the left switch: only cameras no longer in the window
            // lose their streams.
            foreach (var dc in this.VisibleCameras.Except(newCameras).ToArray())
            {
                if (dc != null)
                {
                    if (this.VideoStreamHandler.GetLiveStream(dc.SystemId, dc.Entity).Counter == 1)
                    {
                        dc.VideoAvailability = VideoAvailability.NoVideoAvailable;
                    }

                    this.VideoStreamHandler.CancelVideoStream(dc.SystemId, dc.Entity, out LiveStream stream);
                }
            }

            for (Int32 i = 0; i < this.CurrentVideoMode.VisibleCameraCount; i++)
            {
                // When fewer cameras were found than slots, the remaining slots are emptied and
                // their decoders detached, bounded by the current slot count.
                if (i >= newCameras.Count)
                {
                    if (i < this.VisibleCameras.Count)
                    {
                        this.VisibleCameras[i] = null;
                        if (this.CurrentVideoDisplays[i] != null)
                        {
                            this.CurrentVideoDisplays[i].VideoDecoder = null;
                        }
                    }
                    continue;
                }

                var camera = newCameras[i];
                var stream = this.VideoStreamHandler.GetLiveStream(camera.SystemId, camera.Entity);
                // Same Counter adjustment as for the left switch, applied before the camera and
                // its decoder are placed in the slot.
                if (stream.CallVideos > 0 && stream.CallVideos == stream.Counter)
                {
                    ++stream.Counter;
                }

                this.VisibleCameras[i] = camera;
                if (CurrentVideoDisplays[i] != null)
                {
                    this.CurrentVideoDisplays[i].VideoDecoder = stream.VideoDecoder;
                    camera.VideoAvailability = stream.IsVideoAvailable ? VideoAvailability.VideoAvailable : VideoAvailability.NoVideoAvailable;
                }
                else
                {
                    camera.VideoAvailability = VideoAvailability.NoVideoAvailable;
                }
            }
        }

        #endregion /* Private Methods */
    }
}
