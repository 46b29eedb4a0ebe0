/*
 * Drives the active call area of a WPF call screen: it decides which calls from the call handler
 * sit in the source and target slots, attaches a live video stream to the video control, and
 * builds context menu actions for accept, hold, transfer, hang up and door switching. Call list,
 * selection and mode events from the call handler feed the private Added, Removed and Update
 * methods, which set SourceCall and TargetCall; the SourceCall setter then swaps video streams on
 * the UI dispatcher. Volume and mute changes are pushed back to the call handler. PageWillBeOpened
 * must run before the context menu is used, because it creates the ContextActions collection that
 * PageWillBeClosed and the menu builder clear.
 */
namespace Tallavel.Access.Commons.ActiveCallArea.ViewModels
{
  using System;
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.Timers;
  using System.Windows;
  using System.Windows.Input;
  using System.Windows.Markup;
  using System.Windows.Media.Imaging;
  using System.Windows.Threading;

  using Tallavel.Access.BusinessLogic;
  using Tallavel.Access.BusinessLogic.CallHandling;
  using Tallavel.Access.BusinessLogic.ConfigurationHandling;
  using Tallavel.Access.BusinessLogic.Other;
  using Tallavel.Access.BusinessLogic.StatePointHandling;
  using Tallavel.Access.BusinessLogic.VideoHandling;
  using Tallavel.Access.BusinessLogic.VideoStreamHandling;
  using Tallavel.Access.Commons.Other;
  using Tallavel.Access.ControlLibrary.Commands;
  using Tallavel.Access.ControlLibrary.Other;
  using Tallavel.Access.Localization.SupportedLanguages;
  using Tallavel.Access.Logging;
  using Tallavel.Access.Utilities.SpecialConfig;
  using Tallavel.Access.VideoPlugin.Controls;

  using Gu.Localization;

  public class ActiveCallAreaViewModel
    : NotificationBase, IDisposable
  {
    /////// <summary>
    /////// A static instance of the logger for the class
    /////// </summary>
    private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
    /// <summary>
    /// UI dispatcher taken at construction; work that touches the video control or the source call
    /// is run through it.
    /// </summary>
    private readonly Dispatcher dispatcher;
    private readonly DispatcherTimer saveImageTimer;
    /// <summary>
    /// One-shot 250 ms timer whose Elapsed handler, on a thread pool thread, clears the selection
    /// highlight.
    /// </summary>
    private readonly Timer deselectTimer;
    private readonly ISettingsHandler settingsHandler;
    private readonly ICallHandler callHandler;
    private readonly AppCommons commons;
    private readonly IStatePointHandler statePointHandler;
    private readonly IVideoStreamHandler videoStreamHandler;
    private readonly ICameraHandler cameraHandler;
    private readonly IApplicationStateHandler appStateHandler;

    /// <summary>
    /// -1 means the branding image size has not been read yet; the getters fill it lazily.
    /// </summary>
    private int originalImageWidth;
    private int originalImageHeight;
    private bool isPortersDeskActive;
    private int callRenderVolume;
    private VideoControl imageControl;
    /// <summary>
    /// Backing field for SourceCall; only OnSourceCallChanged writes it, so the setter itself never
    /// assigns it.
    /// </summary>
    private CallViewModel sourceCallViewModel;
    private ObservableCollection<TallavelContextMenuItem<CallViewModel>> contextActions;
    private CallViewModel targetCall;
    private ActiveCallSelectionType selectedCallType;
    private bool isMuted;
    private bool showSplitView;
    private VideoAvailability videoAvailability;
    private bool isVideoFullScreen;
    private bool isSendVideoAvailable;
    private bool isVideoInfoSent;
    private bool isSnapshotEnabled;
    private bool displayStoreyCalls;
    /// <summary>
    /// Lets PageWillBeOpened run its CTI replay only on the first opening.
    /// </summary>
    private bool isFirstStart = true;

    public ActiveCallAreaViewModel(IApplicationStateHandler applicationStateHandler, IBusinessHandlerFactory businessHandlerFactory, AppCommons appCommons)
    {
      logger.Debug("Create ActiveCallAreaViewModel");

      if (businessHandlerFactory == null)
      {
        // The factory is checked before any handler is created from it, so a null factory fails
        // here instead of throwing a NullReferenceException further down.
        throw new ArgumentNullException("businessHandlerFactory");
      }

      this.dispatcher = Application.Current.Dispatcher;
      this.deselectTimer = new Timer(250);
      this.originalImageWidth = -1;
      this.originalImageHeight = -1;

      this.commons = appCommons;

      this.settingsHandler = businessHandlerFactory.CreateSettingsHandler();
      this.cameraHandler = businessHandlerFactory.CreateCameraHandler();
      this.callHandler = businessHandlerFactory.CreateCallHandler();
      this.videoStreamHandler = businessHandlerFactory.CreateVideoStreamHandler();
      this.statePointHandler = businessHandlerFactory.CreateStatePointHandler();
      // Throws only after the factory handlers exist; a null state handler still aborts
      // construction.
      this.appStateHandler = applicationStateHandler ?? throw new ArgumentNullException("applicationStateHandler");
      
      this.ContextActionCommand = new RelayCommand(this.ExecuteContextActionCommand, (param) => CanExecuteContextActionCommand());
      this.ContextActionsOpeningCommand = new RelayCommand(this.ExecuteContextActionsOpeningCommand, (param) => CanExecuteContextActionsOpeningCommand());
      this.CallSelectedCommand = new RelayCommand(this.OnCallSelected);
      this.SaveCommand = new RelayCommand(this.OnSavePicture);
      this.ForwardingCommand = new RelayCommand(this.OnForwardCall);
      this.DoubleClickCommand = new RelayCommand(this.OnDoubleClick);
      this.LostFocusCommand = new RelayCommand(this.OnLostFocus);
      this.SendVideoInfoCommand = new RelayCommand(this.OnSendVideoInfo);

      this.deselectTimer.Elapsed += this.OnDeselect;
      // With AutoReset off, each Start gives exactly one Elapsed callback.
      this.deselectTimer.AutoReset = false;

      // Removing before adding keeps each handler subscribed once even if this sequence runs
      // again.
      this.callHandler.CallListUpdated -= this.CallHandler_CallListUpdated;
      this.callHandler.CurrentSelectionTypeChanged -= this.CallHandler_CurrentSelectionTypeChanged;
      this.callHandler.CurrentModeChanged -= this.CallHandler_CurrentModeChanged;
      this.appStateHandler.SettingsChanged -= this.AppStateHandler_SettingsChanged;

      this.callHandler.CallListUpdated += this.CallHandler_CallListUpdated;
      this.callHandler.CurrentSelectionTypeChanged += this.CallHandler_CurrentSelectionTypeChanged;
      this.callHandler.CurrentModeChanged += this.CallHandler_CurrentModeChanged;
      this.appStateHandler.SettingsChanged += this.AppStateHandler_SettingsChanged;

      this.videoStreamHandler.LiveStreamVideoAvailabilityChanged += this.VideoStreamHandler_LiveStreamVideoAvailabilityChanged;
      
      // DispatcherTimer bound to the UI dispatcher, so its Tick callback runs on the UI thread
      // after 10 seconds.
      this.saveImageTimer = new DispatcherTimer(DispatcherPriority.Normal, this.dispatcher) { Interval = TimeSpan.FromSeconds(10) };
      this.saveImageTimer.Tick += this.SaveImageTimerCallback;
      
      this.IsSnapshotEnabled = false;
      // Starts from the stored telephony render volume; AppStateHandler_SettingsChanged and
      // PageWillBeOpened refresh it later.
      this.callRenderVolume = this.SettingsHandler.TelephonySettings.RenderVolume;
    }

    public ObservableCollection<TallavelContextMenuItem<CallViewModel>> ContextActions
    {
      get
      {
        return this.contextActions;
      }

      private set
      {
        if (Equals(this.ContextActions, value))
        {
          return;
        }

        this.contextActions = value;
        this.OnPropertyChanged("ContextActions");
      }
    }

    public string BrandingImagePath
    {
      get
      {
        return this.commons.BrandingUri;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is target.
    /// Currently only to ensure that the image can have a touch targeted
    /// </summary>
    public bool IsTarget
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Loads the branding image once to read its pixel width, then returns the cached value; with
    /// no branding path it keeps returning -1.
    /// </summary>
    public int OriginalImageWidth
    {
      get
      {
        if (this.originalImageWidth >= 0)
        {
          return this.originalImageWidth;
        }

        if (string.IsNullOrEmpty(this.BrandingImagePath))
        {
          return this.originalImageWidth;
        }

        var uri = new Uri(this.BrandingImagePath);
        var image = new BitmapImage();
        image.BeginInit();
        image.UriSource = uri;
        // OnLoad makes EndInit read the whole image at once, so PixelWidth is available right
        // away.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.EndInit();
        this.originalImageWidth = image.PixelWidth;
        return this.originalImageWidth;
      }
    }

    /// <summary>
    /// Same lazy read as OriginalImageWidth, but it decodes the image a second time for the height.
    /// </summary>
    public int OriginalImageHeight
    {
      get
      {
        if (this.originalImageHeight >= 0)
        {
          return this.originalImageHeight;
        }

        if (string.IsNullOrEmpty(this.BrandingImagePath))
        {
          return this.originalImageHeight;
        }

        var uri = new Uri(this.BrandingImagePath);
        var image = new BitmapImage();
        image.BeginInit();
        image.UriSource = uri;
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.EndInit();
        this.originalImageHeight = image.PixelHeight;
        return this.originalImageHeight;
      }
    }

    public string DisplayName
    {
      get { return "ActiveCallAreaViewModel"; }
    }

    public virtual CallViewModel SourceCall
    {
      get
      {
        return this.sourceCallViewModel;
      }

      set
      {
        // Static Equals returns early when both are null or equal, so the handler below runs only
        // for a real change.
        if (Equals(this.sourceCallViewModel, value))
        {
          return;
        }

        // Once the early return has passed, this condition holds for every remaining case (null to
        // call, call to null, one call to another).
        if ((this.sourceCallViewModel == null && value != null) || (this.sourceCallViewModel != null && value == null) || (this.sourceCallViewModel != null && !this.sourceCallViewModel.Equals(value)))
        {
          this.OnSourceCallChanged(this.sourceCallViewModel, value);
        }

        // OnSourceCallChanged ran synchronously through Dispatcher.Invoke, so SourceCall already
        // holds the new value here.
        this.IsSnapshotEnabled = this.commons.AllowSnapshots && this.SourceCall != null && this.SourceCall.VideoAvailability == VideoAvailability.Available;

        // Dependent properties are raised by hand because they compute their values from
        // SourceCall.
        this.OnPropertyChanged("SourceCall");
        this.OnPropertyChanged("SourceCallActive");
        this.OnPropertyChanged("SourceCallRequested");
        this.OnPropertyChanged("ActiveCallIsLarge");
        this.OnPropertyChanged("ActiveCallType");
        this.OnPropertyChanged("IsSoundControlAvailable");
        this.OnPropertyChanged("IsVideoLarge");
      }
    }

    public virtual CallViewModel TargetCall
    {
      get { return this.targetCall; }

      set
      {
        if (Equals(this.targetCall, value))
        {
          return;
        }

        // Unlike SourceCall, the target slot has no video to switch, so the field is assigned
        // directly.
        this.targetCall = value;

        this.OnPropertyChanged("TargetCallActive");
        this.OnPropertyChanged("TargetCallRequested");
        this.OnPropertyChanged("IsSoundControlAvailable");
        this.OnPropertyChanged("TargetCall");
      }
    }

    [DependsOn("SourceCall")]
    public bool SourceCallActive
    {
      get
      {
        return this.SourceCall != null
         && this.SourceCall.CallState.Equals(AccessCallState.Talking);
      }
    }

    [DependsOn("SourceCall")]
    public bool SourceCallRequested
    {
      get
      {
        // Only outgoing calls count as requested; an incoming call in Calling state gives false.
        return this.SourceCall != null
          && this.SourceCall.CallState.Equals(AccessCallState.Calling)
          && !this.SourceCall.IsIncoming;
      }
    }

    public bool TargetCallActive
    {
      get
      {
        return this.TargetCall != null
         && this.TargetCall.CallState.Equals(AccessCallState.Talking);
      }
    }

    public bool TargetCallRequested
    {
      get
      {
        return this.TargetCall != null
          && this.TargetCall.CallState.Equals(AccessCallState.Calling);
      }
    }

    public ActiveCallSelectionType SelectedCallType
    {
      get
      {
        return this.selectedCallType;
      }

      set
      {
        if (this.selectedCallType == value)
        {
          return;
        }

        this.selectedCallType = value;
        this.OnPropertyChanged("SelectedCallType");
      }
    }

    /// <summary>
    /// None when there is no source call or it is not a video call; Video when the call area is
    /// large in a video application; otherwise Call.
    /// </summary>
    public virtual ActiveCallType ActiveCallType
    {
      get
      {
        if (SourceCall?.CallType != AccessCallType.Video)
        {
          return ActiveCallType.None;
        }

        if (this.ActiveCallIsLarge && this.commons.ApplicationType == AppType.Video)
        {
          return ActiveCallType.Video;
        }

        return ActiveCallType.Call;
      }
    }

    public int SoundVolume
    {
      get
      {
        return this.callRenderVolume;
      }

      // An equal value returns early, so OnSoundVolumeChanged runs only for a real change and
      // never sends the handler a repeat value.
      set
      {
        if (this.callRenderVolume == value)
        {
          return;
        }

        this.callRenderVolume = value;
        this.OnSoundVolumeChanged();
        this.OnPropertyChanged("SoundVolume");
      }
    }

    public bool IsSoundControlAvailable
    {
      get
      {
        return this.SourceCall != null || this.TargetCall != null;
      }
    }

    public bool IsMuted
    {
      get
      {
        return this.isMuted;
      }

      set
      {
        if (this.isMuted == value)
        {
          return;
        }

        // The field is set first so OnIsMutedChanged reads the new value.
        this.isMuted = value;
        this.OnIsMutedChanged();
        this.OnPropertyChanged("IsMuted");
      }
    }

    public bool IsPortersDeskAvailable
    {
      get
      {
        // Read from the global special configuration on each access and never cached.
        return SpecialConfig.Instance.GuiConfig.PortersVideo.IsEnabled;
      }
    }

    public bool IsPortersDeskActive
    {
      get
      {
        return this.isPortersDeskActive;
      }

      set
      {
        if (this.isPortersDeskActive == value)
        {
          return;
        }

        this.isPortersDeskActive = value;
        this.OnPropertyChanged("IsPortersDeskActive");
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance represents a sip call viewer
    /// </summary>
    public bool IsSipCall
    {
      get { return !this.commons.IsCtiViewer; }
    }

    /// <summary>
    /// Example: a non-video application with an active audio call while a video call is still
    /// ringing in the list gives false, because that video call is not Talking.
    /// </summary>
    [DependsOn("ActiveCallType")]
    public virtual bool ActiveCallIsLarge
    {
      get
      {
        // In a video application with an active video call, the area is large unless the handler
        // is in one of the two multiple-selection modes.
        if (this.commons.ApplicationType.Equals(AppType.Video) && this.callHandler.ActiveCall != null)
        {
          if (this.callHandler.ActiveCall.CallType.Equals(AccessCallType.Video)) // Es gibt nur einen Videoanruf aber auch ggf. mehrere Rufe
          {
            return this.callHandler.CurrentMode != SelectionMode.MultipleLeft && this.callHandler.CurrentMode != SelectionMode.MultipleRight;
          }
        }

        // For any other application, no active call or an active video call means not large.
        if (this.callHandler.ActiveCall == null || this.callHandler.ActiveCall.CallType.Equals(AccessCallType.Video))
        {
          return false;
        }
        // ToArray takes a snapshot, so the loop is not affected if the call list changes while it
        // runs.
        foreach (var vm in this.callHandler.CallList.ToArray())
        {
          if (vm.CallType.Equals(AccessCallType.Video))
          {
            if (!vm.CallState.Equals(AccessCallState.Talking))
            {
              return false;
            }
          }
        }

        // Every video call is talking here, so only the selection mode decides.
        return this.callHandler.CurrentMode != SelectionMode.MultipleLeft && this.callHandler.CurrentMode != SelectionMode.MultipleRight;
      }
    }

    public ICommand CallSelectedCommand { get; }

    public ICommand SaveCommand { get; }

    public ICommand ForwardingCommand { get; }

    public ICommand DoubleClickCommand { get; }

    public ICommand LostFocusCommand { get; }

    public ICommand SendVideoInfoCommand { get; }

    public ICommand ContextActionsOpeningCommand { get; }

    public ICommand ContextActionCommand { get; }

    public bool ShowSplitView
    {
      get
      {
        return this.showSplitView;
      }

      set
      {
        if (this.showSplitView == value)
        {
          return;
        }

        this.showSplitView = value;
        this.OnPropertyChanged("ShowSplitView");
      }
    }

    public VideoAvailability VideoAvailability
    {
      get
      {
        return this.videoAvailability;
      }

      set
      {
        if (this.videoAvailability == value)
        {
          return;
        }

        this.videoAvailability = value;
        this.OnPropertyChanged("VideoAvailability");
      }
    }

    public VideoControl ImageControl
    {
      get { return this.imageControl; }

      // OnImageControlChanged runs before the field changes, so during that call imageControl
      // still holds the old control.
      set
      {
        if (Equals(this.imageControl, value))
        {
          return;
        }

        this.OnImageControlChanged(this.imageControl, value);

        this.imageControl = value;
        this.OnPropertyChanged("ImageControl");
      }
    }

    public bool IsVideoFullScreen
    {
      get
      {
        return this.isVideoFullScreen;
      }

      set
      {
        if (this.isVideoFullScreen == value)
        {
          return;
        }

        this.isVideoFullScreen = value;
        this.OnPropertyChanged("IsVideoFullScreen");
      }
    }

    public virtual bool IsVideoLarge
    {
      get
      {
        // With a source call, video goes large only if home observation is hidden and the call is
        // a video call; with no source call, only the setting counts.
        if (this.SourceCall != null)
        {
          return this.settingsHandler.VideoSettings.HideHomeObservation
           && this.SourceCall.CallType == AccessCallType.Video;
        }

        return this.settingsHandler.VideoSettings.HideHomeObservation;
      }
    }

    public bool IsSendVideoAvailable
    {
      get
      {
        return this.isSendVideoAvailable;
      }

      set
      {
        if (this.isSendVideoAvailable == value)
        {
          return;
        }

        this.isSendVideoAvailable = value;
        this.OnPropertyChanged("IsSendVideoAvailable");
      }
    }

    public bool IsVideoInfoSent
    {
      get
      {
        return this.isVideoInfoSent;
      }

      set
      {
        if (this.isVideoInfoSent == value)
        {
          return;
        }

        this.isVideoInfoSent = value;
        this.OnPropertyChanged("IsVideoInfoSent");
      }
    }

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

        this.isSnapshotEnabled = value;
        this.OnPropertyChanged("IsSnapshotEnabled");
      }
    }

    protected ICallHandler CallHandler
    {
      get { return this.callHandler; }
    }

    protected IVideoStreamHandler VideoStreamHandler
    {
      get { return this.videoStreamHandler; }
    }

    protected Dispatcher Dispatcher
    {
      get { return this.dispatcher; }
    }

    protected ISettingsHandler SettingsHandler
    {
      get { return this.settingsHandler; }
    }

    /// <summary>
    /// Filters storey calls out of the Added and Removed slot selection unless set.
    /// </summary>
    protected bool DisplayStoreyCalls
    {
      get
      {
        return this.displayStoreyCalls;
      }

      set
      {
        if (displayStoreyCalls == value)
        {
          return;
        }

        this.displayStoreyCalls = value;
        this.OnPropertyChanged("DisplayStoreyCalls");
      }
    }

    protected AppCommons Commons
    {
      get { return this.commons; }
    }

    /// <summary>
    /// Callers on other threads are redirected to the UI thread; BeginInvoke returns before the
    /// cleanup has run.
    /// </summary>
    public void PageWillBeClosed()
    {
      if (!this.Dispatcher.CheckAccess())
      {
        this.Dispatcher.BeginInvoke(new Action(this.PageWillBeClosed));
        return;
      }

      this.ContextActions.Clear();
      this.IsSnapshotEnabled = false;
      this.IsVideoFullScreen = false;
      this.VideoAvailability = VideoAvailability.Undefined;
      // Stops settings updates while closed; PageWillBeOpened subscribes again.
      this.appStateHandler.SettingsChanged -= this.AppStateHandler_SettingsChanged;
    }

    /// <summary>
    /// Resets video state, creates a fresh context menu collection and reloads the volume, so each
    /// opening starts from the current settings.
    /// </summary>
    public void PageWillBeOpened()
    {
      this.VideoAvailability = VideoAvailability.Undefined;
      this.ContextActions = new ObservableCollection<TallavelContextMenuItem<CallViewModel>>();
      // Removing first keeps a single subscription across repeated openings without a close in
      // between.
      this.appStateHandler.SettingsChanged -= this.AppStateHandler_SettingsChanged;
      this.appStateHandler.SettingsChanged += this.AppStateHandler_SettingsChanged;
      this.callRenderVolume = this.settingsHandler.TelephonySettings.RenderVolume;
      this.OnPropertyChanged("IsVideoLarge");
      this.OnPropertyChanged("SoundVolume");

      if (!this.isFirstStart)
      {
        return;
      }

      this.isFirstStart = false;
      /////// <summary>
      /////// On first page activation: CTI viewer gets cli and display a call informational message here.
      /////// Do that when the page is opened and the viewModel is created.
      /////// </summary>
      if (this.commons.IsCtiViewer)
      {
        if (this.callHandler.ActiveCall != null)
        {
          // The already active call is fed through the normal ADDED path so the CTI viewer fills
          // its source slot on first opening.
          this.CallHandler_CallListUpdated(this.callHandler, new CallListUpdatedEventArgs(CallListUpdate.ADDED, this.callHandler.ActiveCall));
        }
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected static bool CanExecuteContextActionCommand()
    {
      return true;
    }

    /// <summary>
    /// The menu item carries a key/value pair: the key is the chosen action and the value is the
    /// call it acts on.
    /// </summary>
    protected virtual void ExecuteContextActionCommand(object parameter)
    {
      var menuItem = parameter as TallavelContextMenuItem<CallViewModel>;
      if (menuItem == null)
      {
        return;
      }

      CallViewModel context = menuItem.ContextItems.Value;
      switch (menuItem.ContextItems.Key)
      {
        case ContextAction.AcceptCall:
          // The permission check uses menuItem.Item while Accept receives the call from
          // ContextItems.
          if (this.callHandler.CanAcceptCall(menuItem.Item))
          {
            this.callHandler.Accept(context);
          }

          break;

        case ContextAction.RejectCall:
          // Declining only ends a call that is in the Error state, the same state in which the
          // menu builder offers Accept and Decline.
          if (context.CallState.Equals(AccessCallState.Error))
          {
            this.callHandler.HangupCall(context);
          }

          break;

        case ContextAction.HoldCall:
          // Hold for transfer is sent only for a talking call.
          if (context.CallState.Equals(AccessCallState.Talking))
          {
            this.callHandler.HoldCallForTransfer(context);
          }

          break;

        case ContextAction.EndCall:
          this.callHandler.HangupCall(context);
          break;

        case ContextAction.ActivateCall:
          if (this.callHandler.CanUnholdCall(context))
          {
            this.callHandler.UnholdCall(context);
          }

          break;

        case ContextAction.OpenDoor:
          // Toggles the door opener state point in the call's system; the menu adds this entry
          // only when the address is non-empty.
          this.statePointHandler.ToggleStatePoint(context.SystemId, context.DoorOpenerAddress);
          break;

        case ContextAction.SwitchDoorLight:
          this.statePointHandler.ToggleStatePoint(context.SystemId, context.DoorLightAddress);
          break;

        case ContextAction.ExecuteRedirection:
          // Transfers the current SourceCall to the current TargetCall, whichever call the menu
          // was opened on.
          this.OnForwardCall(null);
          break;
      }
    }

    protected virtual void OnCallIsActivated()
    {
    }

    protected virtual void OnImageControlChanged(VideoControl oldValue, VideoControl newValue)
    {
      // Removing the control: if the source has video and the old control still had a decoder, the
      // source stream is cancelled before the decoder is detached.
      if (newValue == null && oldValue != null)
      {
        // imageControl still refers to oldValue here, because the setter assigns the field after
        // this call.
        var sourceCall = this.SourceCall != null && this.SourceCall.HasVideo ? this.SourceCall : null;
        if (sourceCall != null && this.imageControl != null && this.imageControl.VideoDecoder != null)
        {
          LiveStream vs;
          this.videoStreamHandler.CancelVideoStream(sourceCall.SystemId, sourceCall.CallFieldEntity, out vs, true);
        }

        oldValue.VideoDecoder = null;
      }

      // attach videodecoder to videoControl
      if (newValue != null && this.SourceCall != null && this.SourceCall.HasVideo)
      {
        var liveStream = this.videoStreamHandler.RequestVideoStream(this.SourceCall.SystemId, this.SourceCall.CallFieldEntity, true);
        newValue.VideoDecoder = liveStream.VideoDecoder;
        this.VideoAvailability = liveStream.IsVideoAvailable ? VideoAvailability.Available : VideoAvailability.Undefined;
      }
    }

    /// <summary>
    /// Swaps video streams for a new source call and assigns the backing field last, so inside the
    /// lambda SourceCall still returns the old call.
    /// </summary>
    protected virtual void OnSourceCallChanged(CallViewModel oldValue, CallViewModel sourceValue)
    {
      // Invoke is synchronous: the setter waits until this work has finished on the UI thread.
      this.Dispatcher.Invoke(() =>
      {
        // oldValue is non-null in this branch, because the setter returns early when both values
        // are null.
        if (sourceValue == null)
        {
           logger.Debug("Cleaning SourceCall");

          this.IsMuted = false;

          //detach videodecoder from videoControl
          if (this.imageControl != null)
          {
            if (oldValue.HasVideo)
            {
              this.VideoAvailability = VideoAvailability.Undefined;

              LiveStream vs;
              this.videoStreamHandler.CancelVideoStream(oldValue.SystemId, oldValue.CallFieldEntity, out vs, true);
            }

            this.imageControl.VideoDecoder = null;
          }

          // Clearing ImageControl calls OnImageControlChanged; the decoder is already null, so
          // that call cancels no stream again and only detaches the old control.
          this.ImageControl = null;
        }


        // Switching from a video call to a different call: the old stream is cancelled before a
        // new one is requested below.
        if (sourceValue != null && oldValue != null && !oldValue.Equals(sourceValue) && oldValue.HasVideo)
        {
          // cleanup videostream
          this.VideoAvailability = VideoAvailability.Undefined;
          if (this.imageControl != null)
          {
            this.imageControl.VideoDecoder = null;
          }

          LiveStream vs;
          this.videoStreamHandler.CancelVideoStream(oldValue.SystemId, oldValue.CallFieldEntity, out vs, true);
        }

        // Example: switching from an audio call A to a video call B skips the cancel above and
        // only requests B's stream here.
        if (sourceValue != null && sourceValue.HasVideo && this.imageControl != null)
        {
          var liveStream = this.videoStreamHandler.RequestVideoStream(sourceValue.SystemId, sourceValue.CallFieldEntity, true);
          this.imageControl.VideoDecoder = liveStream.VideoDecoder;
          this.VideoAvailability = liveStream.IsVideoAvailable ? VideoAvailability.Available : VideoAvailability.Undefined;
        }

        if (sourceValue != null)
        {
        logger.Debug(string.Format("Assigning SourceCall '{0}'", sourceValue));
        }

        this.sourceCallViewModel = sourceValue;
        this.OnPropertyChanged("ActiveCallIsLarge");
        this.OnPropertyChanged("IsVideoLarge");
      });
    }

    /// <summary>
    /// Only managed cleanup exists, so a call with disposing false does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposing)
      {
        return;
      }

      this.deselectTimer.Elapsed -= this.OnDeselect;
      this.deselectTimer.Stop();
      this.deselectTimer.Dispose();
      // Clearing the source runs OnSourceCallChanged, which unmutes and cancels any video stream;
      // the video stream event handler stays subscribed.
      this.SourceCall = null;
      this.TargetCall = null;
      this.callHandler.CallListUpdated -= this.CallHandler_CallListUpdated;
      this.callHandler.CurrentSelectionTypeChanged -= this.CallHandler_CurrentSelectionTypeChanged;
      this.callHandler.CurrentModeChanged -= this.CallHandler_CurrentModeChanged;
    }

    private static bool CanExecuteContextActionsOpeningCommand()
    {
      return true;
    }

    /// <summary>
    /// One-shot tick: the timer stops itself and then sets snapshot permission again from the
    /// current video availability.
    /// </summary>
    private void SaveImageTimerCallback(object sender, EventArgs eventArgs)
    {
      this.saveImageTimer.IsEnabled = false;
      this.saveImageTimer.Stop();
      this.IsSnapshotEnabled = this.commons.AllowSnapshots && this.VideoAvailability == VideoAvailability.Available;
    }

    private void OnCallSelected(object parameter)
    {
      var toSelect = parameter as CallViewModel;
      if (toSelect == null)
      {
        return;
      }

      // The handler's SelectedCall is assigned only when the selection type changes or another
      // call is picked, so selecting the same call again sends no change.
      if (this.callHandler.CurrentSelectionType != SelectionType.SelectedCall)
      {
        this.callHandler.SelectedCall = toSelect;
      }
      else
      {
        if (this.callHandler.SelectedCall == null || !this.callHandler.SelectedCall.Equals(toSelect))
        {
          this.callHandler.SelectedCall = toSelect;
        }
      }

      this.callHandler.CurrentSelectionType = SelectionType.SelectedCall;

      var selectType = ActiveCallSelectionType.Source;
      // The clicked call is marked Target only if it is the target slot's call; any other call is
      // marked Source.
      if (this.TargetCall != null && toSelect.Equals(this.TargetCall))
      {
        selectType = ActiveCallSelectionType.Target;
      }

      this.SelectedCallType = selectType;

      // Selecting a held call resumes it.
      if (toSelect.CallState == AccessCallState.OnHolding)
      {
        this.callHandler.UnholdCall(toSelect);
      }
    }

    private void OnSavePicture(object parameter)
    {
      // The parameter only has to be non-null; the snapshot is always taken of the source call.
      if (parameter == null
        || this.SourceCall == null
        || !this.SourceCall.HasVideo)
      {
        return;
      }

      this.cameraHandler.MakeSnapshot(this.SourceCall.SystemId, this.SourceCall.CallFieldEntity);
    }

    private void OnForwardCall(object parameter)
    {
        logger.Info($"Forwarding '{this.SourceCall?.Contact?.Key}' to '{this.TargetCall?.Contact?.Key}");
      this.callHandler.TransferCall(this.SourceCall, this.TargetCall);
    }

    private void AppStateHandler_SettingsChanged(object sender, EventArgs<ChangedSetting> e)
    {
      // Only render volume changes matter; the field is set directly so OnSoundVolumeChanged does
      // not send the value back to the handler.
      if (e.Value == ChangedSetting.TelephonyRenderVolume)
      {
        this.callRenderVolume = this.SettingsHandler.TelephonySettings.RenderVolume;
        this.OnPropertyChanged("SoundVolume");
      }
    }

    private void OnDoubleClick(object parameter)
    {
      var toSelect = parameter as CallViewModel;
      if (toSelect == null)
      {
        return;
      }

      // double click is only for call or videocall
      // do nothing for search call
      if (this.commons.IsCtiViewer)
      {
        return;
      }

      // A double click hangs up calling or talking calls and accepts an Error-state call when
      // allowed; other states are ignored.
      switch (toSelect.CallState)
      {
        case AccessCallState.Calling:
        case AccessCallState.Talking:
          this.callHandler.HangupCall(toSelect);
          break;

        case AccessCallState.Error:
          if (this.callHandler.CanAcceptCall(toSelect))
          {
            this.callHandler.Accept(toSelect);
          }

          break;
      }
    }

    private void OnSendVideoInfo(object parameter)
    {
        logger.Info("Sending video control command to the server. Command: {0}", this.IsVideoInfoSent ? "StartSending" : "StopSending");
    }

    private void OnLostFocus(object parameter)
    {
    }

    private void OnDeselect(object sender, ElapsedEventArgs e)
    {
      this.deselectTimer.Stop();
      // Clears the highlight only if the handler is still in selected-call mode when the timer
      // fires.
      if (this.callHandler.CurrentSelectionType == SelectionType.SelectedCall)
      {
        this.SelectedCallType = ActiveCallSelectionType.None;
      }
    }

    private void CallHandler_CurrentSelectionTypeChanged(object sender, EventArgs<SelectionType> e)
    {
      SelectionType selectionType = e.Value;
      // When the handler falls back to no selection or to the active call, no slot stays
      // highlighted.
      if (selectionType == SelectionType.None || selectionType == SelectionType.ActiveCall)
      {
        this.SelectedCallType = ActiveCallSelectionType.None;
      }
    }

    /// <summary>
    /// Sends the change to the add, remove or update logic, then raises every slot-derived
    /// property, since call states inside the view models may also have changed.
    /// </summary>
    private void CallHandler_CallListUpdated(object sender, CallListUpdatedEventArgs e)
    {
      logger.Debug($"CallList updated: '{e.Update}'");

      if (e.Update == CallListUpdate.ADDED)
      {
        this.AddedCallViewModel(e.CallViewModel);
      }
      else if (e.Update == CallListUpdate.REMOVED)
      {
        this.RemovedCallViewModel(e.CallViewModel);
      }
      else
      {
        this.UpdateCallViewModel(e.CallViewModel);
      }

      this.OnPropertyChanged("SourceCall");
      this.OnPropertyChanged("TargetCall");
      this.OnPropertyChanged("SourceCallActive");
      this.OnPropertyChanged("TargetCallActive");
      this.OnPropertyChanged("SourceCallRequested");
      this.OnPropertyChanged("TargetCallRequested");
      this.OnPropertyChanged("ActiveCallType");
      this.OnPropertyChanged("ActiveCallIsLarge");
      this.OnPropertyChanged("IsVideoLarge");
    }

    private void AddedCallViewModel(CallViewModel callViewModel)
    {
      logger.Trace("Adding CallViewModel");

      // The first eligible call fills an empty source slot; storey calls are eligible only when
      // DisplayStoreyCalls is set.
      if (this.SourceCall == null && (!callViewModel.IsStoreycall || this.DisplayStoreyCalls))
      {
        this.SourceCall = callViewModel;
        this.SelectedCallType = ActiveCallSelectionType.Source;
      }
      else if (callViewModel.CallState.Equals(AccessCallState.Calling) && (!callViewModel.IsStoreycall || this.DisplayStoreyCalls))
      {
        // Example: when the source call is the forward source and a new call starts ringing, it
        // becomes the transfer target; otherwise it replaces the source.
        if (this.SourceCall != null && this.SourceCall.IsForwardSource)
        {
          this.TargetCall = callViewModel;
          this.SelectedCallType = ActiveCallSelectionType.Target;
        }
        else
        {
          this.SourceCall = callViewModel;
          this.SelectedCallType = ActiveCallSelectionType.Source;
        }
      }
    }

    private void RemovedCallViewModel(CallViewModel callViewModel)
    {
      logger.Trace("Removing CallViewModel");

      if (this.SourceCall != null && this.SourceCall.Equals(callViewModel))
      {
        this.SourceCall = null;
      }

      if (this.TargetCall != null && this.TargetCall.Equals(callViewModel))
      {
        this.TargetCall = null;
      }

      // A lone target moves into the source slot, so the target slot never stays filled while the
      // source is empty.
      if (this.SourceCall == null && this.TargetCall != null)
      {
        var tempTarget = this.TargetCall;
        this.TargetCall = null;
        this.SourceCall = tempTarget;
      }

      // Refills an empty source from another call in the list; without DisplayStoreyCalls,
      // FirstOrDefault can yield null when only storey calls remain.
      if (this.CallHandler.CallList.Any(cvm => !cvm.Equals(callViewModel)) && this.SourceCall == null)
      {
        this.SourceCall = this.DisplayStoreyCalls ? this.CallHandler.CallList.First() : this.CallHandler.CallList.FirstOrDefault(c => !c.IsStoreycall);
        // If the refill above left SourceCall null, the check below resets this to None.
        this.SelectedCallType = ActiveCallSelectionType.Source;
      }

      if (this.SourceCall == null && this.TargetCall == null)
      {
        this.SelectedCallType = ActiveCallSelectionType.None;
      }
    }

    private void UpdateCallViewModel(CallViewModel callViewModel)
    {
      logger.Trace("Updating CallViewModel");

      // For the source call, the only reaction is to attach video that became available after the
      // control was set up, and only when no decoder is attached yet.
      if (this.SourceCall != null && this.SourceCall.Equals(callViewModel))
      {
        if (!callViewModel.HasVideo || this.ImageControl == null || this.ImageControl.VideoDecoder != null)
        {
          return;
        }

        var liveStream = this.videoStreamHandler.RequestVideoStream(this.SourceCall.SystemId, this.SourceCall.CallFieldEntity, true);
        this.ImageControl.VideoDecoder = liveStream.VideoDecoder;
        this.VideoAvailability = liveStream.IsVideoAvailable ? VideoAvailability.Available : VideoAvailability.Undefined;
        return;
      }

      // Updates to the target call leave both slots unchanged.
      if (this.TargetCall != null && this.TargetCall.Equals(callViewModel))
      {
        return;
      }

      // In split view a call that starts talking fills the target slot; in single view it replaces
      // the source; calls in other states are ignored.
      if (this.ShowSplitView)
      {
        if (!callViewModel.CallState.Equals(AccessCallState.Talking))
        {
          return;
        }

        this.TargetCall = callViewModel;
        this.SelectedCallType = ActiveCallSelectionType.Target;
      }
      else
      {
        if (callViewModel.CallState.Equals(AccessCallState.Talking))
        {
          this.SourceCall = callViewModel;
        }
      }
    }

    private void CallHandler_CurrentModeChanged(object sender, EventArgs<SelectionMode> e)
    {
      // A CTI viewer keeps its split view setting; for other viewers split view is on only in
      // MultipleLeft mode.
      if (!this.commons.IsCtiViewer)
      {
        this.ShowSplitView = e.Value == SelectionMode.MultipleLeft;
      }

      this.OnPropertyChanged("IsVideoLarge");
      this.OnPropertyChanged("ActiveCallType");
    }

    /// <summary>
    /// Rebuilds the menu for the call the menu is opened on; a CTI viewer gets no call actions,
    /// only the door actions below.
    /// </summary>
    private void ExecuteContextActionsOpeningCommand(object parameter)
    {
      this.ContextActions.Clear();
      if (!CanExecuteContextActionCommand())
      {
        return;
      }

      var context = parameter as CallViewModel;
      if (context == null)
      {
        return;
      }

      string displayString;
      // All entries share one command, which reads the action and call from the menu item passed
      // as parameter.
      var command = new RelayCommand(this.ExecuteContextActionCommand);

      if (!this.commons.IsCtiViewer)
      {
        if (context.CallState.Equals(AccessCallState.Error))
        {
          // An Error-state call gets Accept only when the handler allows it, but always gets
          // Decline.
          if (this.callHandler.CanAcceptCall(context))
          {
            displayString = Translator<UIStrings>.Translate("AcceptCall", Translator.CurrentCulture);
            this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.AcceptCall, displayString, command, context));
          }

          displayString = Translator<UIStrings>.Translate("DeclineCall", Translator.CurrentCulture);
          this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.RejectCall, displayString, command, context));
        }
        else if (context.CallState.Equals(AccessCallState.Talking))
        {
          // Talking calls get hold and transfer when allowed, and always an end entry.
          if (this.callHandler.CanHoldCall(context))
          {
            displayString = Translator<UIStrings>.Translate("ForwardModeCall", Translator.CurrentCulture);
            ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.HoldCall, displayString, command, context));
          }
          if (this.callHandler.CanExecuteRedirection(context))
          {
            displayString = Translator<UIStrings>.Translate("ActiveCallAreaTransferButtonToolTip", Translator.CurrentCulture);
            this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.ExecuteRedirection, displayString, command, context));
          }

          displayString = Translator<UIStrings>.Translate("FinishCall", Translator.CurrentCulture);
          this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.EndCall, displayString, command, context));
        }
        else if (context.CallState.Equals(AccessCallState.OnHolding))
        {
          if (this.callHandler.CanUnholdCall(context))
          {
            displayString = Translator<UIStrings>.Translate("UnholdCall", Translator.CurrentCulture);
            ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.ActivateCall, displayString, command, context));
          }
          if (this.callHandler.CanExecuteRedirection(context))
          {
            displayString = Translator<UIStrings>.Translate("ActiveCallAreaTransferButtonToolTip", Translator.CurrentCulture);
            this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.ExecuteRedirection, displayString, command, context));
          }

          displayString = Translator<UIStrings>.Translate("FinishCall", Translator.CurrentCulture);
          this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.EndCall, displayString, command, context));
        }
        else if (context.CallState.Equals(AccessCallState.Calling))
        {
          if (this.callHandler.CanExecuteRedirection(context))
          {
            displayString = Translator<UIStrings>.Translate("ActiveCallAreaTransferButtonToolTip", Translator.CurrentCulture);
            this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.ExecuteRedirection, displayString, command, context));
          }

          displayString = Translator<UIStrings>.Translate("FinishCall", Translator.CurrentCulture);
          this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.EndCall, displayString, command, context));
        }
      }

      // Door actions apply only to video calls with a contact; each needs a non-empty address to
      // appear.
      if (!context.CallType.Equals(AccessCallType.Video) || context.Contact == null)
      {
        return;
      }

      if (!string.IsNullOrEmpty(context.DoorLightAddress))
      {
        displayString = Translator<UIStrings>.Translate("SwitchDoorLight", Translator.CurrentCulture);
        this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.SwitchDoorLight, displayString, command, context));
      }

      if (!string.IsNullOrEmpty(context.DoorOpenerAddress))
      {
        displayString = Translator<UIStrings>.Translate("OpenDoor", Translator.CurrentCulture);
        this.ContextActions.Add(new TallavelContextMenuItem<CallViewModel>(ContextAction.OpenDoor, displayString, command, context));
      }
    }

    /// <summary>
    /// The volume goes only to whichever slot holds the handler's active call, and only if that
    /// call's volume differs, so equal values send no update.
    /// </summary>
    private void OnSoundVolumeChanged()
    {
      if (this.SourceCall != null)
      {
        if (this.SourceCall.Equals(this.callHandler.ActiveCall))
        {
          if (this.SourceCall.Volume != this.SoundVolume)
          {
            this.SourceCall.Volume = this.SoundVolume;
            this.callHandler.UpdateRenderVolume(this.SoundVolume);
          }
        }
      }

      if (this.TargetCall != null)
      {
        if (this.TargetCall.Equals(this.callHandler.ActiveCall))
        {
          if (this.TargetCall.Volume != this.SoundVolume)
          {
            this.TargetCall.Volume = this.SoundVolume;
            this.callHandler.UpdateRenderVolume(this.SoundVolume);
          }
        }
      }
    }

    private void OnIsMutedChanged()
    {
      // Mute applies to the source call's microphone; with no source call the flag changes without
      // any call to the handler.
      if (this.SourceCall == null)
      {
        return;
      }

      this.callHandler.MuteMicrophone(this.SourceCall, this.IsMuted);
    }

    private void VideoStreamHandler_LiveStreamVideoAvailabilityChanged(object sender, EventArgs<LiveStream> e)
    {
      // Events are ignored until both a video control and a source call exist.
      if (ImageControl == null || this.SourceCall == null)
      {
        return;
      }

      // Only the stream of the source call is used, matched by system id and by entity ignoring
      // case; events for other streams are dropped.
      if (!this.SourceCall.SystemId.Equals(e.Value.SystemId) || !this.SourceCall.CallFieldEntity.Equals(e.Value.Entity, StringComparison.OrdinalIgnoreCase))
      {
        return;
      }

      this.VideoAvailability = e.Value.IsVideoAvailable ? VideoAvailability.Available : VideoAvailability.Undefined;

      // Snapshots are allowed only when the application permits them and video is available.
      this.IsSnapshotEnabled = this.commons.AllowSnapshots && this.VideoAvailability == VideoAvailability.Available;
    }
  }
}
