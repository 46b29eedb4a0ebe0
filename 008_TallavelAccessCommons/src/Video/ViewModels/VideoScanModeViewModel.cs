/*
 * Shows the available cameras one after another in a single display, advancing a millisecond
 * playback position on a one-second timer and switching right whenever that position reaches a
 * multiple of the display interval. Seeking through PlaybackTime maps a position back to a camera
 * and swaps the stream directly. PageWillBeOpened reads the settings and wires both timers, so it
 * must come before scanning, and PageWillBeClosed stops and unwires them. Timer callbacks are
 * re-queued on the Dispatcher before they touch state. A second timer blocks snapshots for a set
 * time after one is taken, and a per-camera context menu offers scan, snapshot, call, door light
 * and door opener actions.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using System.Windows.Input;
using System.Windows.Markup;
using Gu.Localization;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.BusinessLogic.StatePointHandling;
using Tallavel.Access.BusinessLogic.VideoHandling;
using Tallavel.Access.BusinessLogic.VideoStreamHandling;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Commons.Video.Converters;
using Tallavel.Access.Localization.SupportedLanguages;
using Tallavel.Access.Logging;
using Tallavel.Access.VideoPlugin.Controls;

namespace Tallavel.Access.Commons.Video.ViewModels
{
    /// <summary>
    ///     This VM is used for the video scan window. All available cameras will be displayed one camera after another.
    /// </summary>
    public class VideoScanModeViewModel : VideoListBaseViewModel
    {
        #region Private Fields

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Ticks every second while the scan runs. Its handler is attached in PageWillBeOpened only
        /// when there is more than one camera, and OnIsScanRunningChanged and PageWillBeClosed stop
        /// it.
        /// </summary>
        private readonly System.Timers.Timer scanTimer = new System.Timers.Timer();
        /// <summary>
        /// Started after each snapshot. When it fires, it stops itself and re-evaluates
        /// IsSnapshotPossible, so snapshots stay blocked for SnapshotBlockTime seconds.
        /// </summary>
        private readonly System.Timers.Timer snapshotTimer = new System.Timers.Timer();

        private bool contextMenuEnabled = true;

        private bool _isScanRunning;
        private bool _isCameraSelected;
        private bool _canScanCameras;
        /// <summary>
        /// Scan position in milliseconds, from 0 up to about TotalTime. The setter rounds it to
        /// whole seconds, and each timer tick adds the timer interval of 1000.
        /// </summary>
        private double _playbackTime;
        /// <summary>
        /// Seconds each camera is shown. PageWillBeOpened forces it to be positive, and
        /// MoveToCamera and ScanTimer_Elapsed use it as a divisor.
        /// </summary>
        private int _displayTimeInSeconds;
        private int _snapshotBlockTimeInSeconds;
        /// <summary>
        /// Copied from AppCommons.AllowSnapshots on each page open; it gates the snapshot menu item
        /// and UpdateIsSnapshotPossible.
        /// </summary>
        private bool _areSnapshotsAllowed;

        private readonly IContactHandler contactHandler;
        private readonly ICallHandler callHandler;
        private readonly IStatePointHandler statePointHandler;

        private readonly AppCommons commons;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the call, contact and state point handlers from the factory once; the
        /// double-click, selection and context menu paths reuse them.
        /// </summary>
        public VideoScanModeViewModel(IBusinessHandlerFactory businessHandlerFactory, IApplicationStateHandler applicationStateHandler, AppCommons appCommons)
            : base(businessHandlerFactory, applicationStateHandler)
        {
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException("businessHandlerFactory");
            }
            
            if (applicationStateHandler == null)
            {
                throw new ArgumentNullException("applicationStateHandler");
            }

            Logger.Info("Initiating new instance");

            callHandler = businessHandlerFactory.CreateCallHandler();
            contactHandler = businessHandlerFactory.CreateContactHandler();
            statePointHandler = businessHandlerFactory.CreateStatePointHandler();

            commons = appCommons;

            // A single display flagged as scan mode and not as an active camera area.
            CurrentVideoMode = new VideoMode(VideoDisplayMode.SingleVideoMode)
                {
                    IsActiveCameraArea = false,
                	IsScanMode = true
                };
			
			SaveCommand = new RelayCommand(OnSaveCommand);
            CameraDoubleClickCommand = new RelayCommand(OnCameraDoubleClick);
            ContextActionsOpeningCommand = new RelayCommand(OnContextActionsOpening);
        }

        #endregion

        #region Properties

        #region Commands

		public ICommand SaveCommand { get; private set; }
        public ICommand CameraDoubleClickCommand { get; private set; }
        public ICommand ContextActionsOpeningCommand { get; private set; }

        #endregion

        #region Other Properties

        /// <summary>
        /// Cleared and refilled each time the context menu opens.
        /// </summary>
        public ObservableCollection<TallavelContextMenuItem<CameraViewModel>> ContextActions { get; private set; } = new ObservableCollection<TallavelContextMenuItem<CameraViewModel>>();

        public override string DisplayName
        {
            get { return "VideoScanModeViewModel"; }
        }

        public virtual bool ContextMenuEnabled
        {
            get { return contextMenuEnabled; }
            set
            {
                if (contextMenuEnabled == value)
                {
                    return;
                }
                contextMenuEnabled = value;
                OnPropertyChanged("ContextMenuEnabled");
            }
        }

        public bool CanScanCameras
        {
            get { return _canScanCameras; }
            set
            {
                if (_canScanCameras == value)
                {
                    return;
                }
                _canScanCameras = value;
                OnPropertyChanged("CanScanCameras");
            }
        }

        public bool IsScanRunning
        {
            get { return _isScanRunning; }
            set
            {
                if (_isScanRunning == value)
                {
                    return;
                }

                _isScanRunning = value;
                // Starts or stops scanTimer before listeners hear of the change.
                OnIsScanRunningChanged();
                OnPropertyChanged("IsScanRunning");
            }
        }

        public double TotalTime
        {
            // Full scan length in milliseconds: for example, 4 cameras shown for 10 seconds each
            // give 4 × 10 × 1000 = 40000. Change notification for it is raised by hand wherever
            // the camera list or the interval changes.
            get { return AvailableCameras.Count * _displayTimeInSeconds * 1000; }
        }

        public double PlaybackTime
        {
            get { return _playbackTime; }
            set
            {
                if (_playbackTime == value)
                {
                    return;
                }

                // Truncates to whole seconds, so 12345 becomes 12000. The early-return check
                // compares the raw value, so a new value inside the same second still passes and
                // moves to the camera again.
                _playbackTime = value - (value % 1000);
                OnPropertyChanged("PlaybackTime");
                // A user seek jumps straight to the camera for the new position instead of waiting
                // for the timer.
                MoveToCamera();
            }
        }

        public VideoControl FirstVideoDisplay
        {
            // Scan mode works with the first display only; the setter hands a new control to the
            // base class at index 0.
            get { return CurrentVideoDisplays[0]; }
            set
            {
                if (Equals(FirstVideoDisplay, value))
                {
                    return;
                }

                ApplyVideoDisplayUpdate(value, 0);
                OnPropertyChanged("FirstVideoDisplay");
            }
        }

        [DependsOn("VisibleCameras")]
        public bool IsCameraOneVisible
        {
            // False when no camera slot exists or when the first slot is empty.
            get { return VisibleCameras.Any() && (VisibleCameras[0] != null); }
        }

        public int FirstCameraIndex
        {
            get
            {
                if (!VisibleCameras.Any())
                {
                    return 0;
                }
                // One-based position of the shown camera in AvailableCameras, for display; it is 0
                // when nothing is visible.
                return AvailableCameras.IndexOf(VisibleCameras[0]) + 1;
            }
        }

        public bool IsCameraSelected
        {
            get { return _isCameraSelected; }
            set
            {
                if (_isCameraSelected == value)
                {
                    return;
                }

                _isCameraSelected = value;
                // Pushes the selection to the call handler before listeners are notified.
                OnIsCameraSelectedChanged();
                OnPropertyChanged("IsCameraSelected");
            }
        }

        #endregion

        #endregion

        #region Methods

        #region Overrides

        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Re-queues itself on the Dispatcher when called from another thread, then configures
        /// everything under SyncObject.
        /// </summary>
        public override void PageWillBeOpened()
        {
            if (Dispatcher.CheckAccess())
            {
                lock (SyncObject)
                {
                    // Detaching first keeps repeated opens from attaching the tick handler twice.
                    scanTimer.Elapsed -= ScanTimer_Elapsed;

                    _areSnapshotsAllowed = commons.AllowSnapshots;

                    base.PageWillBeOpened();

                    // With zero or one camera no tick handler is attached, so running the scan
                    // switches nothing.
                    CanScanCameras = (AvailableCameras.Count > 1);
                    // Written to the field so that the position resets without the setter calling
                    // MoveToCamera.
                    _playbackTime = 0;

                    _displayTimeInSeconds = SettingsHandler.VideoSettings.ScanChangeInterval;
                    // A non-positive interval falls back to 10 seconds, as in the porter's desk scan.
                    if (_displayTimeInSeconds <= 0)
                    {
                        _displayTimeInSeconds = 10;
                    }
                    _snapshotBlockTimeInSeconds = SettingsHandler.VideoSettings.SnapshotBlockTime;

                    // Every open starts paused; if the scan was running, this also stops the
                    // timer.
                    IsScanRunning = false;

                    if (CanScanCameras)
                    {
                        // One-second ticks; each tick adds this interval to _playbackTime.
                        scanTimer.Interval = 1*1000;
                        scanTimer.Elapsed += ScanTimer_Elapsed;
                    }

                    snapshotTimer.Elapsed += SnapshotTimer_Elapsed;
                    // Snapshot block in milliseconds; for example, 5 seconds gives 5000.
                    snapshotTimer.Interval = _snapshotBlockTimeInSeconds*1000;

                    // Snapshots start enabled exactly when the application allows them, before the
                    // shown camera's state is checked.
                    IsSnapshotPossible = _areSnapshotsAllowed;

                    // Raised once both the camera count and the interval are known.
                    OnPropertyChanged("TotalTime");
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(PageWillBeOpened));
            }
        }

        /// <summary>
        /// Runs synchronously on the Dispatcher, so both timers are stopped and unwired before the
        /// base class closes the page.
        /// </summary>
        public override void PageWillBeClosed()
        {
            Dispatcher.Invoke(new Action(() =>
                {
                    lock (SyncObject)
                    {
                        scanTimer.Stop();
                        scanTimer.Elapsed -= ScanTimer_Elapsed;

                        snapshotTimer.Stop();
                        snapshotTimer.Elapsed -= SnapshotTimer_Elapsed;

                        base.PageWillBeClosed();
                    }
                }));
        }

        protected override void SwitchCameras(SwitchingDirection direction)
        {
            base.SwitchCameras(direction);

            // The base call changes the visible camera, so the one-based index is refreshed.
            OnPropertyChanged("FirstCameraIndex");
        }

        /// <summary>
        /// Favorite keeps favourites, Custom keeps cameras marked IsScanned, and any other mode
        /// keeps all cameras. With UseCustomSortInScanMode the result is ordered by ScanIndex, and
        /// OrderBy keeps the original order among equal indexes.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<CameraViewModel> BuildCameraList()
        {
            var vs = SettingsHandler.VideoSettings;

            System.Collections.Generic.List<CameraViewModel> result;
            
            if (vs.ScanMode == ScanMode.Favorite)
            {
                result = FullCameraList.Where(cvm => cvm.IsFavorite).ToList();
            }
            else if (vs.ScanMode == ScanMode.Custom)
            {
                result = FullCameraList.Where(cvm => cvm.IsScanned).ToList();
            }
            else
            {
                result = FullCameraList.ToList();
            }

            if (vs.UseCustomSortInScanMode)
            {
                return result.OrderBy(cvm => cvm.ScanIndex).ToList();
            }

            return result;
        }

        /// <summary>
        /// Applies the same scan mode filter to new cameras but appends them at the end without the
        /// ScanIndex sort, then refreshes TotalTime.
        /// </summary>
        protected override void AddCameraViewModels(System.Collections.Generic.IReadOnlyList<CameraViewModel> addedCameras)
        {
            var vs = SettingsHandler.VideoSettings;
            System.Collections.Generic.List<CameraViewModel> cameras;

            if (vs.ScanMode == ScanMode.Favorite)
            {
                cameras = addedCameras.Where(cvm => cvm.IsFavorite).ToList();
            }
            else if (vs.ScanMode == ScanMode.Custom)
            {
                cameras = addedCameras.Where(cvm => cvm.IsScanned).ToList();
            }
            else
            {
                cameras = addedCameras.ToList();
            }

            foreach (var camera in cameras)
            {
                AvailableCameras.Add(camera);
            }

			OnPropertyChanged("TotalTime");
        }

        /// <summary>
        /// Marks every removed camera unavailable, whether or not it was in the scan, and drops it
        /// from AvailableCameras when present.
        /// </summary>
        protected override void RemoveCameraViewModels(System.Collections.Generic.IReadOnlyList<CameraViewModel> removedCameras)
        {
            if (removedCameras == null)
            {
                throw new ArgumentNullException("removedCameras");
            }

			CameraViewModel visibleCamera = null;

            foreach (var camera in removedCameras)
            {
                camera.VideoAvailability = VideoAvailability.Unavailable;

                if (AvailableCameras.Contains(camera))
                {
                    AvailableCameras.Remove(camera);
                }

                if (VisibleCameras.Contains(camera))
                {
                    visibleCamera = camera;
                }
            }
			
			// If a shown camera was removed, one scan tick is run by hand. It adds one timer
			// interval to the position and switches only if that lands on a display interval
			// boundary.
			if(visibleCamera != null)
			{
				ScanTimer_Elapsed(scanTimer, null);
			}

            OnPropertyChanged("TotalTime");
        }

        /// <summary>
        /// Marshals the base handling onto the Dispatcher, then rechecks whether a snapshot is
        /// possible for the shown camera.
        /// </summary>
        protected override void VideoStreamHandler_LiveStreamVideoAvailabilityChanged(object sender, EventArgs<LiveStream> e)
        {
            Dispatcher.Invoke(new Action(() =>
                {
                    base.VideoStreamHandler_LiveStreamVideoAvailabilityChanged(sender, e);

                    UpdateIsSnapshotPossible();
                }));
        }

        #endregion

        #region Scan Mode Methods

        private void OnIsScanRunningChanged()
        {
            if (!IsScanRunning)
            {
                logger.Debug("Stopping/pausing camera scan mode.");
                scanTimer.Stop();
                return;
            }

            logger.Debug("Starting/resuming camera scan mode.");
            scanTimer.Start();
        }

        /// <summary>
        /// Does its work only on the UI thread. From a pool thread it stops the timer and queues
        /// itself, so no further ticks arrive until this one has run. On the UI thread it advances
        /// the position, switches when due and restarts the timer.
        /// </summary>
        private void ScanTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var timer = sender as Timer;

            if (timer == null)
                return;

            if (Dispatcher.CheckAccess())
            {
                _playbackTime += timer.Interval;

                // Switches when the position is a multiple of the interval; with 10 seconds per
                // camera that happens at 10000, 20000 and so on.
                if (((int) _playbackTime % (_displayTimeInSeconds*1000)) == 0)
                {
                    logger.Debug("Switching to next scanned camera");
                    SwitchCameras(SwitchingDirection.Right);
                    UpdateIsSnapshotPossible();
                }

                // Wraps after passing the end. With 3 cameras at 10 seconds, TotalTime is 30000,
                // so the switch at 30000 still happens and the tick at 31000 resets the position
                // to 0.
                if ((_playbackTime > TotalTime))
                {
                    _playbackTime = 0;
                }

                OnPropertyChanged("PlaybackTime");

                // Restarts the timer that the off-thread branch stopped before re-queuing this
                // tick, unless the scan is paused.
                if (IsScanRunning)
                {
                    timer.Start();
                }
            }
            else
            {
                timer.Stop();
                Dispatcher.BeginInvoke(new Action<object, ElapsedEventArgs>(ScanTimer_Elapsed), sender, e);
            }
        }

        private void MoveToCamera()
        {
            // Maps a position to an index: at 25000 ms with 10 seconds per camera, 25000/1000 = 25
            // and 25/10 = 2, which is the third camera.
            int cameraIndex = ((int) _playbackTime/1000)/_displayTimeInSeconds;

            logger.Debug("User moves to camera '{0}'", cameraIndex + 1);

            DisplayAvailableCameraByIndex(cameraIndex);
        }

        /// <summary>
        /// Replaces the shown camera with AvailableCameras[index]. It closes the old camera's
        /// stream, requests one for the new camera, hands the new decoder to the first display and
        /// records whether video came back.
        /// </summary>
        private void DisplayAvailableCameraByIndex(int index)
        {
            // Snapshots stay off while the streams are swapped and are re-enabled from the new
            // stream's availability.
            IsSnapshotPossible = false;

            var visibleCamera = VisibleCameras[0];
            var videoControl = CurrentVideoDisplays[0];

            var camera = AvailableCameras[index];

            visibleCamera.VideoAvailability = VideoAvailability.Unavailable;
            LiveStream oldStreamToClose;
            VideoStreamHandler.CancelVideoStream(visibleCamera.SystemId, visibleCamera.Entity, out oldStreamToClose, false);

            var stream = VideoStreamHandler.RequestVideoStream(camera.SystemId, camera.Entity, false);
            if (videoControl != null)
            {
                videoControl.VideoDecoder = null;
                videoControl.VideoDecoder = stream.VideoDecoder;
            }

            camera.VideoAvailability = stream.IsVideoAvailable ? VideoAvailability.Available : VideoAvailability.Unavailable;
            IsSnapshotPossible = stream.IsVideoAvailable;

            VisibleCameras[0] = camera;
            OnPropertyChanged("FirstCameraIndex");

            // Clearing the selection also clears the call handler's selected contact through
            // OnIsCameraSelectedChanged.
            IsCameraSelected = false;
        }

        #endregion

        #region Command Methods

        /// <summary>
        /// Ignores its parameter and snapshots the shown camera, but only when that camera's video
        /// is available. Snapshots then stay blocked until snapshotTimer fires.
        /// </summary>
        private void OnSaveCommand(object parameter)
        {
            if (!VisibleCameras.Any())
            {
                return;
            }

            var camera = VisibleCameras[0];

			if(camera.VideoAvailability.Equals(VideoAvailability.Available))
			{
				CameraHandler.MakeSnapshot(camera.SystemId, camera.Entity);
				IsSnapshotPossible = false;
				snapshotTimer.Start();
			}
        }
		
        /// <summary>
        /// Ignores deactivated cameras and cameras without a matching basic contact. For an
        /// intercom contact it dials and pauses the scan, which also stops camera switching.
        /// </summary>
        private void OnCameraDoubleClick(object parameter)
        {
            var camera = parameter as CameraViewModel;

            if ((camera == null) || camera.Status.Equals(CameraStatus.Deactivated))
            {
                return;
            }

            ContactViewModel contact;

            if (!GetContactViewModelForCameraViewModel(camera, out contact))
            {
                return;
            }

            // call contact on double click if contact is intercomm
            if (contact.Status.Equals(ContactStatus.Intercom))
            {
                callHandler.Dial(contact.SystemId, contact.CallNumber);
                IsScanRunning = false;
            }
        }

        /// <summary>
        /// Stops itself so that each snapshot block runs once, then re-evaluates IsSnapshotPossible
        /// on the UI thread.
        /// </summary>
        private void SnapshotTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                snapshotTimer.Stop();
                UpdateIsSnapshotPossible();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action<object, ElapsedEventArgs>(SnapshotTimer_Elapsed), sender, e);
            }
        }

        /// <summary>
        /// Leaves IsSnapshotPossible unchanged when no camera is shown or the shown camera is not
        /// activated or is offline. Otherwise it sets the flag from the application setting and the
        /// camera's video availability.
        /// </summary>
        private void UpdateIsSnapshotPossible()
        {
            if (VisibleCameras == null)
            {
                return;
            }

            if (!VisibleCameras.Any())
            {
                return;
            }

            if ((VisibleCameras[0].Status != CameraStatus.Activated) || !VisibleCameras[0].IsOnline)
            {
                return;
            }

            IsSnapshotPossible = _areSnapshotsAllowed && VisibleCameras[0].VideoAvailability.Equals(VideoAvailability.Available);
        }

        /// <summary>
        /// Selecting hands the shown camera's contact to the call handler as a video selection,
        /// unless no basic contact matches or the contact has no intercom. Deselecting clears the
        /// contact.
        /// </summary>
        private void OnIsCameraSelectedChanged()
        {
            if (IsCameraSelected)
            {
                var camera = VisibleCameras[0];

                ContactViewModel contact;
                if (!GetContactViewModelForCameraViewModel(camera, out contact))
                {
                    return;
                }

                if (contact.Status.Equals(ContactStatus.NoIntercom))
                {
                    return;
                }

                callHandler.SelectedContact = contact;
                callHandler.CurrentSelectionType = SelectionType.Video;
            }
            else
            {
                callHandler.SelectedContact = null;
            }
        }

        /// <summary>
        /// Rebuilds the menu for the clicked camera in a fixed order: scan toggle, snapshot, call,
        /// door light, door opener. Because the method is async void, the last two items are added
        /// only once their awaited checks finish.
        /// </summary>
        private async void OnContextActionsOpening(object parameter)
        {
            ContextActions.Clear();

            var cameraViewModel = parameter as CameraViewModel;

            if (cameraViewModel == null)
            {
                return;
            }

            var commandExecutor = new RelayCommand(ContextMenuExecuteCommandHandler);

            if (CanScanCameras)
            {
                var actionType = IsScanRunning ? ContextAction.StopPause : ContextAction.StartResume;
                var actionName = Translator<UIStrings>.Translate(actionType.ToString(), Translator.CurrentCulture);
                // The scan toggle carries no camera, because the action applies to the whole scan.
                ContextActions.Add(new TallavelContextMenuItem<CameraViewModel>(actionType, actionName, commandExecutor, null));
            }

            if (cameraViewModel.VideoAvailability.Equals(VideoAvailability.Available) && _areSnapshotsAllowed)
            {
                var contextAction = ContextAction.MakeSnapshot;
                var actionName = Translator<UIStrings>.Translate(contextAction.ToString(), Translator.CurrentCulture);
                ContextActions.Add(new TallavelContextMenuItem<CameraViewModel>(contextAction, actionName, commandExecutor, cameraViewModel));
            }


            ContactViewModel contactViewModel;

            // Without a matching basic contact, the menu stops after the scan and snapshot items.
            if (!GetContactViewModelForCameraViewModel(cameraViewModel, out contactViewModel))
            {
                return;
            }

            if (callHandler.CanCall(contactViewModel))
            {
                var actionName = Translator<UIStrings>.Translate("Call", Translator.CurrentCulture);
                ContextActions.Add(new TallavelContextMenuItem<CameraViewModel>(ContextAction.Call, actionName, commandExecutor, cameraViewModel));
            }
			
            if (await statePointHandler.CanToggleStatePoint(contactViewModel.SystemId, contactViewModel.LightAddress))
			{
				var actionName = Translator<UIStrings>.Translate("SwitchDoorLight", Translator.CurrentCulture);
				ContextActions.Add(new TallavelContextMenuItem<CameraViewModel>(ContextAction.SwitchDoorLight, actionName, commandExecutor, cameraViewModel));
			}
			
            if (await statePointHandler.CanToggleStatePoint(contactViewModel.SystemId, contactViewModel.OpenerAddress))
			{
				var actionName = Translator<UIStrings>.Translate("OpenDoor", Translator.CurrentCulture);
				ContextActions.Add(new TallavelContextMenuItem<CameraViewModel>(ContextAction.OpenDoor, actionName, commandExecutor, cameraViewModel));
			}
        }

		/// <summary>
		/// Scan and snapshot actions are handled first because they need no contact, and the scan
		/// toggle item carries a null camera. Call, light and opener actions look up the contact
		/// again and recheck permission at execution time, so an action that is no longer possible
		/// does nothing.
		/// </summary>
		private async void ContextMenuExecuteCommandHandler(object parameter)
        {
            var menuItem = parameter as TallavelContextMenuItem<CameraViewModel>;

            if (menuItem == null)
			{
				return;
			}
            
			var camera = menuItem.ContextItems.Value;

			switch(menuItem.ContextItems.Key)
			{
				case ContextAction.StopPause:
					IsScanRunning = false;
					return;
				case ContextAction.StartResume:
					IsScanRunning = true;
					return;
				case ContextAction.MakeSnapshot:
					OnSaveCommand(camera);
					return;
			}

            ContactViewModel contactViewModel;

            if (!GetContactViewModelForCameraViewModel(camera, out contactViewModel))
            {
                return;
            }
			
            switch (menuItem.ContextItems.Key)
			{
				case ContextAction.Call:
                    if (callHandler.CanCall(contactViewModel))
                    {
                        callHandler.Dial(contactViewModel.SystemId, contactViewModel.CallNumber);
                    }
					break;
				case ContextAction.SwitchDoorLight:
                    if (await statePointHandler.CanToggleStatePoint(contactViewModel.SystemId, contactViewModel.LightAddress))
					{
                        await statePointHandler.ToggleStatePoint(contactViewModel.SystemId, contactViewModel.LightAddress);
					}
					break;
				case ContextAction.OpenDoor:
                    if (await statePointHandler.CanToggleStatePoint(contactViewModel.SystemId, contactViewModel.OpenerAddress))
					{
                        await statePointHandler.ToggleStatePoint(contactViewModel.SystemId, contactViewModel.OpenerAddress);
					}
					break;
			}
        }
		
		/// <summary>
		/// Finds the first basic contact with the same system id and entity as the camera, and
		/// returns false when none matches.
		/// </summary>
		private bool GetContactViewModelForCameraViewModel(CameraViewModel cameraViewModel, out ContactViewModel contactViewModel)
        {
            contactViewModel = contactHandler.CurrentContacts.FirstOrDefault(ct =>
                ct.SystemId.Equals(cameraViewModel.SystemId) &&
                (ct.EntityId == cameraViewModel.Entity) &&
                ct.ContactType.Equals(ContactType.Basic));

            return contactViewModel != null;
        }

        #endregion

        #endregion
    }
}
