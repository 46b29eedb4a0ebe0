/*
 * Starts the WPF client. The constructor builds the Ninject kernel and attaches exception logging.
 * OnStartup then runs a fixed sequence: the single-instance check, shared app state, the database
 * schema update, loading settings, SIP log rotation, culture, skin, and finally the main and
 * widget windows. The mode handler and widget window it stores are read later by
 * SingleInstanceCallback, which another instance's start triggers. OnExit flushes logging and ends
 * the process.
 */
using Gu.Localization;
using Ninject;
using NLog;
using Tallavel.Access.Client.Handler;
using Tallavel.Access.Client.Handler.ClientModeHandler;
using Tallavel.Access.Client.Miscellaneous;
using Tallavel.Access.Client.ViewModels;
using Tallavel.Access.Client.Views;
using Tallavel.Access.Client.Views.MainPages;
using Tallavel.Access.Client.Views.Widget;
using Tallavel.Access.ClientShared.Services;
using Tallavel.Access.ClientShared.Services.SipLogRotateService;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Services;
using Tallavel.Access.DomainLogic.Services.DatabaseSchemaUpdateService;
using Tallavel.Access.Utilities;
using Tallavel.Access.Utilities.SingleInstance;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;

namespace Tallavel.Access.Client
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    #region Fields
    #region ReadOnlyFields
    /// <summary>
    /// Set in the constructor, so the exception handlers and every later method can use it.
    /// </summary>
    private readonly ILogger logger_;
    private readonly IKernel kernel_;
    /// <summary>
    /// Null until the end of OnStartup; SingleInstanceCallback uses null-conditional access to
    /// allow for that.
    /// </summary>
    private WidgetMainWindowView? widgetMainWindowView_;
    private IClientModeHandler? clientModeHandler_;
    #endregion
    #endregion

    #region Constructors
    /// <summary>
    /// C'Tor App
    /// </summary>
    public App()
    {
      // The kernel must exist before OnStartup, because all services and views there are resolved
      // from it.
      kernel_ = ClientHelper.InitKernel();
      logger_ = LogManager.GetCurrentClassLogger();

      // These three handlers only log. None marks the exception handled or observed, so each
      // runtime's default outcome still follows.
      AppDomain.CurrentDomain.UnhandledException += (sender, eventArgs) =>
        logger_.Error(eventArgs.ExceptionObject as Exception, "Encountered an unhandled exception.");

      TaskScheduler.UnobservedTaskException += (sender, eventArgs) =>
        logger_.Error(eventArgs.Exception, "Encountered an unhandled task exception.");

      Current.DispatcherUnhandledException += (sender, args) =>
        logger_.Error(args.Exception, "Encountered an unhandled dispatcher exception.");
    }
    #endregion

    #region [ProtectedMethods]
    /// <inheritdoc />
    protected override void OnStartup(StartupEventArgs e)
    {
      // Default culture from the OS; a language saved in settings replaces it further down.
      var cultureInfo = new CultureInfo(GetCurrentCultureIdentifier());

      logger_.Info("+-------------------------------------+");
      logger_.Info("|    Starting Tallavel Access Client    |");
      logger_.Info("+-------------------------------------+");

      if (CommandLineOptions.Instance.EnableSoftwareRendering)
        RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;

      // Check if an instance is already running.
      if (!ApplicationInstanceManager.CreateSingleInstance(SingleInstanceCallback))
      {
        // Startup stops before any settings, services or windows are created.
        Shutdown();
        return;
      }

      var appSettings = Tallavel.Access.Client.Properties.Settings.Default;
      var appCommons = kernel_.Get<AppCommons>();
      // Shared state is filled in before the schema update and settings load, which run after it.
      appCommons.AppType = AppType.Console;
      // The logged pair shows the raw setting next to the level it was converted to.
      appCommons.SetSipLogLevel(appSettings.SipLogLevel);
      logger_.Debug("SIP log level: '{0} -> {1}'", appSettings.SipLogLevel, appCommons.SipLogLevel);
      appCommons.CommandLine = CommandLineOptions.Instance.Options;

      // A failed update is only logged; startup continues with the existing schema.
      ExecuteDatabaseSchemaUpdate();

      //Load application settings first to get all required information
      var settingsHandler = kernel_.Get<ISettingsHandler>();
      // The theme below is read from settingsHandler, resolved from the kernel. The language is
      // read from settingsHandler2, which is created, initialized and loaded here.
      var handlerFactory = kernel_.Get<IHandlerFactory>();

      var settingsHandler2 = handlerFactory.CreateSettingsHandler();
      settingsHandler2.Initialize();
      settingsHandler2.Load();

      var sipLogRotateService = kernel_.Get<ICommonsServiceFactory>().CreateSipLogRotateService();
      // Rotation is configured with the saved interval and the SIP stack's log folder, then run
      // once at every start.
      sipLogRotateService.Init(appSettings.SipLogRotateInterval, appCommons.SipStackLogFolder);
      sipLogRotateService.Rotate();

      IClientHandlerFactory clientHandlerFactory = kernel_.Get<IClientHandlerFactory>();
      clientModeHandler_ = clientHandlerFactory.CreateClientModeHandler();

      //Setup the language settings
      logger_.Trace("Get culture");
      var language = settingsHandler2.ApplicationSettings.Language;
      // An empty saved language is filled with the detected culture name, so the settings reflect
      // what is actually in use.
      if (!string.IsNullOrEmpty(language))
        cultureInfo = new CultureInfo(language);
      else
        settingsHandler2.ApplicationSettings.Language = cultureInfo.Name;

      Thread.CurrentThread.CurrentCulture = cultureInfo;
      Thread.CurrentThread.CurrentUICulture = cultureInfo;

      // The translator gets only the neutral language, e.g. "de-AT" becomes "de".
      Translator.Culture = new CultureInfo(cultureInfo.TwoLetterISOLanguageName);

      logger_.Trace("Ensure the current culture passed into bindings is the OS culture.");
      // This sets the default Language of every FrameworkElement, which bindings use for
      // formatting. It is done before any window exists so all of them inherit it.
      FrameworkElement.LanguageProperty.OverrideMetadata(
        typeof(FrameworkElement),
        new FrameworkPropertyMetadata(
          XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

      logger_.Trace("Get themes for skins");
      Properties["Tallavel Connect Dark Skin"] = Application.LoadComponent(new Uri(
        "Tallavel.Access.ControlLibrary;Component/Themes/TallavelConnect.DarkSkin.xaml",
        UriKind.Relative)) as ResourceDictionary;
      Properties["Tallavel Connect Bright Skin"] = Application.LoadComponent(new Uri(
        "/Tallavel.Access.ControlLibrary;Component/Themes/TallavelConnect.BrightSkin.xaml",
        UriKind.Relative)) as ResourceDictionary;
      // Both skins carry the view templates of App.xaml, which a skin would otherwise replace.
      foreach (var skin in new[] { "Tallavel Connect Dark Skin", "Tallavel Connect Bright Skin" })
        ((ResourceDictionary)Properties[skin]).MergedDictionaries.Add(Resources);

      // The saved theme is used directly as a key into Properties, so it must equal one of the two
      // skin names stored above.
      var theme = settingsHandler.ApplicationSettings.Theme;
      if (!string.IsNullOrEmpty(theme))
      {
        logger_.Trace("Load last used skin");
        Current.Resources = Current.Properties[theme] as ResourceDictionary;
      }
      else
      {
        logger_.Trace("Load skin from settings");
        Current.Resources = Current.Properties["Tallavel Connect Dark Skin"] as ResourceDictionary;
      }

      // Called only after Resources holds the chosen skin, so the windows built next resolve their
      // styles from it.
      base.OnStartup(e);
      //Create and show main window
      var ashtViewFactory = kernel_.Get<IAshtViewFactory>();
      var viewModelFactory = kernel_.Get<IAshtViewModelFactory>();

      var clientMainWindowViewModel = viewModelFactory.CreateClientMainWindowViewModel();
      var clientMainWindowView = ashtViewFactory.CreateClientMainWindowView(clientMainWindowViewModel);
      // Assigning MainWindow is what lets SingleInstanceCallback find this window again.
      Current.MainWindow = clientMainWindowView;
      clientMainWindowView.Show();

      var widgetMainWindowViewModel = viewModelFactory.CreateWidgetMainWindowViewModel();
      widgetMainWindowView_ = ashtViewFactory.CreateWidgetMainWindowView(widgetMainWindowViewModel);
      // Showing and then hiding creates the widget window once and leaves it hidden, ready to be
      // activated later.
      widgetMainWindowView_.Show();
      widgetMainWindowView_.Hide();
    }

    /// <inheritdoc />
    protected override void OnExit(ExitEventArgs e)
    {
      base.OnExit(e);
      // NLog is flushed before Environment.Exit ends the process with the current exit code,
      // whether or not other threads are still running.
      LogManager.Shutdown();
      Environment.Exit(Environment.ExitCode);
    }
    #endregion

    #region [PrivateMethods]
    /// <summary>
    /// Returns the OS UI culture name if it or its parent is supported, otherwise "en". For
    /// example, "de-AT" is kept via its parent "de", while "ja-JP" gives "en".
    /// </summary>
    private static string GetCurrentCultureIdentifier()
    {
      var installedUiCulture = CultureInfo.InstalledUICulture;
      var cultureArray = new Collection<CultureInfo>
      {
        new CultureInfo("de"),
        new CultureInfo("fr"),
        new CultureInfo("en"),
        new CultureInfo("pl"),
        new CultureInfo("nl"),
        new CultureInfo("da"),
        new CultureInfo("es"),
        new CultureInfo("it"),
        new CultureInfo("sv"),
        new CultureInfo("ru")
      };
      // Czech is only accepted when the command-line flag enables it.
      if (CommandLineOptions.Instance.EnableCzechLanguage)
        cultureArray.Add(new CultureInfo("cs"));

      if (!cultureArray.Contains(installedUiCulture) && !cultureArray.Contains(installedUiCulture.Parent))
        return "en";
      return installedUiCulture.Name;
    }

    /// <summary>
    /// Runs when another instance starts. It brings forward whichever view is current: the widget
    /// if the mode handler reports the widget view, otherwise the main window.
    /// </summary>
    private void SingleInstanceCallback(object sender, InstanceCallbackEventArgs args)
    {
      logger_.Info("A second instance tried to start.");

      if (args == null || Dispatcher == null)
        return;

      // The callback can arrive off the UI thread, so window access is queued onto the dispatcher.
      Dispatcher.InvokeAsync(() =>
      {
        if (clientModeHandler_?.CurrentClientView == ClientView.Widget)
        {
          widgetMainWindowView_?.Activate(true);
        }
        else if (MainWindow is ClientMainWindowView clientMainWindowView)
        {
          clientMainWindowView.Activate(true);
        }
      });
    }

    /// <summary>
    /// Updates the schema only when the service reports it is required. A failure is logged and not
    /// thrown, so OnStartup goes on.
    /// </summary>
    private void ExecuteDatabaseSchemaUpdate()
    {
      IDatabaseSchemaUpdateService databaseSchemaUpdateService = kernel_.Get<IBusinessLogicServiceFactory>().CreateDatabaseSchemaUpdateService();

      if (databaseSchemaUpdateService.CheckIsUpdateRequired())
      {
        var result = databaseSchemaUpdateService.UpdateDatabaseSchema();

        if (result.IsFailure)
        {
          logger_.Error(result.Error);
        }
      }
      else
      {
        logger_.Info("No database update required.");
      }
    }
    #endregion
  }
}
