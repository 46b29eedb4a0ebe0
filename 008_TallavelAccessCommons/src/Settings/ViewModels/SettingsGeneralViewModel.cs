using System;
using System.Collections.ObjectModel;
using System.Drawing;
using Size = System.Drawing.Size;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Tallavel.Access.Utilities.Autostart;
using Gu.Localization;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles;
using Tallavel.Access.BusinessLogic.SessionHandling;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.Utilities;

namespace Tallavel.Access.Commons.Settings.ViewModels
{
    /// <summary>
    /// The view model for application general settings
    /// </summary>
    public class SettingsGeneralViewModel : PageViewModelBase
    {
        #region Fields

        /// <summary>
        /// The two theme names are the strings stored as the Theme setting and the keys used to
        /// look up a ResourceDictionary in Application.Current.Properties. Renaming one breaks both
        /// the match for saved settings and the resource lookup.
        /// </summary>
        private const string DarkTheme = "Tallavel Connect Dark Skin";
        private const string BrightTheme = "Tallavel Connect Bright Skin";

        private readonly IApplicationStateHandler applicationStateHandler;
        private readonly ISettingsHandler settingsHandler;
        private readonly IScreenSaverHandler screenSaverHandler;
        private readonly AppCommons appCommons;
        private readonly ISessionHandler sessionHandler;

        /// <summary>
        /// Until this flag is true, assigning DisplayLanguage or IsDarkTheme only updates the
        /// field. The write-back to settings, the thread culture change and the resource swap are
        /// all skipped.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Selection shown in the UI. The persisted value is the Language string.
        /// </summary>
        private CultureInfo displayLanguage;
        /// <summary>
        /// Selection shown in the UI. The persisted value is the Theme string.
        /// </summary>
        private bool isDarkTheme;

        #endregion Fields

        #region Collections

        /// <summary>
        /// Gets the language collection.
        /// </summary>
        /// <value>
        /// The language collection.
        /// </value>
        public ObservableCollection<CultureInfo> LanguageCollection
        {
            get;
        } = new ObservableCollection<CultureInfo>();

        #endregion Collections

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsGeneralViewModel"/> class.
        /// </summary>
        /// <param name="applicationStateHandler">The application state handler.</param>
        /// <param name="businessHandlerFactory">The business handler factory.</param>
        /// <param name="commons">The common application properties</param>
        /// <exception cref="System.ArgumentNullException">businessHandlerFactory</exception>
        public SettingsGeneralViewModel(
            IApplicationStateHandler applicationStateHandler,
            IBusinessHandlerFactory businessHandlerFactory,
            AppCommons commons)
        {
            // Only the factory is checked, because the three handlers below are created from it.
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException("businessHandlerFactory");
            }

            this.applicationStateHandler = applicationStateHandler;

            this.settingsHandler = businessHandlerFactory.CreateSettingsHandler();
            this.screenSaverHandler = businessHandlerFactory.CreateScreenSaverHandler();
            this.sessionHandler = businessHandlerFactory.CreateSessionHandler();

            appCommons = commons;

            ChangeWidgetSizeCommand = new RelayCommand(OnChangeWidgetSize);
            ChangeThemeCommand = new RelayCommand(OnChangeTheme);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public override string DisplayName
        {
            get { return "SettingsGeneralViewModel"; }
        }

        /// <summary>
        /// Gets the accounts.
        /// </summary>
        public Collection<Account> Accounts
        {
            get { return this.settingsHandler.ApplicationSettings.Accounts; }
        }

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>
        /// The language.
        /// </value>
        public string Language
        {
            get
            {
                return this.settingsHandler.ApplicationSettings.Language;
            }

            set
            {
                // Ordinal comparison, so a value differing only in case counts as a change and is
                // written.
                if (string.Equals(this.Language, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.settingsHandler.ApplicationSettings.Language = value;
                OnPropertyChanged(nameof(Language));
                OnPropertyChanged(nameof(DisplayLanguage));
            }
        }

        /// <summary>
        /// Gets or sets the theme.
        /// </summary>
        /// <value>
        /// The theme.
        /// </value>
        public string Theme
        {
            get
            {
                return this.settingsHandler.ApplicationSettings.Theme;
            }

            set
            {
                if (string.Equals(this.Theme, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.settingsHandler.ApplicationSettings.Theme = value;
                OnPropertyChanged(nameof(Theme));
                OnPropertyChanged(nameof(IsDarkTheme));
            }
        }

        /// <summary>
        /// Gets or sets the automatic login.
        /// </summary>
        /// <value>
        /// The automatic login.
        /// </value>
        public bool AutoLogin
        {
            get
            {
                return this.settingsHandler.ApplicationSettings.AutoLogin;
            }

            set
            {
                if (this.AutoLogin == value)
                {
                    return;
                }

                this.settingsHandler.ApplicationSettings.AutoLogin = value;
                OnPropertyChanged(nameof(AutoLogin));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [save login].
        /// </summary>
        public bool SaveLogin
        {
            get
            {
                return this.settingsHandler.ApplicationSettings.SaveLogin;
            }

            set
            {
                if (this.SaveLogin == value)
                {
                    return;
                }

                this.settingsHandler.ApplicationSettings.SaveLogin = value;
                OnPropertyChanged(nameof(SaveLogin));

                // Only the first account is touched. With an empty list there is nothing to
                // update, but the flag itself is already stored above.
                if (!this.settingsHandler.ApplicationSettings.Accounts.Any())
                {
                    // no account is available
                }
                else if (value)
                {
                    // The current used account will be saved
                    this.settingsHandler.ApplicationSettings.Accounts[0].User = this.sessionHandler.MasterSession.UserName;
                    // Copies the user name and password of the current master session into the
                    // first account.
                    this.settingsHandler.ApplicationSettings.Accounts[0].ClearPassword = this.sessionHandler.MasterSession.Password;
                }
                else
                {
                    // Turning saving off blanks both fields rather than removing the account.
                    this.settingsHandler.ApplicationSettings.Accounts[0].User = string.Empty;
                    this.settingsHandler.ApplicationSettings.Accounts[0].ClearPassword = string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [start with windows].
        /// </summary>
        public bool StartWithWindows
        {
            get
            {
                return this.settingsHandler.ApplicationSettings.StartWithWindows;
            }

            set
            {
                if (this.StartWithWindows == value)
                {
                    return;
                }

                this.settingsHandler.ApplicationSettings.StartWithWindows = value;
                OnPropertyChanged(nameof(StartWithWindows));
                // Autostart is registered or removed as soon as the value changes, not when the
                // page closes.
                HandleStartWithWindows(this.settingsHandler.ApplicationSettings.StartWithWindows);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [always on top].
        /// </summary>
        public bool AlwaysOnTop
        {
            get
            {
                return this.settingsHandler.ApplicationSettings.AlwaysOnTop;
            }

            set
            {
                if (this.AlwaysOnTop == value)
                {
                    return;
                }

                this.settingsHandler.ApplicationSettings.AlwaysOnTop = value;
                OnPropertyChanged(nameof(AlwaysOnTop));
                // Raised right away so the window reacts at once. PageWillBeClosed later sends
                // ChangedSetting.All as well.
                this.applicationStateHandler.OnSettingsChanged(ChangedSetting.AlwaysOnTop);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [close immediately].
        /// </summary>
        public bool CloseImmediately
        {
            get
            {
                return this.settingsHandler.ApplicationSettings.CloseImmediately;
            }

            set
            {
                if (this.CloseImmediately == value)
                {
                    return;
                }

                this.settingsHandler.ApplicationSettings.CloseImmediately = value;
                OnPropertyChanged(nameof(CloseImmediately));
                this.applicationStateHandler.OnSettingsChanged(ChangedSetting.CloseImmediately);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable favorites].
        /// </summary>
        public bool EnableFavorites
        {
            get
            {
                return this.settingsHandler.ApplicationSettings.EnableFavorites;
            }

            set
            {
                if (this.EnableFavorites == value)
                {
                    return;
                }

                this.settingsHandler.ApplicationSettings.EnableFavorites = value;
                OnPropertyChanged(nameof(EnableFavorites));
                // The value is mirrored into the shared commons so other views see it without
                // reloading settings.
                appCommons.EnableFavorites = EnableFavorites;
            }
        }

        /// <summary>
        /// Gets or sets the state if the widget should be used with the application.
        /// </summary>
        public bool UseWidget
        {
            get
            {
                return this.settingsHandler.ApplicationSettings.UseWidget;
            }

            set
            {
                if (this.UseWidget == value)
                {
                    return;
                }

                this.settingsHandler.ApplicationSettings.UseWidget = value;
                OnPropertyChanged(nameof(UseWidget));
            }
        }

        /// <summary>
        /// Gets or sets the size of the widget.
        /// </summary>
        /// <value>
        /// The size of the widget.
        /// </value>
        public Size WidgetSize
        {
            get => this.settingsHandler.ApplicationSettings.WidgetSize;

            set
            {
                if (this.WidgetSize == value)
                {
                    return;
                }

                this.settingsHandler.ApplicationSettings.WidgetSize = value;
                OnPropertyChanged(nameof(WidgetSize));
                // The three size flags are derived from WidgetSize.Width, so they must be raised
                // whenever it changes.
                OnPropertyChanged(nameof(IsWidgetSmall));
                OnPropertyChanged(nameof(IsWidgetNormal));
                OnPropertyChanged(nameof(IsWidgetLarge));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [suspend screensaver].
        /// </summary>
        public bool SuspendScreensaver
        {
            get
            {
                return this.settingsHandler.ApplicationSettings.SuspendScreensaver;
            }

            set
            {
                if (this.SuspendScreensaver == value)
                {
                    return;
                }

                this.settingsHandler.ApplicationSettings.SuspendScreensaver = value;
                OnPropertyChanged(nameof(SuspendScreensaver));

                // The screensaver state is applied immediately, not on page close.
                if (value)
                {
                    this.screenSaverHandler.DisableScreenSaver();
                }
                else
                {
                    this.screenSaverHandler.EnableScreenSaver();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [close to tray].
        /// </summary>
        public bool CloseToTray
        {
            get
            {
                return this.settingsHandler.ApplicationSettings.CloseToTray;
            }

            set
            {
                if (this.CloseToTray == value)
                {
                    return;
                }

                this.settingsHandler.ApplicationSettings.CloseToTray = value;
                OnPropertyChanged(nameof(CloseToTray));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [hide from task bar].
        /// </summary>
        public bool HideFromTaskBar
        {
            get
            {
                return this.settingsHandler.ApplicationSettings.HideFromTaskBar;
            }

            set
            {
                if (this.HideFromTaskBar == value)
                {
                    return;
                }

                this.settingsHandler.ApplicationSettings.HideFromTaskBar = value;
                OnPropertyChanged(nameof(HideFromTaskBar));
                this.applicationStateHandler.OnSettingsChanged(ChangedSetting.HideFromTaskBar);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [start minimized].
        /// </summary>
        public bool StartMinimized
        {
            get
            {
                return this.settingsHandler.ApplicationSettings.StartMinimized;
            }

            set
            {
                if (this.StartMinimized == value)
                {
                    return;
                }

                this.settingsHandler.ApplicationSettings.StartMinimized = value;
                OnPropertyChanged(nameof(StartMinimized));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [automatic hide].
        /// </summary>
        public bool AutoHide
        {
            get
            {
                return this.settingsHandler.ApplicationSettings.AutoHide;
            }

            set
            {
                if (this.AutoHide == value)
                {
                    return;
                }

                this.settingsHandler.ApplicationSettings.AutoHide = value;
                OnPropertyChanged(nameof(AutoHide));
                this.applicationStateHandler.OnSettingsChanged(ChangedSetting.AutoHide);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [display direct dial].
        /// </summary>
        public bool DisplayDirectDial
        {
            get
            {
                return this.settingsHandler.ApplicationSettings.DisplayDirectDial;
            }

            set
            {
                if (this.DisplayDirectDial == value)
                {
                    return;
                }

                this.settingsHandler.ApplicationSettings.DisplayDirectDial = value;
                OnPropertyChanged(nameof(DisplayDirectDial));
                this.applicationStateHandler.OnSettingsChanged(ChangedSetting.DisplayDirectDial);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [page is loaded].
        /// </summary>
        /// <value>
        /// <c>true</c> if [page is loaded]; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoaded
        {
            get { return this.isLoaded; }

            set
            {
                if (this.isLoaded == value)
                {
                    return;
                }

                this.isLoaded = value;
                OnPropertyChanged(nameof(IsLoaded));
            }
        }

        /// <summary>
        /// Gets or sets the display language.
        /// </summary>
        /// <value>
        /// The display language.
        /// </value>
        public CultureInfo DisplayLanguage
        {
            get
            {
                return this.displayLanguage;
            }

            set
            {
                // Object.Equals handles null on either side, so clearing the selection is also
                // treated as a change.
                if (Equals(this.displayLanguage, value))
                {
                    return;
                }

                this.displayLanguage = value;
                // Side effects run before the notification, so bindings reacting to it already see
                // the new Language and culture.
                OnDisplayLanguageChanged();
                OnPropertyChanged(nameof(DisplayLanguage));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SettingsGeneralViewModel" /> is dark.
        /// </summary>
        /// <value>
        ///   <c>true</c> if dark; otherwise, <c>false</c>.
        /// </value>
        public bool IsDarkTheme
        {
            get
            {
                return this.isDarkTheme;
            }

            set
            {
                if (this.isDarkTheme == value)
                {
                    return;
                }

                this.isDarkTheme = value;
                // The theme string and resources are switched before the notification goes out.
                OnIsDarkThemeChanged();
                OnPropertyChanged(nameof(IsDarkTheme));
            }
        }

        /// <summary>
        /// Gets the change widget size command.
        /// </summary>
        /// <value>
        /// The change widget size command.
        /// </value>
        public ICommand ChangeWidgetSizeCommand { get; }

        /// <summary>
        /// Gets the Change Theme command.
        /// </summary>
        /// <value>
        /// The Change Theme command.
        /// </value>
        public ICommand ChangeThemeCommand { get; }

        /// <summary>
        /// Gets a value indicating whether the widget is large.
        /// </summary>
        public 
            bool IsWidgetLarge => this.WidgetSize.Width.Equals(380);

        /// <summary>
        /// Gets a value indicating whether the widget is normal.
        /// </summary>
        public 
            bool IsWidgetNormal => (
                !this.WidgetSize.Width.Equals(380) && !this.WidgetSize.Width.Equals(188));

        /// <summary>
        /// Gets a value indicating whether the widget is small.
        /// </summary>
        public 
            bool IsWidgetSmall => 
                this.WidgetSize.Width.Equals(188);

        #endregion Properties

        #region Page methods

        /// <summary>
        /// Pages the will be opened.
        /// </summary>
        public override void PageWillBeOpened()
        {
            // Settings are loaded first because Language and Theme are read by the next two steps.
            this.settingsHandler.Load(AvailableSetting.Application);

            InitLanguageSettings();
            // Any theme string other than the dark name, including an empty one, counts as bright.
            // The comparison ignores case, unlike the Theme setter.
            IsDarkTheme = this.Theme.Equals(DarkTheme, StringComparison.OrdinalIgnoreCase);

            // A null property name tells bindings that every property changed. This is needed
            // because Load changed the values behind the properties without going through their
            // setters.
            OnPropertyChanged(null);

            base.PageWillBeOpened();

            // Set last so that the assignments above do not trigger the change handlers on the
            // first open.
            IsLoaded = true;
        }

        /// <summary>
        /// Pages the will be closed.
        /// </summary>
        public override void PageWillBeClosed()
        {
            // Settings are saved before listeners are told that everything changed, so listeners
            // see the saved values.
            this.settingsHandler.Save(AvailableSetting.Application);
            this.applicationStateHandler.OnSettingsChanged(ChangedSetting.All);

            base.PageWillBeClosed();
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        public override bool IsValid()
        {
            return true;
        }

        #endregion Page methods

        #region Private methods

        /// <summary>
        /// handles application shell start with windows
        /// </summary>
        /// <param name="appSettingsStartWithWindows">the app settings start with windows.</param>
        private void HandleStartWithWindows(bool appSettingsStartWithWindows)
        {
            AutostartManager startManager = new AutostartManager(this.appCommons.ApplicationName, this.appCommons.Executable, false);

            // Disables autostart only when it is on and the setting is off. A setting of off with
            // autostart already off does nothing.
            if (startManager.IsAutostartEnabled() && !appSettingsStartWithWindows)
            {
                startManager.DisableAutostart();
                return;
            }

            // Enabling is requested whenever the setting is on, even if autostart is already
            // registered.
            if (appSettingsStartWithWindows)
            {
                startManager.EnableAutostart();
            }
        }

        /// <summary>
        /// initializes the language settings
        /// </summary>
        private void InitLanguageSettings()
        {
            // The list is filled once per instance. The Czech option is read only at that moment,
            // and the order here is the display order.
            if (LanguageCollection.Count == 0)
            {
                LanguageCollection.Add(new CultureInfo("de-DE"));
                LanguageCollection.Add(new CultureInfo("fr-FR"));
                LanguageCollection.Add(new CultureInfo("en-GB"));
                if (CommandLineOptions.Instance.EnableCzechLanguage)
                {
                    LanguageCollection.Add(new CultureInfo("cs-CZ"));
                }

                LanguageCollection.Add(new CultureInfo("pl-PL"));
                LanguageCollection.Add(new CultureInfo("nl-NL"));
                LanguageCollection.Add(new CultureInfo("da-DK"));
                LanguageCollection.Add(new CultureInfo("es-ES"));
                LanguageCollection.Add(new CultureInfo("it-IT"));
                LanguageCollection.Add(new CultureInfo("sv-SE"));
                LanguageCollection.Add(new CultureInfo("ru-RU"));
            }

            // A null or empty Language falls back to the thread culture, which need not be one of
            // the listed languages. A non-empty value must be a valid culture name, or the
            // CultureInfo constructor throws.
            DisplayLanguage = string.IsNullOrEmpty(Language) ? Thread.CurrentThread.CurrentCulture : 
                                                               new CultureInfo(Language);
        }

        /// <summary>
        /// Called when [display language changed].
        /// </summary>
        private void OnDisplayLanguageChanged()
        {
            if (!IsLoaded)
            {
                return;
            }

            // A null selection leaves the stored language and the cultures untouched.
            if (DisplayLanguage == null)
            {
                return;
            }

            // The full culture name is stored, for example "de-DE".
            Language = this.DisplayLanguage.Name;

            Thread.CurrentThread.CurrentCulture = DisplayLanguage;
            Thread.CurrentThread.CurrentUICulture = DisplayLanguage;
            // The translator gets only the neutral language, for example "de-DE" becomes "de". The
            // thread cultures keep the specific region for formatting.
            Translator.Culture = new CultureInfo(this.DisplayLanguage.TwoLetterISOLanguageName);
        }

        /// <summary>
        /// Called when [is dark changed].
        /// </summary>
        private void OnIsDarkThemeChanged()
        {
            if (!IsLoaded)
            {
                return;
            }

            // Theme must be one of the two constants, because that exact string is the key for the
            // lookup below. The whole application resource set is replaced, not merged.
            this.Theme = IsDarkTheme ? DarkTheme : BrightTheme;
            Application.Current.Resources = (ResourceDictionary)Application.Current.Properties[this.Theme];
        }

        /// <summary>
        /// Change the widget size
        /// </summary>
        private void OnChangeWidgetSize(object parameter)
        {
            // The parameter must be a boxed WidgetSizeMode. Unboxing any other type throws
            // InvalidCastException, and unboxing null throws NullReferenceException.
            var size = (WidgetSizeMode)parameter;

            if (size == WidgetSizeMode.Large)
            {
                // The widths 380 and 188 are what IsWidgetLarge and IsWidgetSmall test for. Any
                // other width, for example 268, reports as normal, so these numbers must stay in
                // sync.
                this.WidgetSize = new Size(380, 380);
            }
            else if (size == WidgetSizeMode.Small)
            {
                this.WidgetSize = new Size(188, 236);
            }
            else
            {
                // Every mode other than Large or Small gives the normal size.
                this.WidgetSize = new Size(268, 300);
            }
        }

        /// <summary>
        /// Change the Theme
        /// </summary>
        private void OnChangeTheme(object parameter)
        {
            // The same unboxing rule applies as for the widget size. Any value other than DarkSkin
            // selects the bright theme.
            var theme = (AvailableTheme)parameter;

            IsDarkTheme = theme.Equals(AvailableTheme.DarkSkin);
        }

        #endregion Private methods
    }
}
