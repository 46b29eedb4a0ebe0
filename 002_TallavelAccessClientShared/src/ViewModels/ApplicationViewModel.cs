/*
 * Abstract root view model for the main window. It turns master page requests from the master page
 * view controller into a new main content page, clears the login flags on the status bar, the
 * shortcut bar and itself, and starts or stops the ring tone. Tray icon commands forward to the
 * window state handler, and the loaded command starts the controller with the application
 * settings. Settings messages and login changes re-raise property notifications so that bindings
 * on AlwaysOnTop and the notify icon read them again. Page lifecycle runs through
 * MainContentViewModel, which closes the old page before it opens the new one.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Gu.Localization;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Controller;
using Tallavel.Access.ClientShared.Controller.MasterPageViewController;
using Tallavel.Access.ClientShared.Controller.RingToneController;
using Tallavel.Access.ClientShared.ViewModels.MainPages;
using Tallavel.Access.ClientShared.ViewModels.Workbench;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.DomainLogic;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.WindowStateHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.Localization.SupportedLanguages;

namespace Tallavel.Access.ClientShared.ViewModels;

/// <summary>
/// Subclasses supply the notify icon and assign ShortcutBar and StatusBar; the master page handler
/// dereferences both for every page except ContentPage, so they must be set before such a request
/// arrives.
/// </summary>
public abstract class ApplicationViewModel : LoggingBase, INotifyPropertyChanged, IDisposable
{
    #region Fields

    private readonly IWindowStateHandler windowStateHandler_;
    private readonly IRingToneController ringToneController_;

    /// <summary>
    /// Current page, changed only through MainContentViewModel so that PageClosing and PageOpening
    /// calls stay paired.
    /// </summary>
    private MainPageViewModel mainContentViewModel_;
    private bool isLoggedIn_;
    /// <summary>
    /// True only during the first notification in RefreshAlwaysOnTop, which makes AlwaysOnTop
    /// report the inverted setting.
    /// </summary>
    private bool refreshAlwaysOnTop_;

    #endregion

    #region Con(De)structors

    protected ApplicationViewModel(ILogger loggerParam, AppCommons appCommonsParam, Dispatcher dispatcherParam, SharedData sharedData, IClientSharedViewModelFactory clientSharedViewModelFactory,
                                   ICommonsControllerFactory commonsControllerFactory, ISessionContainer sessionContainer, IHandlerFactory handlerFactory,
                                   IMessageManager messageManager)
        : base(loggerParam)
    {
        AppCommons = appCommonsParam;
        Dispatcher = dispatcherParam;
        SharedData = sharedData;
        CommonViewModelFactory = clientSharedViewModelFactory;
        MasterPageViewController = commonsControllerFactory.CreateMasterPageViewController();
        SessionContainer = sessionContainer;
        ringToneController_ = commonsControllerFactory.CreateRingToneController();
        windowStateHandler_ = handlerFactory.CreateWindowStateHandler();

        // The controller starts only when the window's loaded command fires, not at construction;
        // the command parameter is ignored.
        MainWindowLoadedCommand = new RelayCommand(o =>
        {
            MasterPageViewController.Start(SessionContainer.SharedData.ApplicationSettings);
        });

        // Show is reachable both by double-click and by the menu command; all tray actions go
        // through the window state handler rather than the window itself.
        TrayIconCloseCommand = new SmartRelayCommand(() =>
        {
            windowStateHandler_.RequestClose();
        });

        TrayIconDoubleClickCommand = new SmartRelayCommand(() =>
        {
            windowStateHandler_.RequestShow();
        });

        TrayIconShowCommand = new SmartRelayCommand(() =>
        {
            windowStateHandler_.RequestShow();
        });

        // The subscription is made in the constructor so that master page requests raised after
        // construction reach this instance.
        MasterPageViewController.MasterPageUpdateRequested += MasterPageViewController_MasterPageUpdateRequested;

        // The settings message only re-raises AlwaysOnTop, so a bound control re-reads the shared
        // setting.
        messageManager.Subscribe<SettingsChangedMessage>(this, OnSettingsChangedMessageReceived);
    }
    #endregion

    #region Public Properties

    /// <summary>
    ///     Gets the command executed on a double click on the tray icon.
    /// </summary>
    public ICommand? TrayIconDoubleClickCommand { get; }

    /// <summary>
    ///     Gets the show command.
    /// </summary>
    /// <value>The show command.</value>
    public ICommand? TrayIconShowCommand { get; }

    /// <summary>
    ///     Gets the close command.
    /// </summary>
    /// <value>The close command.</value>
    public ICommand? TrayIconCloseCommand { get; }

    public ICommand? MainWindowLoadedCommand { get; }

    public ShortcutBarViewModel ShortcutBar { get; protected set; }

    public StatusBarViewModel StatusBar { get; protected set; }

    public virtual MainPageViewModel MainContentViewModel
    {
        get => mainContentViewModel_;
        set
        {
            // Assigning the page that is already shown does nothing, so that page is not closed
            // and reopened.
            if (Equals(mainContentViewModel_, value))
                return;
            // The old page closes before the new one opens, and either may be null; on the first
            // assignment only PageOpening runs, on the new page.
            mainContentViewModel_?.PageClosing();
            mainContentViewModel_ = value;
            mainContentViewModel_?.PageOpening();
            OnPropertyChanged();
        }
    }

    public virtual string DisplayName { get; protected set; }

    /// <summary>
    /// There is no equality check, so every assignment raises PropertyChanged and
    /// OnIsLoggedInChanged, even when the value does not change.
    /// </summary>
    public bool IsLoggedIn
    {
        get => isLoggedIn_;
        set
        {
            isLoggedIn_ = value;
            OnPropertyChanged();
            OnIsLoggedInChanged();
        }
    }

    /// <summary>
    /// Each of these texts is translated on every read with the current culture instead of being
    /// cached.
    /// </summary>
    public string LocalizeReallyWantToCloseApplication => Translator<UIStrings>.Translate(nameof(UIStrings.ReallyWantToCloseApplication), Translator.CurrentCulture);

    public string LocalizeDoNotAskAgain => Translator<UIStrings>.Translate(nameof(UIStrings.DoNotAskAgain), Translator.CurrentCulture);

    public string LocalizeYes => Translator<UIStrings>.Translate(nameof(UIStrings.Yes), Translator.CurrentCulture);

    public string LocalizeNo => Translator<UIStrings>.Translate(nameof(UIStrings.No), Translator.CurrentCulture);

    public bool CloseImmediately
    {
        // Reads and writes go straight to the shared application settings object, so other users
        // of SharedData see the change at once.
        get => SharedData.ApplicationSettings.CloseImmediately;
        set
        {
            SharedData.ApplicationSettings.CloseImmediately = value;
            OnPropertyChanged();
        }
    }

    public bool AlwaysOnTop
    {
        //Hack: This is a little hacky, but works. We have to refresh on settings change because otherwise the checkbox state would change instantly
        get
        {
            // Example: with the setting true, a refresh first reports false and then true again,
            // which forces a bound check box to read its state anew.
            if (refreshAlwaysOnTop_) return SharedData.ApplicationSettings.AlwaysOnTop ? false : true;
            return SharedData.ApplicationSettings.AlwaysOnTop;
        }
    }
    public abstract string ApplicationNotifyIcon { get; }
    protected AppCommons AppCommons { get; }
    protected Dispatcher Dispatcher { get; }
    protected SharedData SharedData { get; }
    protected ISessionContainer SessionContainer { get; }

    protected IClientSharedViewModelFactory CommonViewModelFactory { get; }
    protected IMasterPageViewController MasterPageViewController { get; }
    #endregion

    #region Public Methods and Operators
    /// <summary>
    ///     Releases resources.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises two AlwaysOnTop notifications, first with the inverted value and then with the real
    /// one, and blocks the calling thread between them.
    /// </summary>
    public void RefreshAlwaysOnTop()
    {
        refreshAlwaysOnTop_ = true;
        OnPropertyChanged(nameof(AlwaysOnTop));
        // The 15 ms pause separates the two notifications in time; the caller waits for the whole
        // of it.
        Thread.Sleep(15);
        refreshAlwaysOnTop_ = false;
        OnPropertyChanged(nameof(AlwaysOnTop));
    }

    #endregion

    #region Methods

    protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        // Raised on the calling thread; nothing here marshals the call to the Dispatcher.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected virtual void OnIsLoggedInChanged()
    {
        // That has a direct impact on the icon...
        OnPropertyChanged(nameof(ApplicationNotifyIcon));
        // AlwaysOnTop is re-raised as well, so its bindings read it again after every login
        // change.
        OnPropertyChanged(nameof(AlwaysOnTop));
    }
    #endregion

    #region Utils

    /// <summary>
    ///     Releases resources.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        // Only the logger call is guarded, and a failure there is written to the console instead
        // of escaping Dispose; the disposing flag is not used.
        string message = string.Format(CultureInfo.CurrentCulture, "{0} ({1}) ({2}) Finalized", GetType().Name, DisplayName, GetHashCode());
        try
        {
            Logger.Debug(message);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }
    }

    /// <summary>
    /// Every page except ContentPage clears the login flag on the status bar, the shortcut bar and
    /// this view model. ContentPage leaves the page and the flags unchanged. EmptyPage clears the
    /// flags but keeps the current content.
    /// </summary>
    protected virtual void MasterPageViewController_MasterPageUpdateRequested(object? sender, MasterPageUpdateRequestedEventArgs e)
    {
        switch (e.RequestedMasterPage)
        {
            case Controller.MasterPageViewController.MasterPage.EmptyPage:
                StatusBar.IsLoggedIn = false;
                ShortcutBar.IsLoggedIn = false;
                IsLoggedIn = false;
                break;
            case Controller.MasterPageViewController.MasterPage.LogOnPage:
                MainContentViewModel = CommonViewModelFactory.CreateLogOnPageViewModel(e.LogOnPageState);
                // The log-on and connection-lost pages initialize the session container again,
                // while the log-off page cleans it up after switching to the disconnecting page.
                SessionContainer.Initialize();
                StatusBar.IsLoggedIn = false;
                ShortcutBar.IsLoggedIn = false;
                IsLoggedIn = false;
                break;
            case Controller.MasterPageViewController.MasterPage.UpdatePage:
                MainContentViewModel = CommonViewModelFactory.CreateSoftwareUpdatePageViewModel(e.ServerIpAddress);
                StatusBar.IsLoggedIn = false;
                ShortcutBar.IsLoggedIn = false;
                IsLoggedIn = false;
                break;
            case Controller.MasterPageViewController.MasterPage.LogOffPage:
                MainContentViewModel = CommonViewModelFactory.CreateDisconnectingMainPageViewModel();
                SessionContainer.CleanUp();
                StatusBar.IsLoggedIn = false;
                ShortcutBar.IsLoggedIn = false;
                IsLoggedIn = false;
                break;
            case Controller.MasterPageViewController.MasterPage.ConnectionLostPage:
                MainContentViewModel = CommonViewModelFactory.CreateConnectionLossViewModel();
                SessionContainer.Initialize();
                StatusBar.IsLoggedIn = false;
                ShortcutBar.IsLoggedIn = false;
                IsLoggedIn = false;
                break;
            case Controller.MasterPageViewController.MasterPage.ContentPage:
                break;
            default:
                // An unknown master page value throws before the ring tone is started or stopped.
                throw new ArgumentOutOfRangeException();
        }

        // The ring tone runs only while the content page is requested, and any other page stops
        // it.
        if (e.RequestedMasterPage == Controller.MasterPageViewController.MasterPage.ContentPage)
            ringToneController_.Start();
        else
            ringToneController_.Stop();
    }

    protected virtual void OnSettingsChangedMessageReceived(SettingsChangedMessage message)
    {
        OnPropertyChanged(nameof(AlwaysOnTop));
    }
    #endregion
}
