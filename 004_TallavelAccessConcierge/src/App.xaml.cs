/*
 * Starts the Concierge desktop application. The constructor builds the dependency kernel and logs
 * exceptions that nothing else catches. OnStartup then runs a fixed sequence: it refuses a second
 * instance, prepares the common settings, updates the database schema if needed, loads the
 * settings, rotates the SIP logs, applies the culture, and loads and picks a skin. Only then does
 * it create and show the main window. OnExit flushes the logs and ends the process. A second start
 * is routed to SingleInstanceCallback, which brings the existing window to the front.
 */
using Gu.Localization;
using Ninject;
using NLog;
using Tallavel.Access.ClientShared.Services;
using Tallavel.Access.Concierge.Miscellaneous;
using Tallavel.Access.Concierge.ViewModels;
using Tallavel.Access.Concierge.Views;
using Tallavel.Access.Concierge.Views.MainPages;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Services;
using Tallavel.Access.Utilities;
using Tallavel.Access.Utilities.SingleInstance;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;

namespace Tallavel.Access.Concierge
{
    /// <summary>
    /// Interaction logic for App.xaml: the Concierge's start, on the model of the desk client's.
    /// </summary>
    public partial class App : Application
    {
        private readonly ILogger logger_;
        private readonly IKernel kernel_;

        public App()
        {
            // The kernel is built in the constructor because it binds
            // Application.Current.Dispatcher. WPF sets Application.Current once an Application is
            // constructed.
            kernel_ = ConciergeHelper.InitKernel();
            logger_ = LogManager.GetCurrentClassLogger();

            // Three hooks cover the places where exceptions can go unhandled: any thread in the
            // domain, tasks whose exceptions nobody observed, and the UI dispatcher. If the
            // unhandled object is not an Exception, the cast gives null and only the message is
            // logged.
            AppDomain.CurrentDomain.UnhandledException += (sender, eventArgs) =>
                logger_.Error(eventArgs.ExceptionObject as Exception, "Encountered an unhandled exception.");

            TaskScheduler.UnobservedTaskException += (sender, eventArgs) =>
                logger_.Error(eventArgs.Exception, "Encountered an unhandled task exception.");

            // The dispatcher handler does not set Handled, so the exception is logged and WPF's
            // normal handling continues.
            Current.DispatcherUnhandledException += (sender, args) =>
                logger_.Error(args.Exception, "Encountered an unhandled dispatcher exception.");
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            logger_.Info("+----------------------------------------+");
            logger_.Info("|    Starting Tallavel Access Concierge    |");
            logger_.Info("+----------------------------------------+");

            // This must run before any window is created, because ProcessRenderMode applies to the
            // whole process.
            if (CommandLineOptions.Instance.EnableSoftwareRendering)
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;

            // Check if an instance is already running.
            if (!ApplicationInstanceManager.CreateSingleInstance(SingleInstanceCallback))
            {
                // Shutdown still raises Exit, so OnExit runs for the refused instance too. The
                // return skips all further start steps.
                Shutdown();
                return;
            }

            // The kernel has set the application type (Porter) already.
            var appSettings = Tallavel.Access.Concierge.Properties.Settings.Default;
            var appCommons = kernel_.Get<AppCommons>();
            appCommons.SetSipLogLevel(appSettings.SipLogLevel);
            appCommons.CommandLine = CommandLineOptions.Instance.Options;

            // The schema update runs before the settings handler loads anything. A failed update
            // only logs an error, and the start continues.
            ExecuteDatabaseSchemaUpdate();

            // Load application settings first to get all required information
            var settingsHandler = kernel_.Get<IHandlerFactory>().CreateSettingsHandler();
            settingsHandler.Initialize();
            settingsHandler.Load();

            var sipLogRotateService = kernel_.Get<ICommonsServiceFactory>().CreateSipLogRotateService();
            sipLogRotateService.Init(appSettings.SipLogRotateInterval, appCommons.SipStackLogFolder);
            // The rotation runs once at every start, after it is set up with the configured
            // interval and the SIP stack's log folder.
            sipLogRotateService.Rotate();

            // An empty setting is filled with the OS culture name.
            var cultureInfo = CultureInfo.InstalledUICulture;
            var language = settingsHandler.ApplicationSettings.Language;
            // When the setting is empty, the OS culture is used and its name is written back into
            // the settings object. For example, "de-CH" is stored, and the next start uses it
            // explicitly.
            if (!string.IsNullOrEmpty(language))
                cultureInfo = new CultureInfo(language);
            else
                settingsHandler.ApplicationSettings.Language = cultureInfo.Name;

            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            // The translator is given only the neutral language, so "de-CH" becomes "de" for
            // Gu.Localization. The thread cultures keep the full culture.
            Translator.Culture = new CultureInfo(cultureInfo.TwoLetterISOLanguageName);
            // This gives XAML elements the chosen language for formatting, instead of WPF's
            // default en-US. WPF allows this metadata override once per type, so it belongs in the
            // one-time startup.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(cultureInfo.IetfLanguageTag)));

            // Each skin is stored in the application Properties under its display name. If the
            // loaded component is not a ResourceDictionary, the entry is null and the merge loop
            // below skips it.
            Properties["Tallavel Connect Dark Skin"] = LoadComponent(new Uri(
                "/Tallavel.Access.ControlLibrary;Component/Themes/TallavelConnect.DarkSkin.xaml",
                UriKind.Relative)) as ResourceDictionary;
            Properties["Tallavel Connect Bright Skin"] = LoadComponent(new Uri(
                "/Tallavel.Access.ControlLibrary;Component/Themes/TallavelConnect.BrightSkin.xaml",
                UriKind.Relative)) as ResourceDictionary;

            // A skin replaces the application's resources (here and in the general settings), so
            // each skin carries App.xaml's view templates.
            foreach (var skin in new[] { "Tallavel Connect Dark Skin", "Tallavel Connect Bright Skin" })
                (Properties[skin] as ResourceDictionary)?.MergedDictionaries.Add(Resources);

            var theme = settingsHandler.ApplicationSettings.Theme;
            // The saved theme name, or StartSkin when no theme is saved, is used as a Properties
            // key. It must match one of the two skin names above to select a dictionary.
            Current.Resources = Current.Properties[string.IsNullOrEmpty(theme) ? appSettings.StartSkin : theme] as ResourceDictionary;

            // The base call raises the Startup event after culture and skin are in place, before
            // the main window exists.
            base.OnStartup(e);

            // Create and show main window
            var viewModel = kernel_.Get<IAscViewModelFactory>().CreateConciergeMainWindowViewModel();
            var view = kernel_.Get<IAscViewFactory>().CreateConciergeWindowView(viewModel);
            // MainWindow is set here so that SingleInstanceCallback can find this window later.
            Current.MainWindow = view;
            view.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Flushes buffered log targets before Environment.Exit ends the process.
            base.OnExit(e);
            LogManager.Shutdown();
            // Environment.Exit ends the process with the current exit code even if other
            // foreground threads are still running.
            Environment.Exit(Environment.ExitCode);
        }

        /// <summary>
        /// Called when another instance starts: brings the main window forward on the UI thread.
        /// </summary>
        private void SingleInstanceCallback(object sender, InstanceCallbackEventArgs args)
        {
            logger_.Info("A second instance tried to start.");

            // Nothing is queued without arguments or a dispatcher. Otherwise InvokeAsync posts the
            // activation to the UI thread and returns without waiting for it.
            if (args == null || Dispatcher == null)
                return;

            Dispatcher.InvokeAsync(() => (MainWindow as ConciergeWindowView)?.Activate(true));
        }

        /// <summary>
        /// Updates the local database only when required. A failed update is logged, and the start
        /// goes on.
        /// </summary>
        private void ExecuteDatabaseSchemaUpdate()
        {
            var databaseSchemaUpdateService = kernel_.Get<IBusinessLogicServiceFactory>().CreateDatabaseSchemaUpdateService();

            // When no update is required, the method returns here and the schema service does
            // nothing more.
            if (!databaseSchemaUpdateService.CheckIsUpdateRequired())
                return;

            var result = databaseSchemaUpdateService.UpdateDatabaseSchema();
            if (result.IsFailure)
                logger_.Error(result.Error);
        }
    }
}
