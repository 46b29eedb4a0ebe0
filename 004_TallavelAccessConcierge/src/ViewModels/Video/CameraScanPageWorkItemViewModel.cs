/*
 * Drives the camera scan page, which shows one camera at a time and steps through the available
 * cameras on a fixed interval. The live video view model, limited to one visible camera, supplies
 * the camera list. Whenever its visible camera changes, that camera's stream is attached to the
 * bound VideoDisplayControl and the selection is kept on a visible camera. A one-second progress
 * timer, started and stopped through IsScanRunning, advances PlaybackTime and moves to the next
 * camera every ScanChangeInterval seconds. Saving a snapshot starts a one-shot blocking timer
 * during which IsSnapshotPossible is false, and double-clicking a camera calls the door whose
 * contact is linked to it.
 */
namespace Tallavel.Access.Concierge.ViewModels.Video
{
  using System;
  using System.Timers;
  using System.Linq;
  using System.Windows;
  using System.Windows.Input;
  using System.Windows.Threading;
  using Tallavel.Access.ClientShared.ComponentModel;
  using Tallavel.Access.ClientShared.Miscellaneous;
  using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
  using Tallavel.Access.ClientShared.ViewModels;
  using Tallavel.Access.ClientShared.ViewModels.Video;
  using Tallavel.Access.DomainLogic.Controller;
  using Tallavel.Access.DomainLogic.Handler.CallHandler;
  using Tallavel.Access.DomainLogic.Handler.CameraHandler;
  using Tallavel.Access.DomainLogic.Handler.ImageMemoryHandler;
  using Tallavel.Access.DomainLogic.Handler.StreamHandler;
  using Tallavel.Access.DomainLogic.Handler.VCardHandler;
  using Tallavel.Access.Utilities;
  using Tallavel.Access.VideoReceiverModule.Controls;
  using Ninject.Extensions.Logging;

  public sealed class CameraScanPageWorkItemViewModel : ContextMenuWorkItemPageBaseViewModel<CameraViewModel>
  {
    private readonly IStreamHandler streamHandler_;
    private readonly IImageMemoryHandler imageMemoryHandler_;
    private readonly ICallHandler callHandler_;
    private readonly IVCardHandler vCardHandler_;
    private readonly DomainLogic.Handler.SharedData sharedData_;
    private readonly IContextMenuFactory contextMenuFactory_;
    private VideoDisplayControl scanVideoDisplay_;
    private CameraViewModel selectedCameraViewModel_;
    private bool canScanCameras_;
    private bool isScanRunning_;
    /// <summary>
    /// Ticks every second while a scan is running. Its Elapsed handler runs on a timer thread and
    /// hands its work to the Dispatcher.
    /// </summary>
    private readonly Timer scanProgressTimer_ = new Timer();
    /// <summary>
    /// One-shot timer (AutoReset false). While it is enabled after a save, IsSnapshotPossible is
    /// false.
    /// </summary>
    private readonly Timer blockSnapShotTimer_ = new Timer();
    private bool isCameraSelected_;
    private bool resetSnapShotTimer_;
    private int snapshotBlockTime_ = 5;
    private double totalTime_;
    private double playbackTime_;

    public CameraScanPageWorkItemViewModel(ILogger logger, DomainLogic.Handler.SharedData sharedData, Dispatcher dispatcher, IClientSharedViewModelFactory clientSharedViewModelFactory, ISessionContainer sessionContainer, IContextMenuFactory contextMenuFactory)
      : base(logger, dispatcher)
    {
      streamHandler_ = sessionContainer.GetStreamHandler();
      imageMemoryHandler_ = sessionContainer.GetImageMemoryHandler();
      callHandler_ = sessionContainer.GetCallHandler();
      vCardHandler_ = sessionContainer.GetVCardHandler();
      contextMenuFactory_ = contextMenuFactory;

      sharedData_ = sharedData;

      LiveVideoViewModel = clientSharedViewModelFactory.CreateLiveVideoViewModel(CameraListFilter.AscCameras);

      LiveVideoViewModel.VisibleCamerasUpdated += LiveVideoViewModel_VisibleCamerasUpdated;
      // Only one camera is shown, so VisibleCameras[0] is the scanned camera throughout this
      // class.
      LiveVideoViewModel.MaxVisibleCameras = 1;

      scanProgressTimer_.Elapsed += ScanProgressTimer__Elapsed;
      scanProgressTimer_.AutoReset = true;
      scanProgressTimer_.Interval = 1000;

      IsContextMenuEnabled = true;

      blockSnapShotTimer_.Elapsed += BlockSnapShotTimer__Elapsed;
      blockSnapShotTimer_.Interval = AppConstants.ImageMemoryTime;
      blockSnapShotTimer_.AutoReset = false;

      SaveCommand = new SmartRelayCommand<CameraViewModel>(ExecuteSaveCommand);
      SelectCameraCommand = new SmartRelayCommand<CameraViewModel>(ExecuteSelectCameraCommand);
      VideoControlDoubleClickCommand = new SmartRelayCommand<CameraViewModel>(ExecuteVideoControlDoubleClickCommand);
    }

    public ICommand SaveCommand { get; }

    public ICommand SelectCameraCommand { get; }

    public ICommand VideoControlDoubleClickCommand { get; }

    public VideoDisplayControl ScanVideoDisplay
    {
      get => scanVideoDisplay_;
      // The first callback gets the old and the new control, and the old one loses its video
      // source. The new one gets the stream of the first visible camera, plus a weak subscription
      // to IsVideoAvailableChanged so snapshot availability is re-evaluated when video comes or
      // goes. With no visible camera the new control gets no source, and a failed stream lookup
      // sets the source to null.
      set => this.SetProperty(ref scanVideoDisplay_, value, (current, next) =>
      {
        if (current != null)
        {
          current.VideoSource = null;
        }

        if (next != null && LiveVideoViewModel.VisibleCameras.Any())
        {
          var cameraViewModel = LiveVideoViewModel.VisibleCameras[0];
          var videoSourceResult = streamHandler_.GetVideoSourceForStream(cameraViewModel.Key);
          WeakEventManager<VideoDisplayControl, EventArgs>.AddHandler(next, nameof(VideoDisplayControl.IsVideoAvailableChanged),
            (sender, args) => this.OnPropertyChanged(nameof(IsSnapshotPossible)));
          next.VideoSource = videoSourceResult.IsSuccess ? videoSourceResult.Value : null;
        }
      },
      control =>
      {
        this.OnPropertyChanged(nameof(IsScanCameraVisible));
        this.OnPropertyChanged(nameof(IsSnapshotPossible));
      });
    }

    /// <summary>
    /// False when the list is empty or its first entry is null.
    /// </summary>
    public bool IsScanCameraVisible => LiveVideoViewModel.VisibleCameras.Any() &&
                                        LiveVideoViewModel.VisibleCameras[0] != null;

    /// <summary>
    /// True only when a display control is bound, no snapshot block is in effect and the control's
    /// source reports available video. The value is computed on each read, so every state change
    /// that affects it raises PropertyChanged by hand.
    /// </summary>
    public bool IsSnapshotPossible
    {
      get
      {
        if (scanVideoDisplay_ == null)
        {
          return false;
        }

        if (blockSnapShotTimer_.Enabled)
        {
          return false;
        }

        return scanVideoDisplay_.VideoSource != null &&
               scanVideoDisplay_.VideoSource.IsVideoAvailable;
      }
    }

    public bool IsCameraSelected
    {
      get => isCameraSelected_;
      set => this.SetProperty(ref isCameraSelected_, value, nameof(IsCameraSelected));
    }

    public bool ResetSnapShotTimer
    {
      get => resetSnapShotTimer_;
      set => this.SetProperty(ref resetSnapShotTimer_, value, nameof(ResetSnapShotTimer));
    }      

    public ILiveVideoViewModel LiveVideoViewModel { get; }

    public CameraViewModel SelectedCameraViewModel
    {
      get => selectedCameraViewModel_;
      set =>
        this.SetProperty(ref selectedCameraViewModel_, value, null,
          model =>
          {
            // IsCameraSelected mirrors whether a selection exists, and IsSnapshotPossible is
            // announced again alongside it.
            IsCameraSelected = selectedCameraViewModel_ != null;
            this.OnPropertyChanged(nameof(IsSnapshotPossible));
          });
    }

    public int SnapshotBlockTime
    {
      get => snapshotBlockTime_;
      set => this.SetProperty(ref snapshotBlockTime_, value, nameof(SnapshotBlockTime));
    }

    public double TotalTime
    {
      get => totalTime_;
      set => this.SetProperty(ref totalTime_, value, nameof(TotalTime));
    }

    public double PlaybackTime
    {
      get => playbackTime_;
      set => this.SetProperty(ref playbackTime_, value, nameof(PlaybackTime));
    }

    public bool CanScanCameras
    {
      get => canScanCameras_;
      set => this.SetProperty(ref canScanCameras_, value, nameof(CanScanCameras));
    }

    public bool IsScanRunning
    {
      get => isScanRunning_;
      // Setting this flag starts or stops the progress timer. PlaybackTime is not reset here, so a
      // restarted scan continues from its current position; only PageOpening sets it back to 0.
      set => this.SetProperty(ref isScanRunning_, value, null, isActive =>
      {
        if (isActive)
        {
          Logger.Debug("Starting scan interval");
          scanProgressTimer_.Start();
        }
        else
        {
          Logger.Debug("Stopping scan interval");
          scanProgressTimer_.Stop();
        }
      }, nameof(IsScanRunning));
    }

    public override string DisplayName => nameof(CameraScanPageWorkItemViewModel);

    public override void PageClosing(bool isShutDown = false)
    {
      base.PageClosing(isShutDown);
      LiveVideoViewModel.PageClosing(isShutDown);
      // Stops the scan and with it the progress timer. Unsubscribing the handlers happens only on
      // shutdown, so a page that is merely closed keeps its subscriptions for when it is reopened.
      IsScanRunning = false;

      blockSnapShotTimer_?.Stop();
      scanProgressTimer_?.Stop();

      if (!isShutDown)
      {
        return;
      }


      if (LiveVideoViewModel != null)
      {
        LiveVideoViewModel.PageClosing(isShutDown);
        LiveVideoViewModel.VisibleCamerasUpdated -= LiveVideoViewModel_VisibleCamerasUpdated;
      }

      if (scanProgressTimer_ != null)
      {
        scanProgressTimer_.Stop();
        scanProgressTimer_.Elapsed -= ScanProgressTimer__Elapsed;
      }

      if (blockSnapShotTimer_ != null)
      {
        blockSnapShotTimer_.Stop();
        blockSnapShotTimer_.Elapsed -= BlockSnapShotTimer__Elapsed;
      }
    }

    public override void PageOpening()
    {
      LiveVideoViewModel.PageOpening();
      if (LiveVideoViewModel.VisibleCameras.Any())
      {
        SelectedCameraViewModel = LiveVideoViewModel.VisibleCameras[0];
      }

      SnapshotBlockTime = sharedData_.VideoSettings.SnapshotBlockTime;

      var scanInterval = sharedData_.VideoSettings.ScanChangeInterval;
      if (scanInterval <= 0)
      {
        scanInterval = 10;
      }

      // Length of one full cycle in milliseconds, after the 10-second fallback for a non-positive
      // interval; for example 10 seconds and 3 cameras give 10 * 3 * 1000 = 30000.
      TotalTime = scanInterval * LiveVideoViewModel.AvailableCameras * 1000;
      PlaybackTime = 0;

      // Scanning is offered only when a camera is visible after opening.
      CanScanCameras = LiveVideoViewModel.VisibleCameras.Any();
      this.OnPropertyChanged(nameof(IsScanCameraVisible));
      this.OnPropertyChanged(nameof(IsSnapshotPossible));
    }

    protected override void FillContextActions(CameraViewModel cameraViewModel)
    {
      // Passes the current snapshot availability so the menu is built for the present state.
      foreach (var contextActions in contextMenuFactory_.CreateContextMenu(cameraViewModel, IsSnapshotPossible))
      {
        ContextActions.Add(contextActions);
      }
    }

    private void ScanProgressTimer__Elapsed(object sender, EventArgs e)
    {
      Dispatcher.InvokeAsync(() =>
      {
        // The backing field is updated directly, so PlaybackTime's change is raised by hand below.
        playbackTime_ += 1000;

        var scanInterval = sharedData_.VideoSettings.ScanChangeInterval;
        // A non-positive interval falls back to 10 seconds, as when computing the cycle length.
        if (scanInterval <= 0)
        {
          scanInterval = 10;
        }

        // Switches on every whole multiple of the interval. With 10 seconds and TotalTime 30000
        // this happens at 10000, 20000 and 30000, and the next tick (31000) exceeds TotalTime and
        // wraps the count to 0. Stopping the block timer re-enables snapshots for the new camera.
        if (playbackTime_ % (scanInterval * 1000) == 0)
        {
          Logger.Debug("Switching to next camera to scan");
          LiveVideoViewModel.RightButtonCommand.Execute(sender);
          blockSnapShotTimer_.Stop();
        }

        if (playbackTime_ > TotalTime)
        {
          playbackTime_ = 0;
        }

        // Flipped on every tick so bindings on ResetSnapShotTimer see a change each second.
        resetSnapShotTimer_ = !resetSnapShotTimer_;
        this.OnPropertyChanged(nameof(ResetSnapShotTimer));
        this.OnPropertyChanged(nameof(PlaybackTime));
        this.OnPropertyChanged(nameof(IsSnapshotPossible));
      });
    }

    private void BlockSnapShotTimer__Elapsed(object sender, EventArgs e)
    {
      // Clears Enabled so the snapshot block ends, then announces the changed IsSnapshotPossible.
      blockSnapShotTimer_.Stop();
      this.OnPropertyChanged(nameof(IsSnapshotPossible));
    }

    private void ExecuteVideoControlDoubleClickCommand(CameraViewModel cameraViewModel)
    {
      if (cameraViewModel == null)
      {
        return;
      }

      // The door contact is matched by comparing CameraEntityId with the camera's Key, and the
      // first match wins. No call is made when there is no match or CanCall refuses its type and
      // number.
      var doorVCard =
        vCardHandler_.VCards.FirstOrDefault(x => x.IsDoor && x.CameraEntityId == cameraViewModel.Key);

      if (doorVCard == null)
      {
        Logger.Debug("No VCard with key '{0}' found", cameraViewModel.Key);
        return;
      }

      if (callHandler_.CanCall(doorVCard.EntityType, doorVCard.CallNumber))
      {
        callHandler_.InitiateCall(doorVCard.CallNumber);
      }
    }

    private void ExecuteSelectCameraCommand(CameraViewModel target)
    {
      SelectedCameraViewModel = target;
    }

    private void ExecuteSaveCommand(CameraViewModel target)
    {
      if (target == null)
      {
        return;
      }

      // The block timer starts before the image memory is triggered. IsSnapshotPossible is raised
      // so that saving stays unavailable for AppConstants.ImageMemoryTime milliseconds.
      blockSnapShotTimer_.Start();
      imageMemoryHandler_.TriggerImageMemory(target.Key);
      this.OnPropertyChanged(nameof(IsSnapshotPossible));
    }

    private void LiveVideoViewModel_VisibleCamerasUpdated(object sender, EventArgs e)
    {

      // Nothing changes when no camera is visible; the display keeps its last source.
      if (LiveVideoViewModel.VisibleCameras.Any() == false)
      {
        return;
      }

      var cameraViewModel = LiveVideoViewModel.VisibleCameras[0];
      var videoSourceResult = streamHandler_.GetVideoSourceForStream(cameraViewModel.Key);

      var scanVideoDisplay = ScanVideoDisplay;

      if (scanVideoDisplay != null)
      {
        scanVideoDisplay.VideoSource = videoSourceResult.IsSuccess ? videoSourceResult.Value : null;
      }

      // The current selection is kept while it is still visible; otherwise the first visible
      // camera is selected.
      if (SelectedCameraViewModel == null ||
          !LiveVideoViewModel.VisibleCameras.Contains(SelectedCameraViewModel))
      {
        SelectedCameraViewModel = LiveVideoViewModel.VisibleCameras.First();
      }

      this.OnPropertyChanged(nameof(IsScanCameraVisible));
      this.OnPropertyChanged(nameof(IsSnapshotPossible));
    }
  }
}
