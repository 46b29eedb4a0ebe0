/*
 * Backs the general settings page. Each bindable property reads and writes a field of
 * SettingsHandler.ApplicationSettings, and most setters save the operator settings immediately and
 * raise change notifications. Some changes also take effect at once: the language updates the
 * thread cultures and the Translator, start-with-Windows updates autostart, screen saver
 * suspension goes to the screen saver controller, and the theme command swaps the application
 * resources. Several flags are broadcast as SettingsChangedMessage through the message manager.
 * The isOpening_ flag keeps the language chosen during construction from being saved, and
 * PageOpening clears it at its end.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.Controller;
using Tallavel.Access.ClientShared.Controller.ScreenSaverController;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Tallavel.Access.Utilities.Autostart;
using Gu.Localization;

namespace Tallavel.Access.ClientShared.ViewModels.Settings
{
    public class GeneralSettingsWorkItemPageViewModel : WorkItemPageBaseViewModel
    {
        private readonly IScreenSaverController screenSaverController_;
        private CultureInfo displayLanguage_;
        private bool isDarkTheme_;
        /// <summary>
        /// True from construction until PageOpening finishes. While it is set, the Language setter
        /// updates the setting without saving it.
        /// </summary>
        private bool isOpening_;

        /// <summary>
        /// Theme names stored in the settings. They also serve as keys into
        /// Application.Current.Properties when a theme is applied.
        /// </summary>
        private const string DarkTheme = "Tallavel Connect Dark Skin";
        private const string BrightTheme = "Tallavel Connect Bright Skin";

        public GeneralSettingsWorkItemPageViewModel(ILogger logger, Dispatcher dispatcher, AppCommons appCommons,
                                                    SessionData sessionData, ISettingsHandler settingsHandler,
                                                    IMessageManager messageManager, ICommonsControllerFactory clientSharedControllerFactory)
            : base(logger, dispatcher)
        {
            isOpening_ = true;
            screenSaverController_ = clientSharedControllerFactory.CreateScreenSaverController();

            SessionData = sessionData;
            AppCommons = appCommons;
            SettingsHandler = settingsHandler;
            MessageManager = messageManager;
            // Must come after SettingsHandler is assigned, since it reads it. It sets
            // DisplayLanguage, which writes Language while isOpening_ is still true, so nothing is
            // saved.
            InitLanguageSettings();

            ChangeThemeCommand = new SmartRelayCommand<AvailableTheme>(ExecuteChangeThemeCommand);
        }

        public ICommand ChangeThemeCommand { get; }
        public override string DisplayName => "GeneralSettingsWorkItemPageViewModel";

        public ObservableCollection<CultureInfo> LanguageCollection { get; } = new ObservableCollection<CultureInfo>();

        /// <summary>
        /// Holds a culture name such as "de-DE". DisplayLanguage is notified too, although its
        /// getter returns its own field, which this setter does not change.
        /// </summary>
        public string Language
        {
            get { return SettingsHandler.ApplicationSettings.Language; }
            set
            {
                SettingsHandler.ApplicationSettings.Language = value;
                if (!isOpening_)
                {
                    SettingsHandler.Save(AvailableSetting.Operator);
                }
                OnPropertyChanged(nameof(Language));
                OnPropertyChanged(nameof(DisplayLanguage));

            }
        }
        public string Theme
        {
            get { return SettingsHandler.ApplicationSettings.Theme; }
            set
            {
                SettingsHandler.ApplicationSettings.Theme = value;
                // Unlike Language, the theme is saved every time. IsDarkTheme is notified, but it
                // returns its own field, which this setter leaves unchanged.
                SettingsHandler.Save(AvailableSetting.Operator);
                OnPropertyChanged(nameof(Theme));
                OnPropertyChanged(nameof(IsDarkTheme));
            }
        }

        public bool AutoLogin
        {
            get { return SettingsHandler.ApplicationSettings.AutoLogin; }
            set
            {
                SettingsHandler.ApplicationSettings.AutoLogin = value;
                SettingsHandler.Save(AvailableSetting.Operator);
                OnPropertyChanged(nameof(AutoLogin));
            }
        }
        public bool SaveLogin
        {
            get { return SettingsHandler.ApplicationSettings.SaveLogin; }
            set
            {
                SettingsHandler.ApplicationSettings.SaveLogin = value;

                // Turning this on copies the current session's credentials and server address into
                // the settings. Turning it off clears them, using IPAddress.None as the empty
                // server value. Both paths are then saved.
                if (value)
                {
                    SettingsHandler.ApplicationSettings.UserName = SessionData.AuthId;
                    SettingsHandler.ApplicationSettings.Password = SessionData.Password;
                    SettingsHandler.ApplicationSettings.ServerAddress = SessionData.ServerIpAddress;
                }
                else
                {
                    SettingsHandler.ApplicationSettings.UserName = string.Empty;
                    SettingsHandler.ApplicationSettings.Password = string.Empty;
                    SettingsHandler.ApplicationSettings.ServerAddress = IPAddress.None;
                }


                SettingsHandler.Save(AvailableSetting.Operator);
                OnPropertyChanged(nameof(SaveLogin));
            }
        }

        public bool StartWithWindows
        {
            get { return SettingsHandler.ApplicationSettings.StartWithWindows; }
            set
            {
                SettingsHandler.ApplicationSettings.StartWithWindows = value;
                OnPropertyChanged(nameof(StartWithWindows));

                // Autostart follows the new value before the settings are saved; see
                // HandleStartWithWindows for the cases.
                HandleStartWithWindows(SettingsHandler.ApplicationSettings.StartWithWindows);

                SettingsHandler.Save(AvailableSetting.Operator);
            }
        }

        public bool AlwaysOnTop
        {
            get { return SettingsHandler.ApplicationSettings.AlwaysOnTop; }
            set
            {
                SettingsHandler.ApplicationSettings.AlwaysOnTop = value;
                SettingsHandler.Save(AvailableSetting.Operator);

                // The message carries the new value in BooleanValue and is sent only after the
                // setting is saved.
                SendMessage(ChangedSetting.AlwaysOnTop, value);

                OnPropertyChanged(nameof(AlwaysOnTop));
            }
        }

        public bool CloseImmediately
        {
            get { return SettingsHandler.ApplicationSettings.CloseImmediately; }
            set
            {
                SettingsHandler.ApplicationSettings.CloseImmediately = value;
                SettingsHandler.Save(AvailableSetting.Operator);

                SendMessage(ChangedSetting.CloseImmediately, value);

                OnPropertyChanged(nameof(CloseImmediately));
            }
        }

        public bool EnableFavorites
        {
            get { return SettingsHandler.ApplicationSettings.EnableFavorites; }
            set
            {
                SettingsHandler.ApplicationSettings.EnableFavorites = value;
                SettingsHandler.Save(AvailableSetting.Operator);

                SendMessage(ChangedSetting.DisplayFavorites, value);

                OnPropertyChanged(nameof(EnableFavorites));
            }
        }

        /// <summary>
        /// The getter returns the cached CultureInfo. The setter writes the culture's name to
        /// Language, and through it to the settings, before it touches the thread cultures.
        /// </summary>
        public CultureInfo DisplayLanguage
        {
            get { return displayLanguage_; }
            set
            {
                // Null can happen when binding to ui as null is required value but null is invalid value for
                // this property then return
                if (value == null) return;

                displayLanguage_ = value;

                // CultureInfo.ToString gives the culture name, such as "fr-FR". That is the form
                // Language stores and that InitLanguageSettings turns back into a CultureInfo.
                Language = value.ToString();

                OnPropertyChanged(nameof(DisplayLanguage));

                // If the thread culture already equals the value, the thread and Translator
                // cultures are left as they are. This happens at construction when no language is
                // stored.
                if (Equals(Thread.CurrentThread.CurrentCulture, value)) return;

                // set language from here as we have CultureInfo in our hands which is needed for Gu.Localization lib
                Thread.CurrentThread.CurrentCulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
                // The Translator gets the neutral culture built from the two-letter name, so
                // "en-GB" becomes "en".
                Translator.Culture = new CultureInfo(DisplayLanguage.TwoLetterISOLanguageName);
            }
        }

        /// <summary>
        /// A flag for the view only; it does not change Theme. PageOpening sets it from the stored
        /// theme, and the theme command sets it as well.
        /// </summary>
        public bool IsDarkTheme
        {
            get { return isDarkTheme_; }
            set
            {
                isDarkTheme_ = value;
                OnPropertyChanged(nameof(IsDarkTheme));
            }
        }

        public bool AutoHide
        {
            get { return SettingsHandler.ApplicationSettings.AutoHide; }
            set
            {
                SettingsHandler.ApplicationSettings.AutoHide = value;
                SettingsHandler.Save(AvailableSetting.Operator);

                SendMessage(ChangedSetting.AutoHide, value);

                OnPropertyChanged(nameof(AutoHide));
            }
        }

        public bool SuspendScreenSaver
        {
            get { return SettingsHandler.ApplicationSettings.SuspendScreenSaver; }
            set
            {
                SettingsHandler.ApplicationSettings.SuspendScreenSaver = value;
                SettingsHandler.Save(AvailableSetting.Operator);

                OnPropertyChanged(nameof(SuspendScreenSaver));

                // Applied right after saving: true disables the screen saver through the
                // controller, and false enables it again.
                if (value)
                {
                    screenSaverController_.DisableScreenSaver();
                }
                else
                {
                    screenSaverController_.EnableScreenSaver();
                }
            }
        }

        protected ISettingsHandler SettingsHandler { get; }
        protected IMessageManager MessageManager { get; }
        protected AppCommons AppCommons { get; }
        protected SessionData SessionData { get; }

        public override void PageOpening()
        {
            base.PageOpening();

            // Compared ignoring case with the dark theme name. Any other stored value, including
            // the bright theme name, counts as not dark.
            IsDarkTheme = Theme.Equals(DarkTheme, StringComparison.OrdinalIgnoreCase);
            // Cleared last, so language changes made after this point are saved.
            isOpening_ = false;
        }

        /// <summary>
        /// With a null value, the message is sent without BooleanValue set. Every caller in this
        /// class passes a value.
        /// </summary>
        protected void SendMessage(ChangedSetting changedSetting, bool? value = null)
        {
            SettingsChangedMessage message = SettingsChangedMessage.Create(this, changedSetting);
            if (value != null)
            {
                message.BooleanValue = value.Value;
            }

            MessageManager.Send(message);
        }

        private void InitLanguageSettings()
        {
            // The list is filled only while it is empty. Czech is added, right after English, only
            // when the command-line flag is set.
            if (LanguageCollection.Count == 0)
            {
                LanguageCollection.Add(new CultureInfo("de-DE"));
                LanguageCollection.Add(new CultureInfo("fr-FR"));
                LanguageCollection.Add(new CultureInfo("en-GB"));
                if (SettingsHandler.AppCommons.CommandLine.EnableCzechLanguage)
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

            // For example, a stored "it-IT" selects new CultureInfo("it-IT"). An empty setting
            // selects the thread's current culture, which need not be one of the listed cultures.
            DisplayLanguage = string.IsNullOrEmpty(Language)
                                  ? Thread.CurrentThread.CurrentCulture
                                  : new CultureInfo(Language);
        }

        /// <summary>
        /// Three cases: autostart on and the setting false disables it; the setting true always
        /// calls EnableAutostart, even if autostart is already on; autostart off and the setting
        /// false does nothing.
        /// </summary>
        private void HandleStartWithWindows(bool appSettingsStartWithWindows)
        {
            var autostartManager = new AutostartManager(AppCommons.ApplicationName, AppCommons.Executable, false);

            if (autostartManager.IsAutostartEnabled() && appSettingsStartWithWindows == false)
            {
                autostartManager.DisableAutostart();
            }
            else
            {
                if (appSettingsStartWithWindows)
                {
                    autostartManager.EnableAutostart();
                }
            }
        }

        private void ExecuteChangeThemeCommand(AvailableTheme parameter)
        {
            // DarkSkin selects the dark theme; any other AvailableTheme value selects the bright
            // theme. The Theme setter saves the choice.
            IsDarkTheme = parameter.Equals(AvailableTheme.DarkSkin);
            Theme = IsDarkTheme ? DarkTheme : BrightTheme;
            // Replaces the application's whole resource dictionary with the one stored under the
            // theme name. If the stored entry is not a ResourceDictionary, the as-cast yields null
            // and null is assigned.
            Application.Current.Resources = Application.Current.Properties[Theme] as ResourceDictionary;
        }
    }
}
