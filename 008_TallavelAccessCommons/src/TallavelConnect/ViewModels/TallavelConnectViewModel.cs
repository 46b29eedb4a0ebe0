/*
 * View model of the main window. It gets its business handlers from the factory and turns session
 * connect and disconnect, missed-call and settings events into property notifications for login
 * state, tray icon, context menu and close behaviour. Window pages live in a lazily created
 * collection that Start or the first WindowPages read fills with a logon page. Each added page has
 * its RequestClose routed to OnWindowPageRequestClose, which removes and disposes it and falls
 * back to a new logon page when none remain. Session events are marshalled onto the captured
 * dispatcher before any state changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Gu.Localization;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.AudioHandling;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.DoormaticHandling;
using Tallavel.Access.BusinessLogic.FavoriteHandling;
using Tallavel.Access.BusinessLogic.FileHandling;
using Tallavel.Access.BusinessLogic.JournalHandling;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.BusinessLogic.SessionHandling;
using Tallavel.Access.BusinessLogic.StatePointHandling;
using Tallavel.Access.BusinessLogic.SubscriptionHandling;
using Tallavel.Access.BusinessLogic.VideoHandling;
using Tallavel.Access.BusinessLogic.VideoStreamHandling;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Localization.SupportedLanguages;
using Tallavel.Access.Logging;
using ContextAction = Tallavel.Access.Commons.Other.ContextAction;

namespace Tallavel.Access.Commons.TallavelConnect.ViewModels
{
  public class TallavelConnectViewModel : INotifyPropertyChanged, IDisposable
  {
    private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
    private readonly AppCommons appCommons;
    private readonly IJournalHandler journalHandler;
    private readonly IContactHandler contactHandler;

    private readonly ICameraHandler cameraHandler;
    private readonly ICallHandler callHandler;
    private readonly IVideoStreamHandler videoStreamHandler;
    private readonly IDoormaticHandler doormaticHandler;
    private readonly IFavoriteHandler favoriteHandler;
    private readonly IStatePointHandler statePointHandler;

    private readonly ISubscriptionHandler subscriptionHandler;
    private readonly IFileHandler fileHandler;
    private readonly RelayCommand closeCommand;
    private readonly RelayCommand trayIconCommand;
    private readonly ISystemSoundHandler systemSoundHandler;

    private PageViewModelBase currentWindowPage;
    private ObservableCollection<PageViewModelBase> windowPages;

    private TallavelConnectStatusBarViewModel statusBarComboBox;
    private bool loggedIn;
    private AppType appType;

    private bool displayAudioToolTip;

    /// <summary>
    /// appCommons is stored without a null check; the other arguments are checked before use.
    /// </summary>
    public TallavelConnectViewModel(ICommonViewModelFactory viewModelFactory, IBusinessHandlerFactory businessHandlerFactory, IApplicationStateHandler applicationStateHandler, AppCommons appCommons)
    {
      this.appCommons = appCommons;
      if (businessHandlerFactory == null)
      {
        throw new ArgumentNullException("businessHandlerFactory");
      }

      if (applicationStateHandler == null)
      {
        throw new ArgumentNullException("applicationStateHandler");
      }

      journalHandler = businessHandlerFactory.CreateJournalHandler();
      systemSoundHandler = businessHandlerFactory.CreateSystemSoundHandler();
      contactHandler = businessHandlerFactory.CreateContactHandler();
      cameraHandler = businessHandlerFactory.CreateCameraHandler();
      callHandler = businessHandlerFactory.CreateCallHandler();
      doormaticHandler = businessHandlerFactory.CreateDoormaticHandler();
      favoriteHandler = businessHandlerFactory.CreateFavoriteHandler();
      statePointHandler = businessHandlerFactory.CreateStatePointHandler();
      subscriptionHandler = businessHandlerFactory.CreateSubscriptionHandler();
      fileHandler = businessHandlerFactory.CreateFileHandler();
      videoStreamHandler = businessHandlerFactory.CreateVideoStreamHandler();
      // Captured once so that handlers raised on other threads can marshal UI-bound updates onto
      // this dispatcher.
      Dispatcher = Application.Current.Dispatcher;
      CommonViewModelFactory = viewModelFactory ?? throw new ArgumentNullException("viewModelFactory");
      SettingsHandler = businessHandlerFactory.CreateSettingsHandler();
      SessionHandler = businessHandlerFactory.CreateSessionHandler();

      closeCommand = new RelayCommand(OnRequestClose);
      trayIconCommand = new RelayCommand(OnTrayIcon);

      SessionHandler.SessionConnected += SessionHandler_SessionConnected;
      SessionHandler.SessionDisconnected += SessionHandler_SessionDisconnected;
      journalHandler.MissedCallAvailableChanged += JournalHandler_MissedCallAvailableChanged;
      journalHandler.VoiceMailJournalEntriesUpdated += JournalHandlerVoiceMailJournalEntriesUpdated;
      applicationStateHandler.SettingsChanged += ApplicationStateHandler_SettingsChanged;

      ShortcutBar = viewModelFactory.CreateTallavelConnectShortcutBarViewModel();
      // Rewrites existing menu texts in place by matching each item's action, so this changes
      // nothing until FillContextMenu has filled the menu. It then re-raises the localized dialog
      // strings so their bindings re-read them in the new culture.
      Translator.CurrentCultureChanged += (sender, args) =>
      {
        Dispatcher.Invoke(() =>
        {
          var isConcierge = AppType == AppType.Concierge;
          foreach (var item in NotifyIconContextMenu)
          {
            if (item.Action == ContextAction.CloseApplication)
            {
              item.ItemText = Translator<UIStrings>.Translate(isConcierge ? nameof(UIStrings.CloseConcierge) : nameof(UIStrings.CloseAsht), args.Culture);
            }
            else if (item.Action == ContextAction.ShowApplication)
            {
              item.ItemText = Translator<UIStrings>.Translate(isConcierge ? nameof(UIStrings.ShowApplication) : nameof(UIStrings.ShowAsht), args.Culture);
            }
          }

          OnPropertyChanged(nameof(LocalizeReallyWantToCloseApplication));
          OnPropertyChanged(nameof(LocalizeDoNotAskAgain));
          OnPropertyChanged(nameof(LocalizeYes));
          OnPropertyChanged(nameof(LocalizeNo));
        });
      };
    }

    public event EventHandler RequestClose;

    public event EventHandler TrayIconDoubleClick;

    public event EventHandler ShowApplication;

    public event PropertyChangedEventHandler PropertyChanged;

    public event EventHandler FirstStartCompleted;

    /// <summary>
    /// Filled by FillContextMenu with a show item and a close item, in that order.
    /// </summary>
    public ObservableCollection<TallavelContextMenuItem<string>> NotifyIconContextMenu { get; } = new ObservableCollection<TallavelContextMenuItem<string>>();

    public TallavelConnectStatusBarViewModel StatusBarComboBox
    {
      get => statusBarComboBox;

      // Only derived view models assign this; assigning an equal value raises no notification.
      protected set
      {
        if (Equals(statusBarComboBox, value))
        {
          return;
        }

        statusBarComboBox = value;
        OnPropertyChanged(nameof(StatusBarComboBox));
      }
    }

    public TallavelConnectShortcutBarViewModel ShortcutBar { get; }

    /// <summary>
    /// Several computed properties read this flag, so the setter notifies them too, then LoggedIn
    /// itself.
    /// </summary>
    public bool LoggedIn
    {
      get => loggedIn;
      set
      {
        if (loggedIn == value)
        {
          return;
        }

        loggedIn = value;

        OnPropertyChanged(nameof(LoggedInNoMissedActivity));
        OnPropertyChanged(nameof(LoggedInMissedActivity));
        OnPropertyChanged(nameof(CloseBehavior));
        OnPropertyChanged(nameof(ApplicationNotifyIcon));
        OnPropertyChanged(nameof(LoggedIn));
      }
    }

    /// <summary>
    /// Logically the negation of LoggedInMissedActivity: when logged out it is true whatever the
    /// journal reports.
    /// </summary>
    public bool LoggedInNoMissedActivity => !LoggedIn || (LoggedIn && !MissedCallsAvailable);

    public bool LoggedInMissedActivity => LoggedIn && MissedCallsAvailable;

    /// <summary>
    /// The outgoing page gets PageWillBeClosed before the field changes and the incoming page gets
    /// PageWillBeOpened after, and either may be null.
    /// </summary>
    public PageViewModelBase CurrentWindowPage
    {
      get => currentWindowPage;
      protected set
      {
        if (value == currentWindowPage)
        {
          return;
        }

        currentWindowPage?.PageWillBeClosed();
        currentWindowPage = value;
        currentWindowPage?.PageWillBeOpened();
        OnPropertyChanged(nameof(CurrentWindowPage));
      }
    }

    /// <summary>
    /// The field is set before AddHandler reads WindowPages again, so that inner read returns it
    /// without recursing. The collection handler is attached before InitializeWindowPages, so the
    /// first logon page already gets its RequestClose hooked.
    /// </summary>
    public ObservableCollection<PageViewModelBase> WindowPages
    {
      get
      {
        if (windowPages != null)
        {
          return windowPages;
        }

        windowPages = new ObservableCollection<PageViewModelBase>();
        WeakEventManager<ObservableCollection<PageViewModelBase>, NotifyCollectionChangedEventArgs>.AddHandler(WindowPages, "CollectionChanged", OnWindowPagesChanged);
        InitializeWindowPages();
        return windowPages;
      }
    }

    /// <summary>
    /// When logged out, CloseToTray is ignored and CloseImmediately alone chooses 2 or 0. When
    /// logged in with CloseToTray set, HideFromTaskBar chooses 3 or 1; for example CloseToTray true
    /// and HideFromTaskBar false gives 1. Logged in without CloseToTray again falls back to 2 or 0.
    /// </summary>
    public int CloseBehavior
    {
      get
      {
        if (!LoggedIn)
        {
          return SettingsHandler.ApplicationSettings.CloseImmediately
                   ? 2
                   : 0;
        }

        if (SettingsHandler.ApplicationSettings.CloseToTray)
        {
          return SettingsHandler.ApplicationSettings.HideFromTaskBar
                   ? 3
                   : 1;
        }

        return SettingsHandler.ApplicationSettings.CloseImmediately
                 ? 2
                 : 0;
      }
    }



    /// <summary>
    /// Writes straight into the in-memory application settings; persisting happens through
    /// SettingsHandler.Save in StopAndClose.
    /// </summary>
    public bool CloseImmediately
    {
      get => SettingsHandler.ApplicationSettings.CloseImmediately;
      set
      {
        if (CloseImmediately == value)
        {
          return;
        }

        SettingsHandler.ApplicationSettings.CloseImmediately = value;

        OnPropertyChanged(nameof(CloseImmediately));
      }
    }

    public bool ShowTaskBarState => !SettingsHandler.ApplicationSettings.HideFromTaskBar;

    public ICommonViewModelFactory CommonViewModelFactory { get; }

    public ISessionHandler SessionHandler { get; }

    public AppType AppType
    {
      get => appType;
      set
      {
        if (appType == value)
        {
          return;
        }

        appType = value;
        OnPropertyChanged(nameof(AppType));
      }
    }

    public Dispatcher Dispatcher { get; }

    public ICommand CloseCommand => closeCommand;

    public ICommand TrayIconCommand => trayIconCommand;

    /// <summary>
    /// Each of these is translated on every read with the current culture, and the culture-change
    /// handler raises their notifications.
    /// </summary>
    public string LocalizeReallyWantToCloseApplication
    {
      get { return Translator<UIStrings>.Translate(nameof(UIStrings.ReallyWantToCloseApplication), Translator.CurrentCulture); }
    }

    public string LocalizeDoNotAskAgain
    {
      get { return Translator<UIStrings>.Translate(nameof(UIStrings.DoNotAskAgain), Translator.CurrentCulture); }
    }

    public string LocalizeYes
    {
      get { return Translator<UIStrings>.Translate(nameof(UIStrings.Yes), Translator.CurrentCulture); }
    }

    public string LocalizeNo
    {
      get { return Translator<UIStrings>.Translate(nameof(UIStrings.No), Translator.CurrentCulture); }
    }

    public bool DisplayAudioToolTip
    {
      get => displayAudioToolTip;
      set
      {
        if (displayAudioToolTip == value)
        {
          return;
        }

        displayAudioToolTip = value;
        OnPropertyChanged(nameof(DisplayAudioToolTip));
      }
    }

    public ISettingsHandler SettingsHandler { get; }

    /// <summary>
    /// The missed-activity icon is shown only when logged in and the journal reports a missed call;
    /// otherwise the plain icon is used.
    /// </summary>
    public virtual string ApplicationNotifyIcon
    {
      get
      {
        string returnValue;
        if (LoggedIn)
        {
          if (MissedCallsAvailable)
          {
            returnValue = "/InternalPhoneTrayIconMissedActivity.ico";
          }
          else
          {
            returnValue = "/InternalPhoneTrayIcon.ico";
          }
        }
        else
        {
          returnValue = "/InternalPhoneTrayIcon.ico";
        }

        return returnValue;
      }
    }

    /// <summary>
    /// A NullReferenceException from the journal handler is treated as having no missed calls
    /// rather than being passed to bindings.
    /// </summary>
    protected bool MissedCallsAvailable
    {
      get
      {
        try
        {
          return journalHandler.MissedCallAvailable;
        }
        catch (NullReferenceException)
        {
          return false;
        }
      }
    }

    /// <summary>
    /// Does the same setup as the first WindowPages read and returns at once if the collection
    /// already exists, so a second call adds no further logon page.
    /// </summary>
    public void Start()
    {
      if (windowPages != null)
        return;

      windowPages = new ObservableCollection<PageViewModelBase>();
      WeakEventManager<ObservableCollection<PageViewModelBase>, NotifyCollectionChangedEventArgs>.AddHandler(WindowPages, "CollectionChanged", OnWindowPagesChanged);
      InitializeWindowPages();
    }

    /// <summary>
    /// Does nothing when no session is connected, so settings are then not saved here either.
    /// Otherwise it saves the application settings and plays the logoff jingle. It then blocks the
    /// calling thread for one second before stopping all live streams and disconnecting.
    /// </summary>
    public void StopAndClose()
    {
      if (!SessionHandler.IsConnected)
        return;

      SettingsHandler.Save(AvailableSetting.Application);
      systemSoundHandler.PlayLogoffJingle();
      logger.Info("Logoff jingle played");
      Thread.Sleep(1000);
      videoStreamHandler.StopAndCancelAllLiveStreams();
      logger.Info("All stream have been cancelled");
      SessionHandler.DisconnectAndShutdown();
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Clears the menu and rebuilds it. Concierge apps use different text keys for both entries.
    /// The show entry runs the same command as the tray icon, so choosing it raises
    /// TrayIconDoubleClick.
    /// </summary>
    protected void FillContextMenu()
    {
      NotifyIconContextMenu.Clear();
      var closeAppLocation = nameof(UIStrings.CloseAsht);
      var showAppLocation = nameof(UIStrings.ShowAsht);

      if (AppType == AppType.Concierge)
      {
        closeAppLocation = nameof(UIStrings.CloseConcierge);
        showAppLocation = nameof(UIStrings.ShowApplication);
      }

      NotifyIconContextMenu.Add(new TallavelContextMenuItem<string>(ContextAction.ShowApplication, Translator<UIStrings>.Translate(showAppLocation, Translator.CurrentCulture), trayIconCommand, string.Empty));
      NotifyIconContextMenu.Add(new TallavelContextMenuItem<string>(ContextAction.CloseApplication, Translator<UIStrings>.Translate(closeAppLocation, Translator.CurrentCulture), closeCommand, string.Empty));

      OnPropertyChanged(nameof(NotifyIconContextMenu));
    }

    /// <summary>
    /// Only the session subscriptions are removed here. If neither Start nor WindowPages ran
    /// before, the WindowPages read below first creates the collection and a logon page, which are
    /// then removed and disposed as well.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposing)
      {
        return;
      }

      SessionHandler.SessionConnected -= SessionHandler_SessionConnected;
      SessionHandler.SessionDisconnected -= SessionHandler_SessionDisconnected;

      ShortcutBar.Dispose();
      fileHandler.Dispose();

      // A snapshot is iterated because each Remove changes the collection and fires
      // OnWindowPagesChanged, which resets and unhooks the page before it is disposed.
      foreach (var windowPage in WindowPages.ToArray())
      {
        WindowPages.Remove(windowPage);
        windowPage.Dispose();
      }
    }

    /// <summary>
    /// If creating, adding or showing the logon page throws, the page is disposed when it was
    /// created and the exception is rethrown.
    /// </summary>
    protected virtual void InitializeWindowPages()
    {
      LogOnPageViewModel logOnPageViewModel = null;

      try
      {
        logOnPageViewModel = CommonViewModelFactory.CreateLogOnPageViewModel();
        WindowPages.Add(logOnPageViewModel);
        // WindowPages is not empty here, so OnShowApplication can select index 0 and raise
        // ShowApplication.
        OnShowApplication();
      }
      catch
      {
        logOnPageViewModel?.Dispose();
        throw;
      }
    }

    /// <summary>
    /// Ignores senders that are not pages or not in the collection. Removing a page triggers
    /// OnWindowPagesChanged before Dispose. An emptied collection gets a new logon page, and the
    /// first page then becomes current; for example, with pages A and B, closing B makes A current.
    /// </summary>
    protected virtual void OnWindowPageRequestClose(object sender, EventArgs e)
    {
      if (!(sender is PageViewModelBase windowPage)
          || !windowPages.Contains(windowPage))
      {
        return;
      }

      if (windowPages.Any())
        windowPages.Remove(windowPage);

      windowPage.Dispose();
      if (windowPages.Count == 0)
      {
        InitializeWindowPages();
      }

      if (windowPages == null)
      {
        WeakEventManager<ObservableCollection<PageViewModelBase>, NotifyCollectionChangedEventArgs>.AddHandler(WindowPages, "CollectionChanged", OnWindowPagesChanged);
        InitializeWindowPages();
      }

      if (windowPages.Any())
        CurrentWindowPage = WindowPages[0];
    }

    /// <summary>
    /// Requires at least one page, since it selects index 0 unchecked.
    /// </summary>
    protected virtual void OnShowApplication()
    {
      CurrentWindowPage = WindowPages[0];
      OnApplicationShowing();
    }

    protected void OnApplicationShowing()
    {
      ShowApplication?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Removing the handler before adding it keeps a page that is added again from being hooked
    /// twice. A Clear raises a Reset with no OldItems, so pages removed that way are neither reset
    /// nor unhooked here.
    /// </summary>
    protected virtual void OnWindowPagesChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.NewItems != null
          && e.NewItems.Count > 0)
      {
        foreach (PageViewModelBase newItem in e.NewItems)
        {
          newItem.RequestClose -= OnWindowPageRequestClose;
          newItem.RequestClose += OnWindowPageRequestClose;
        }
      }

      if (e.OldItems != null
          && e.OldItems.Count > 0)
      {
        foreach (PageViewModelBase oldItem in e.OldItems)
        {
          oldItem.Reset();
          oldItem.RequestClose -= OnWindowPageRequestClose;
        }
      }
    }

    /// <summary>
    /// Called on every session connect, not only the first one. With no subscriber, the event is
    /// only logged at debug level.
    /// </summary>
    protected virtual void OnFirstStartCompleted()
    {
      if (FirstStartCompleted != null)
      {
        FirstStartCompleted(this, EventArgs.Empty);
      }
      else
      {
        logger.Debug(string.Format("No subscription to the '{0}' event.", nameof(FirstStartCompleted)));
      }
    }

    /// <summary>
    /// Runs synchronously on the UI thread. LoggedIn drops first so that dependent bindings update
    /// before the handlers are reset, the logoff jingle plays, CloseBehavior is re-read and the
    /// entity id is cleared.
    /// </summary>
    protected virtual void SessionHandler_SessionDisconnected(object sender, SessionDisconnectedEventArgs e)
    {
      Dispatcher.Invoke(() =>
        {
          logger.Info("Resetting all handlers.");
          LoggedIn = false;

          journalHandler.Reset();
          contactHandler.ClearContactList();
          cameraHandler.Reset();
          callHandler.Reset();
          videoStreamHandler.Reset();
          doormaticHandler.Reset();
          favoriteHandler.Reset();
          statePointHandler.Reset();
          subscriptionHandler.Reset();
          systemSoundHandler.PlayLogoffJingle();

          OnPropertyChanged(nameof(CloseBehavior));

          appCommons.EntityId = string.Empty;
        }
      );
    }

    /// <summary>
    /// When called off the UI thread, it re-posts itself asynchronously to the dispatcher with the
    /// same arguments and returns, so the branch below only ever runs on the UI thread.
    /// </summary>
    private void SessionHandler_SessionConnected(object sender, EventArgs e)
    {
      if (Dispatcher.CheckAccess())
      {
        logger.Info("Session is connected, playing jingle");
        LoggedIn = true;
        systemSoundHandler.PlayLogonJingle();
        OnPropertyChanged(nameof(CloseBehavior));
        OnFirstStartCompleted();
      }
      else
      {
        Dispatcher.BeginInvoke(new EventHandler(SessionHandler_SessionConnected), sender, e);
      }
    }

    /// <summary>
    /// Only notifies; each of these properties reads MissedCallsAvailable again when bindings query
    /// them.
    /// </summary>
    private void JournalHandler_MissedCallAvailableChanged(object sender, EventArgs e)
    {
      OnPropertyChanged(nameof(LoggedInNoMissedActivity));
      OnPropertyChanged(nameof(LoggedInMissedActivity));
      OnPropertyChanged(nameof(ApplicationNotifyIcon));
    }

    /// <summary>
    /// CloseBehavior and CloseImmediately both read the settings object directly, so raising these
    /// is enough to refresh bindings.
    /// </summary>
    private void ApplicationStateHandler_SettingsChanged(object sender, EventArgs e)
    {
      OnPropertyChanged(nameof(CloseBehavior));
      OnPropertyChanged(nameof(CloseImmediately));
    }

    private void JournalHandlerVoiceMailJournalEntriesUpdated(object sender, ListUpdatedEventArgs<VoicemailJournalEntryViewModel> e)
    {
      OnPropertyChanged(nameof(ApplicationNotifyIcon));
    }

    private void OnRequestClose(object parameter)
    {
      RequestClose?.Invoke(this, EventArgs.Empty);
    }

    private void OnTrayIcon(object parameter)
    {
      TrayIconDoubleClick?.Invoke(this, EventArgs.Empty);
    }
  }
}
