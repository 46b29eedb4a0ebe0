/*
 * Starts the WPF softphone. The constructor hooks global exception logging, fills shared
 * application data and loads settings through handlers resolved from the master kernel. OnStartup
 * then logs diagnostics, allows only a single running instance, chooses a culture and a skin from
 * the settings, and finally hands over to the base class. A second launch is routed back to the
 * running window through a callback. The static helpers walk an element's logical or visual
 * children recursively.
 */
using Gu.Localization;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.Utilities;
using Tallavel.Access.Utilities.SingleInstance;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace ValteTo
{
    /// <summary>
    /// Interaction logic for ValteToApplication.xaml
    /// </summary>
    public partial class ValteToApplication : Application
    {
        #region Private Fields

        /// <summary>
        /// Initialising this static field runs the MasterKernelProvider static constructor, so the
        /// kernel exists before the constructor asks it for services.
        /// </summary>
        private static readonly NLog.ILogger logger = MasterKernelProvider.LogFactory();

        /// <summary>
        /// The constructor loads these settings, and OnStartup reads them again for system data,
        /// language and theme.
        /// </summary>
        private readonly ISettingsHandler settingsHandler;

        #endregion Private Fields

        #region Public Constructors

        public ValteToApplication()
        {
            // Add global exception handlers.
            DispatcherUnhandledException += TallavelConnectApplicationDispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += UnobservedTaskException;
            // This handler only logs; an exception that reaches it still ends the process.
            AppDomain.CurrentDomain.UnhandledException += AppDomainUnhandledException;

            var appComms = MasterKernelProvider.Get<AppCommons>();
            appComms.ApplicationType = AppType.Phone;
            appComms.EnableExpertSettings = CommandLineOptions.Instance.EnableExpertMode;

            // Start Settings first (needed for logger).
            IBusinessHandlerFactory businessHandlerFactory = MasterKernelProvider.Get<IBusinessHandlerFactory>();

            // Settings
            settingsHandler = businessHandlerFactory.CreateSettingsHandler();
            // LoadAll has to run before UserSettings is read just below, otherwise the hold-back
            // time would not come from the stored settings.
            settingsHandler.LoadAll();
            
            appComms.KeepLocalFilesForDays = settingsHandler.UserSettings.LocalFilesHoldBackTime;

            // Handsets, Must be start to be available on manage handset page.
            var headsetHandler = businessHandlerFactory.CreateHeadsetHandler();            
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Find child.
        /// </summary>
        public static IEnumerable<T> FindChildren<T>(DependencyObject source) where T : DependencyObject
        {
            if (source != null)
            {
                IEnumerable<DependencyObject> childs = GetChildObjects(source);
                // The search is depth-first: each child that is a T is yielded before the matches
                // inside it, and children that don't match are still searched. For example, a Grid
                // holding a Button and a StackPanel with another Button yields both buttons in
                // that order. A null source yields nothing.
                foreach (DependencyObject child in childs)
                {
                    T childOfChild = child as T;

                    if (childOfChild != null)
                    {
                        yield return childOfChild;
                    }

                    // Each level creates its own lazy iterator, so the tree is only walked as far
                    // as the caller enumerates.
                    foreach (T childOfChildOfChild in FindChildren<T>(child))
                    {
                        yield return childOfChildOfChild;
                    }
                }
            }
        }

        public static IEnumerable<DependencyObject> GetChildObjects(DependencyObject parent)
        {
            if (parent == null) yield break;

            // The logical tree can hold children that are not DependencyObjects, such as plain
            // strings, so the loop filters them out. Any other DependencyObject falls back to the
            // visual tree.
            if (parent is ContentElement || parent is FrameworkElement)
            {
                //use the logical tree for content / framework elements
                foreach (object obj in LogicalTreeHelper.GetChildren(parent))
                {
                    if (obj is DependencyObject)
                    {
                        yield return (DependencyObject)obj;
                    }
                }
            }
            else
            {
                //use the visual tree per default
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    yield return VisualTreeHelper.GetChild(parent, i);
                }
            }
        }

        #endregion Public Methods

        #region Protected Methods

        protected override void OnStartup(StartupEventArgs e)
        {
            logger.Info("+----------------------------------------+");
            logger.Info("|    Starting Tallavel Access Softphone    |");
            logger.Info("+----------------------------------------+");

            // Diagnostic information at the beginning of log file.
            settingsHandler.DisplaySystemData();

            logger.Info("Creating a single instance application.");

            // This culture is detected from the installed UI language and is replaced below when a
            // language is stored in the settings.
            CultureInfo currentCulture = new CultureInfo(GetCurrentCultureIdentifier());

            if (CommandLineOptions.Instance.EnableSoftwareRendering) //-soft
            {
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            }

            // When CreateSingleInstance returns false, the method returns before StartupUri and
            // base.OnStartup, so this process opens no main window.
            if (!ApplicationInstanceManager.CreateSingleInstance(SingleInstanceCallback))
            {
                return;
            }

            // Point StartupUri to the main window.
            StartupUri = new Uri("ValteToMainWindow.xaml", UriKind.Relative);

            // Set the culture.
            logger.Trace("Get culture");
            string Language = settingsHandler.ApplicationSettings.Language;
            // A stored language takes priority. Otherwise the detected name is written into the
            // settings; for example, an installed fr-CH culture stores fr-CH.
            if (!String.IsNullOrEmpty(Language))
            {
                currentCulture = new CultureInfo(Language);
            }
            else
            {
                settingsHandler.ApplicationSettings.Language = currentCulture.Name;
            }

            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;
            // The translator only gets the two-letter language, so fr-CH becomes fr.
            Translator.Culture = new CultureInfo(currentCulture.TwoLetterISOLanguageName);

            // Ensure the current culture passed into bindings is the OS culture.
            logger.Trace("Ensure the current culture passed into bindings is the OS culture.");
            // CultureInfo.CurrentCulture is the thread culture set just above, so bindings format
            // with the chosen culture. This call must therefore stay after those assignments.
            // Overriding metadata for the same type a second time throws.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

            // Load Skins
            logger.Trace("Get themes for skins");
            // The skins are stored under display names, and the Theme setting and StartSkin are
            // used directly as keys into Properties.
            this.Properties["Tallavel Connect Dark Skin"] = (ResourceDictionary)Application.LoadComponent(new Uri("Tallavel.Access.ControlLibrary;Component/Themes/TallavelConnect.DarkSkin.xaml", UriKind.Relative));
            this.Properties["Tallavel Connect Bright Skin"] = (ResourceDictionary)Application.LoadComponent(new Uri("/Tallavel.Access.ControlLibrary;Component/Themes/TallavelConnect.BrightSkin.xaml", UriKind.Relative));

            string Theme = settingsHandler.ApplicationSettings.Theme;
            if (!String.IsNullOrEmpty(Theme))
            {
                logger.Trace("Load last used skin");
                // Theme must equal one of the two keys stored above.
                Application.Current.Resources = (ResourceDictionary)Application.Current.Properties[Theme];
            }
            else
            {
                logger.Trace("Load skin from settings");
                Application.Current.Resources = (ResourceDictionary)Application.Current.Properties[ValteTo.Properties.Settings.Default.StartSkin];
            }

            // base.OnStartup runs last, once the culture and resources are in place.
            base.OnStartup(e);
        }

        #endregion Protected Methods

        #region Private Methods

        private static string GetCurrentCultureIdentifier()
        {
            CultureInfo culture = System.Globalization.CultureInfo.InstalledUICulture;

            Collection<CultureInfo> cultures = new Collection<CultureInfo>() { 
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

            if (CommandLineOptions.Instance.EnableCzechLanguage)
            {
                cultures.Add(new CultureInfo("cs"));
            }

            // A culture is accepted when it or its parent is in the list. For example, de-AT
            // passes through its parent de and returns de-AT, while ja-JP matches neither and
            // returns en. Czech is only in the list when the command-line option enables it.
            if (!cultures.Contains(culture) && !cultures.Contains(culture.Parent))
            {
                return "en";
            }

            return culture.Name;
        }

        private static void TallavelConnectApplicationDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            logger.Error(e.Exception, "DispatcherUnhandledException detected.");
            // Setting Handled keeps the application running after an exception on the UI
            // dispatcher, which is only logged.
            e.Handled = true;
        }

        private static void AppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            logger.Error((Exception)e.ExceptionObject, "AppDomainUnhandledException detected.");
        }

        private static void UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            logger.Error(e.Exception, "UnobservedTaskException detected.");
        }

        /// <summary>
        /// Method invoked when multiple instances of the application are attempted to start.
        /// </summary>
        /// <param name="args">
        /// Arguments of multiple instance.
        /// </param>
        private void SingleInstanceCallback(object sender, InstanceCallbackEventArgs args)
        {
            logger.Info("A second instance tried to start, recall the original instance.");

            // If there are no arguments or no dispatcher, the callback only logs and does nothing
            // else.
            if ((args == null) || (this.Dispatcher == null))
            {
                return;
            }

            // Invoke runs the lambda on the UI thread and waits for it to finish. The trailing
            // true becomes x and is passed on to Activate.
            this.Dispatcher.Invoke((Action<Boolean>)(x =>
            {
                ValteToMainWindow window = this.MainWindow as ValteToMainWindow;
                // If MainWindow is not yet set, or is of another type, no window is activated.
                if (window == null)
                {
                    return;
                }

                window.Activate(x);
            }), true);
        }

        #endregion Private Methods
    }
}
