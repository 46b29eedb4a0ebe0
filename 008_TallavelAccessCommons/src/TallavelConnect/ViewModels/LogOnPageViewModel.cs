/*
 * Drives the log-on page. It restores saved credentials and the preferred network card from the
 * master account, asks the server whether a newer application version exists, and connects a
 * session when the user or the auto-login path asks for it. PageWillBeOpened sets up state and
 * event subscriptions, then either starts an update check or allows logon at once. The update and
 * session handlers answer later through events, which are moved onto the UI dispatcher. A
 * successful connection initialises the other business handlers, saves the master account and
 * language, and runs CloseCommand. A failed one maps the disconnect reason to feedback text and a
 * FeedbackType. An application-shutdown disconnect starts a two-stage timer that asks WPF to shut
 * down and then forces the process to exit.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Gu.Localization;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.AudioHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles;
using Tallavel.Access.BusinessLogic.DoormaticHandling;
using Tallavel.Access.BusinessLogic.FavoriteHandling;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.BusinessLogic.SessionHandling;
using Tallavel.Access.BusinessLogic.StatePointHandling;
using Tallavel.Access.BusinessLogic.UpdateHandling;
using Tallavel.Access.BusinessLogic.VideoHandling;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.Localization;
using Tallavel.Access.Localization.SupportedLanguages;
using Tallavel.Access.Logging;
using Tallavel.Access.Utilities;

namespace Tallavel.Access.Commons.TallavelConnect.ViewModels
{
    /// <summary>
    /// Everything related to the LogonPage, incl. applicationsettings etc.
    /// </summary>
    public sealed class LogOnPageViewModel : PageViewModelBase, IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// All the logic that needs to be done. 
        /// </summary>
        private readonly ISettingsHandler settingsHandler;

        /// <summary>
        /// Created by the factory in the constructor. Its events report the outcome of Connect, and
        /// its DisconnectType decides which message the page shows when it opens and whether logon
        /// is allowed at all.
        /// </summary>
        private readonly ISessionHandler sessionHandler;
        private readonly IFavoriteHandler favoriteHandler;
        private readonly IStatePointHandler statePointHandler;
        private readonly IDoormaticHandler doormaticHandler;
        private readonly ICameraHandler cameraHandler;
        private readonly IRingtoneHandler ringtoneHandler;
        private readonly IApplicationStateHandler applicationStateHandler;
        private readonly IScreenSaverHandler screenSaverHandler;
        /// <summary>
        /// Runs the version check started in PageWillBeOpened and, after CommitCommand, applies the
        /// update. Its three events are attached on each page opening and detached in
        /// PageWillBeClosed.
        /// </summary>
        private readonly IUpdateHandler updateHandler;
        /// <summary>
        /// First stage of the shutdown sequence, firing 1500 ms after an ApplicationShutdown
        /// disconnect. ShutDownTimer_Elapsed then reuses the same timer with a 2500 ms interval as
        /// the forced-exit stage.
        /// </summary>
        private readonly System.Timers.Timer shutDownTimer = new System.Timers.Timer(1500);
        /// <summary>
        /// Supplies the ApplicationType sent with the update check.
        /// </summary>
        private readonly AppCommons commons;

        /// <summary>
        /// Drives both IsValid and the IDataErrorInfo indexer; a property name outside this list
        /// yields no error.
        /// </summary>
        private static readonly string[] validatedProperties =
        {
            "UserName",
            "Password"
        };

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Static, so every instance shares it for the life of the process. Auto login runs only
        /// while it is true, and it turns false after the first successful connection, so later
        /// openings of the page do not log on automatically.
        /// </summary>
        private static bool firstLogOnAttempt = true;

        private string connectionFeedback;
        private bool isValidIpAddress;
        /// <summary>
        /// True from the moment ExecuteRequestLogOn starts an attempt until that attempt fails.
        /// While it is set, IsLogOnPossible is false, which disables LogOnCommand and lets
        /// SessionDisconnected handle the result.
        /// </summary>
        private bool isConnecting;
        private string iPAddress;
        private string userName;
        private string password;
        private bool isLoaded;
        /// <summary>
        /// Starts true. It is cleared while a connection attempt runs and on ServerLost or
        /// ApplicationShutdown, and set again when an attempt fails.
        /// </summary>
        private bool isWaiting = true;
        private FeedbackType feedbackType = FeedbackType.None;
        private NetworkInterfaceWrapper selectedNetworkCard;
        /// <summary>
        /// Tracks the update step, separately from IsLogOnPossible. It becomes true when the check
        /// is skipped, cannot run or finds no newer version, and stays false while an update is
        /// offered.
        /// </summary>
        private bool logonPossible;
        private string updateStatus;
        private bool updateActionAvailable;
        private bool updateFailed;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public LogOnPageViewModel(IBusinessHandlerFactory businessHandlerFactory, IApplicationStateHandler applicationStateHandler, AppCommons commons)
        {
            Password = string.Empty;
            UserName = string.Empty;
            IpAddress = string.Empty;

            // Assigned to the field directly, bypassing the setter and its change notification.
            connectionFeedback = Translate.Key("PleaseSignIn", ErrorHandling.ReturnErrorInfoPreserveNeutral);

            // Only the factory is checked for null; every handler except applicationStateHandler
            // comes from it.
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }

            this.sessionHandler = businessHandlerFactory.CreateSessionHandler();
            this.settingsHandler = businessHandlerFactory.CreateSettingsHandler();
            this.favoriteHandler = businessHandlerFactory.CreateFavoriteHandler();
            this.statePointHandler = businessHandlerFactory.CreateStatePointHandler();
            this.doormaticHandler = businessHandlerFactory.CreateDoormaticHandler();
            this.cameraHandler = businessHandlerFactory.CreateCameraHandler();
            this.ringtoneHandler = businessHandlerFactory.CreateRingtoneHandler();
            this.applicationStateHandler = applicationStateHandler;
            this.screenSaverHandler = businessHandlerFactory.CreateScreenSaverHandler();
            this.updateHandler = businessHandlerFactory.CreateUpdateHandler();
            this.commons = commons;

            // The command's enabled state comes from CanExecuteRequestLogOn, which requires both
            // the validation rules and IsLogOnPossible.
            LogOnCommand = new RelayCommand(param => ExecuteRequestLogOn(), param => CanExecuteRequestLogOn());

            CommitCommand = new RelayCommand(param => OnCommitCommand());
            RejectCommand = new RelayCommand(param => OnRejectCommand());
            RefreshNetworkCommand = new RelayCommand(param => OnRefreshNetwork());

            // One Elapsed per Start. ShutDownTimer_Elapsed relies on this to restart the same
            // timer as the second stage.
            shutDownTimer.AutoReset = false;
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// Filled by InitializeNetworkSettings on the dispatcher thread. It is cleared and rebuilt
        /// on every page opening and on RefreshNetworkCommand.
        /// </summary>
        public ObservableCollection<NetworkInterfaceWrapper> NetworkCardCollection { get; } =
            new ObservableCollection<NetworkInterfaceWrapper>();

        /// <summary>
        /// Provides the version of the program.
        /// </summary>
        public static string VersionInfo => "v " + Utils.GetApplicationVersion(false);

        /// <summary>
        /// Displayname.
        /// </summary>
        public override string DisplayName => "LogOnPageViewModel";

        /// <summary>
        /// Set true on each page opening and after timeouts or WebSocket errors. Set false when
        /// saving is on but no server is stored, or when the entered address fails IP parsing.
        /// </summary>
        public bool IsValidIpAddress
        {
            get => this.isValidIpAddress;

            set
            {
                if (this.isValidIpAddress == value)
                {
                    return;
                }

                this.isValidIpAddress = value;
                OnPropertyChanged(nameof(IsValidIpAddress));
            }
        }

        /// <summary>
        /// IP address or web-address
        /// </summary>
        public string IpAddress
        {
            get => this.iPAddress;
            set
            {
                // Ordinal comparison, so a change in letter case alone counts as a new value and
                // raises notifications.
                if (string.Equals(this.iPAddress, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.iPAddress = value;
                // IsLogOnPossible is computed from this value, so its notification is raised as
                // well; the UserName and Password setters do the same.
                OnPropertyChanged(nameof(IsLogOnPossible));
                OnPropertyChanged(nameof(IpAddress));
            }
        }

        /// <summary>
        /// UserName of the account to log on with.
        /// </summary>
        public string UserName
        {
            get => this.userName;
            set
            {
                if (string.Equals(this.userName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.userName = value;
                OnPropertyChanged(nameof(IsLogOnPossible));
                OnPropertyChanged(nameof(UserName));
            }
        }

        /// <summary>
        /// Password of the account to login.
        /// </summary>
        public string Password
        {
            get => this.password;
            set
            {
                if (string.Equals(this.password, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.password = value;
                OnPropertyChanged(nameof(IsLogOnPossible));
                OnPropertyChanged(nameof(Password));
            }
        }

        /// <summary>
        /// False while PageWillBeOpened sets up. It gates whether a changed network-card choice is
        /// saved.
        /// </summary>
        public bool IsLoaded
        {
            get => this.isLoaded;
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

        public bool IsWaiting
        {
            get => this.isWaiting;
            set
            {
                if (this.isWaiting == value)
                {
                    return;
                }

                this.isWaiting = value;
                OnPropertyChanged(nameof(IsWaiting));
            }
        }

        /// <summary>
        /// Indicates if the remote logon is about to commence.
        /// </summary>
        public bool IsLogOnPossible => !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(IpAddress) && sessionHandler.DisconnectType != DisconnectType.ServerLost && !isConnecting && SelectedNetworkCard != null;

        /// <summary>
        /// Feedback from the connection attempt.
        /// </summary>
        public string ConnectionFeedback
        {
            get => connectionFeedback;
            set
            {
                if (string.Equals(connectionFeedback, value, StringComparison.Ordinal))
                {
                    return;
                }

                // A null value is ignored and the previous text stays shown.
                if (value == null)
                {
                    return;
                }

                connectionFeedback = value;
                OnPropertyChanged(nameof(ConnectionFeedback));
            }
        }

        public FeedbackType FeedbackType
        {
            get => feedbackType;
            set
            {
                if (feedbackType == value)
                {
                    return;
                }

                feedbackType = value;
                OnPropertyChanged(nameof(FeedbackType));
            }
        }

        /// <summary>
        /// Command to retry logging on to the server when it lost the connection.
        /// </summary>
        public ICommand LogOnCommand { get; }

        public ICommand RefreshNetworkCommand { get; }

        #region IDataErrorInfo

        /// <summary>
        /// Get-only and initialised to null, so the object-level error is always null; only
        /// per-property errors come through the indexer.
        /// </summary>
        string IDataErrorInfo.Error { get; } = null;

        public NetworkInterfaceWrapper SelectedNetworkCard
        {
            get => this.selectedNetworkCard;
            set
            {
                // The static Equals compares references first and handles null on either side
                // before calling the wrapper's own Equals.
                if (Equals(this.selectedNetworkCard, value))
                {
                    return;
                }

                
                // The field is stored first so that OnSelectedNetworkCardChanged persists the new
                // card's Id; the card's own notification is raised last.
                this.selectedNetworkCard = value;
                OnPropertyChanged(nameof(IsLogOnPossible));
                OnSelectedNetworkCardChanged();
                OnPropertyChanged(nameof(SelectedNetworkCard));
            }
        } 

        public bool LogonPossible
        {
            get => this.logonPossible;
            set
            {
                if (this.logonPossible == value)
                {
                    return;
                }

                this.logonPossible = value;
                OnPropertyChanged(nameof(LogonPossible));
            }
        }

        /// <summary>
        /// Text of the current update step: searching, the update question, downloading, or
        /// download failed.
        /// </summary>
        public string UpdateStatus
        {
            get => this.updateStatus;
            set
            {
                if (string.Equals(this.updateStatus, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.updateStatus = value;
                OnPropertyChanged(nameof(UpdateStatus));
            }
        }

        /// <summary>
        /// True while the update question is shown, from a positive update check until
        /// CommitCommand.
        /// </summary>
        public bool UpdateActionAvailable
        {
            get => this.updateActionAvailable;
            set
            {
                if (this.updateActionAvailable == value)
                {
                    return;
                }

                this.updateActionAvailable = value;
                OnPropertyChanged(nameof(UpdateActionAvailable));
            }
        }

        public bool UpdateFailed
        {
            get => this.updateFailed;
            set
            {
                if (this.updateFailed == value)
                {
                    return;
                }

                this.updateFailed = value;
                OnPropertyChanged(nameof(UpdateFailed));
            }
        }

        public ICommand CommitCommand { get; }

        public ICommand RejectCommand { get; }

        /// <summary>
        /// Bindings that validate through IDataErrorInfo query this per property; returned text is
        /// shown as the error, and null means valid.
        /// </summary>
        string IDataErrorInfo.this[string propertyName] => GetValidationError(propertyName);

        #endregion IDataErrorInfo

        #endregion Properties

        #region Methods

        #region Override Methods

        public override bool IsValid()
        {
            // Valid only when UserName and Password each contain a non-whitespace character; for
            // example, a password of three spaces fails.
            return validatedProperties.All(property => GetValidationError(property) == null);
        }

        public override void PageWillBeOpened()
        {
            // Cleared before any setup so that card selections made while loading skip
            // OnSelectedNetworkCardChanged and save nothing.
            IsLoaded = false;
            base.PageWillBeOpened();

            Reset();

            // When the command line skips the update check, logon is allowed at once and the
            // update events are never attached.
            LogonPossible = CommandLineOptions.Instance.SkipUpdateCheck;

            if (!LogonPossible && sessionHandler.DisconnectType != DisconnectType.ServerLost)
            {
                UpdateStatus = Translator<UIStrings>.Translate("LogonPageUpdateStatusSearching", Translator.CurrentCulture);
                // Detaching before attaching keeps a single subscription when the page is opened
                // again.
                updateHandler.UpdateCheckFinished -= UpdateHandler_UpdateCheckFinished;
                updateHandler.UpdateCheckFinished += UpdateHandler_UpdateCheckFinished;
                updateHandler.ShutdownRequested -= UpdateHandler_ShutdownRequested;
                updateHandler.ShutdownRequested += UpdateHandler_ShutdownRequested;
                updateHandler.UpdateDownloadFailed -= UpdateHandler_UpdateDownloadFailed;
                updateHandler.UpdateDownloadFailed += UpdateHandler_UpdateDownloadFailed;
            }

            // The way the previous session ended decides the opening message; DisconnectType.None
            // only resets the feedback kind.
            switch (sessionHandler.DisconnectType)
            {
                case DisconnectType.ServerLost:
                    IsWaiting = false;
                    ConnectionFeedback = Translate.Key("ServerShutdown", ErrorHandling.ReturnErrorInfoPreserveNeutral);
                    FeedbackType = FeedbackType.ServerConnectionLost;
                    break;

                case DisconnectType.OtherMachineLogOn:
                    ConnectionFeedback = Translate.Key("UserLogOnWithOtherMachine", ErrorHandling.ReturnErrorInfoPreserveNeutral);
                    FeedbackType = FeedbackType.DuplicateSession;
                    break;

                case DisconnectType.ApplicationShutdown:
                    ConnectionFeedback = Translate.Key("LogOnPageApplicationShutdownMessage", ErrorHandling.ReturnErrorInfoPreserveNeutral);
                    IsWaiting = false;
                    FeedbackType = FeedbackType.None;
                    // Elapsed runs on a thread-pool thread, so ShutDownTimer_Elapsed moves its
                    // work onto the dispatcher.
                    shutDownTimer.Elapsed += ShutDownTimer_Elapsed;
                    shutDownTimer.Start();
                    break;

                case DisconnectType.None:
                    FeedbackType = FeedbackType.None;
                    break;
            }

            // Session events stay attached after the page closes. Detaching first keeps one
            // subscription per handler across openings.
            var applicationSettings = settingsHandler.ApplicationSettings;
            sessionHandler.SessionConnected -= SessionHandler_SessionConnected;
            sessionHandler.SessionDisconnected -= SessionHandler_SessionDisconnected;
            sessionHandler.SessionDataLoading -= SessionHandler_SessionDataLoading;
            sessionHandler.SessionConnected += SessionHandler_SessionConnected;
            sessionHandler.SessionDisconnected += SessionHandler_SessionDisconnected;
            sessionHandler.SessionDataLoading += SessionHandler_SessionDataLoading;

            IsValidIpAddress = true;

            // The master account, if any, supplies both the saved credentials and the server
            // address; with several master accounts, only the first counts.
            var account = applicationSettings.Accounts.FirstOrDefault(ac => ac.Master);

            // Credentials are restored only when saving is on and the command line does not ask
            // for empty credentials.
            if (applicationSettings.SaveLogin && !CommandLineOptions.Instance.UseEmptyCredentials)
            {
                logger.Debug("Restoring saved login data.");

                if (account != null)
                {
                    UserName = account.User;
                    IpAddress = account.Server;

                    var clearPassword = string.Empty;
                    // Reading ClearPassword can throw IndexOutOfRangeException. The password then
                    // stays empty and has to be typed in.
                    try
                    {
                        clearPassword = account.ClearPassword;
                    }
                    catch (IndexOutOfRangeException exception)
                    {
                        logger.Debug($"Can't retrieve password for user.{exception.Message}");
                    }
                    Password = clearPassword;
                }

                // Marks the address field invalid when no server is stored; the fallback address
                // below is still filled in.
                if (string.IsNullOrEmpty(IpAddress))
                {
                    IsValidIpAddress = false;
                }
            }
            else
            {
                // Without saved logins, the credentials are cleared but a stored server address is
                // still offered.
                UserName = string.Empty;
                Password = string.Empty;
                if (!string.IsNullOrEmpty(account?.Server))
                {
                    IpAddress = account.Server;
                }

            }

            // Any empty address is replaced by this fixed default, so IpAddress is non-empty from
            // here on in this method.
            if (string.IsNullOrEmpty(IpAddress))
            {
                logger.Debug("No valid IP address found, using default.");
                IpAddress = "192.168.1.1";
            }

            // Runs before IsLoaded is set, so InitializeNetworkSettings saves its fallback card
            // itself and the SelectedNetworkCard setter saves nothing.
            InitializeNetworkSettings();

            IsLoaded = true;

            // One of four paths follows. Auto login runs when the update check is skipped. Logon
            // is allowed directly when there is no master account, no stored server, or a lost
            // server. Otherwise the update check starts and UpdateHandler_UpdateCheckFinished
            // decides.
            if (LogonPossible)
            {
                logger.Info("Update check skipped, looking for possible auto logon.");
                AttemptAutoLogin();
                return;
            }

            // Without a master account there is no server to ask for updates.
            if (account == null)
            {
                logger.Warn("No master account found, skipping update check.");
                LogonPossible = true;
                updateHandler.UpdateCheckFinished -= UpdateHandler_UpdateCheckFinished;
                return;
            }

            if (CommandLineOptions.Instance.SkipUpdateCheck || string.IsNullOrEmpty(account.Server) ||
                sessionHandler.DisconnectType == DisconnectType.ServerLost)
            {
                logger.Warn("No master account found, skipping update check.");
                LogonPossible = true;
                updateHandler.UpdateCheckFinished -= UpdateHandler_UpdateCheckFinished;
                // IsWaiting keeps its value; only a fresh notification is raised.
                OnPropertyChanged(nameof(IsWaiting));
                return;
            }


            // The check uses the stored server and the chosen card's IP address. With no card
            // selected, no check starts and LogonPossible stays false.
            if (SelectedNetworkCard != null)
            {
                updateHandler.CheckForUpdate(commons.ApplicationType, account.Server, SelectedNetworkCard.IpAddress);
            }
        }

        public override void PageWillBeClosed()
        {
            // Only the update events are detached; the session events remain attached.
            updateHandler.UpdateCheckFinished -= UpdateHandler_UpdateCheckFinished;
            updateHandler.ShutdownRequested -= UpdateHandler_ShutdownRequested;
            updateHandler.UpdateDownloadFailed -= UpdateHandler_UpdateDownloadFailed;
            base.PageWillBeClosed();
        }

        #endregion Override Methods

        /// <summary>
        /// Updates the language if possible.
        /// </summary>
        /// <param name="displayLanguage">The display language in IETF language tag.</param>
        private static void UpdateDisplayLanguage(string displayLanguage)
        {
            //culture name is in the format xx-xx, eg. en-GB.
            if (Thread.CurrentThread.CurrentCulture.Name.Equals(displayLanguage, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // The constructor throws for a culture name it does not recognise, and that exception
            // propagates to the caller.
            var cultureInfo = new CultureInfo(displayLanguage);
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            // Translator receives only the neutral language; for example, de-CH sets both thread
            // cultures to de-CH and Translator.Culture to de.
            Translator.Culture = new CultureInfo(cultureInfo.TwoLetterISOLanguageName);
        }

        /// <summary>
        /// Raised by the update handler once the downloaded update has started; the running
        /// instance then exits.
        /// </summary>
        private static void UpdateHandler_ShutdownRequested(object sender, EventArgs e)
        {
            logger.Info("Update downloaded and started, shutting down.");
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Declining an update shuts the application down, so this path never reaches logon.
        /// </summary>
        private static void OnRejectCommand()
        {
            logger.Info("Update rejected, shutting down.");
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Determines if a String is missing (is empty or contains only spaces)
        /// </summary>
        /// <param name="value">String value to be validated.</param>
        /// <returns>True when string is missing.</returns>
        private static bool IsStringMissing(string value)
        {
            // Whitespace-only input counts as missing: "  " trims to "" and the method returns
            // true.
            return string.IsNullOrEmpty(value) || string.IsNullOrEmpty(value.Trim());
        }

        /// <summary>
        /// Take the name of a property on the viewmodel and
        /// call the appropriate method to check the
        /// validity of the data the property represents.
        /// </summary>
        private string GetValidationError(string propertyName)
        {
            // Names outside validatedProperties, such as IpAddress, report no error.
            if (Array.IndexOf(validatedProperties, propertyName) < 0)
            {
                return null;
            }

            string error = null;

            switch (propertyName)
            {
                case "UserName":
                    error = ValidateUserName();
                    break;
                case "Password":
                    error = ValidatePassword();
                    break;
            }

            return error;
        }

        /// <summary>
        /// Validates the UserName.
        /// </summary>
        private string ValidateUserName()
        {
            if (IsStringMissing(UserName))
            {
                return Translator<UIStrings>.Translate("MissingAccountName", Translator.CurrentCulture);
            }

            return null;
        }

        /// <summary>
        /// Validates the Password.
        /// </summary>
        private string ValidatePassword()
        {
            if (IsStringMissing(Password))
            {
                return Translator<UIStrings>.Translate("MissingPassword", Translator.CurrentCulture);
            }

            return null;
        }

        /// <summary>
        /// Executes the RequestLogOnCommand.
        /// </summary>
        private void ExecuteRequestLogOn()
        {
            // IsLogOnPossible requires a non-empty user name, password and address, a selected
            // network card, no attempt in progress, and a DisconnectType other than ServerLost.
            if (!IsLogOnPossible)
            {
                return;
            }

            // Clearing the feedback and setting isConnecting before the address check disables
            // LogOnCommand at once; the failure branch below resets both.
            IsWaiting = false;
            FeedbackType = FeedbackType.None;
            ConnectionFeedback = string.Empty;
            isConnecting = true;
            OnPropertyChanged(nameof(IsLogOnPossible));

            IPAddress ip;
            // Only a literal IPv4 or IPv6 address parses. A host name is reported as ServerInvalid
            // and no connection is attempted.
            if (!IPAddress.TryParse(IpAddress, out ip))
            {
                ConnectionFeedback = Translator<UIStrings>.Translate("ServerInvalid", Translator.CurrentCulture);
                IsValidIpAddress = false;
                FeedbackType = FeedbackType.Common;
                IsWaiting = true;
                isConnecting = false;
                return;
            }

            logger.Info("Attempting to logon to Access 5 server.");
            // Telephony settings and culture are handed to the session first, and Connect is
            // started last.
            sessionHandler.TelephonySettings = settingsHandler.TelephonySettings;
            sessionHandler.SetSessionCulture(Translator.Culture);

            // SelectedNetworkCard is non-null here because IsLogOnPossible checks it. The result
            // arrives later through the session events attached in PageWillBeOpened.
            sessionHandler.Connect(UserName, Password, ip, SelectedNetworkCard.Id);
        }

        /// <summary>
        /// Can ExecuteRequestLogOn 
        /// </summary>
        private bool CanExecuteRequestLogOn()
        {
            // IsValid rejects whitespace-only credentials, which IsLogOnPossible alone lets
            // through.
            if (!IsValid())
            {
                return false;
            }

            if (IsLogOnPossible)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles the SessionDisconnected event, can happen if during login or later.
        /// </summary>
        private void SessionHandler_SessionDisconnected(object sender, SessionDisconnectedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // IsLogOnPossible is false while an attempt runs, so a disconnect that arrives when no
            // attempt is pending and the inputs are ready is ignored.
            if (IsLogOnPossible)
            {
                return;
            }

            // Session events may arrive on other threads. Off the dispatcher, the handler
            // re-queues itself with BeginInvoke and the same arguments.
            if (Dispatcher.CheckAccess())
            {
                IsWaiting = true;
                // Reasons not listed leave the feedback unchanged but still reset the connection
                // state below.
                switch (e.Reason)
                {
                    case SessionDisconnectedReason.AuthenticationFailed:
                        logger.Debug("Session refused, credentials invalid");
                        ConnectionFeedback = Translate.Key("AccountDataInvalid", ErrorHandling.ReturnErrorInfoPreserveNeutral);
                        FeedbackType = FeedbackType.AccountName;
                        break;

                    case SessionDisconnectedReason.RequestTimedOut:
                        logger.Debug("Session refused, no server response");
                        ConnectionFeedback = Translate.Key("ServerInvalid", ErrorHandling.ReturnErrorInfoPreserveNeutral);
                        FeedbackType = FeedbackType.Common;
                        IsValidIpAddress = true;
                        break;

                    case SessionDisconnectedReason.WebSocketError:
                        logger.Debug("Session refused, server timed out");
                        ConnectionFeedback = Translate.Key("ServerTimeOut", ErrorHandling.ReturnErrorInfoPreserveNeutral);
                        FeedbackType = FeedbackType.Common;
                        IsValidIpAddress = true;
                        break;

                    case SessionDisconnectedReason.ServerLost:
                        logger.Debug("Session disconnected, connection to server lost.");
                        IsWaiting = false;
                        ConnectionFeedback = Translate.Key("ServerShutdown", ErrorHandling.ReturnErrorInfoPreserveNeutral);
                        FeedbackType = FeedbackType.ServerConnectionLost;
                        break;

                    case SessionDisconnectedReason.InvalidApplicationType:
                        logger.Debug("Session disconnected, account not valid for this application type.");
                        ConnectionFeedback = Translate.Key("LogonErrorMessageInvalidDevice", ErrorHandling.ReturnErrorInfoPreserveNeutral);
                        FeedbackType = FeedbackType.AccountName;
                        break;

                    case SessionDisconnectedReason.DuplicateSessionLogIn:
                        ConnectionFeedback = Translate.Key("UserLogOnWithOtherMachine", ErrorHandling.ReturnErrorInfoPreserveNeutral);
                        FeedbackType = FeedbackType.DuplicateSession;
                        break;
                }

                // Called for every reason handled here, after the feedback has been set.
                applicationStateHandler.ShowApplicationByLogic();

                // Ends the attempt and re-raises IsLogOnPossible so LogOnCommand can be enabled
                // again.
                isConnecting = false;
                OnPropertyChanged(nameof(IsLogOnPossible));
                OnPropertyChanged(nameof(IsWaiting));
                return;
            }

            Dispatcher.BeginInvoke(new EventHandler<SessionDisconnectedEventArgs>(SessionHandler_SessionDisconnected), sender, e);
        }

        private void ShutDownTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Timer events come from a thread-pool thread, so the work is posted to the
            // dispatcher.
            if (Dispatcher.CheckAccess())
            {
                logger.Info("Closing application gracefully");
                // Swaps the handler and interval before Shutdown so the same one-shot timer
                // becomes a fallback. Example: from the page opening at 0 s, WPF shutdown is
                // requested at about 1.5 s, and if the process still runs,
                // ApplicationExitTimer_Elapsed forces the exit at about 4 s.
                shutDownTimer.Elapsed -= ShutDownTimer_Elapsed;
                shutDownTimer.Interval = 2500;
                shutDownTimer.Elapsed += ApplicationExitTimer_Elapsed;
                shutDownTimer.Start();
                Application.Current.Shutdown();
                return;
            }

            Dispatcher.BeginInvoke(new ElapsedEventHandler(ShutDownTimer_Elapsed), sender, e);
        }

        private void ApplicationExitTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            logger.Warn("Forcing application shutdown.");
            // Ends the process with exit code 0, even though the regular WPF shutdown did not
            // complete.
            Environment.Exit(0);
        }

        /// <summary>
        /// Shows progress text in the period between a connection and SessionConnected.
        /// </summary>
        private void SessionHandler_SessionDataLoading(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                ConnectionFeedback = Translator<UIStrings>.Translate("ReceivingUserData", Translator.CurrentCulture);
                return;
            }

            Dispatcher.BeginInvoke(new EventHandler(SessionHandler_SessionDataLoading), sender, e);
        }

        /// <summary>
        /// Handles the session connected event.
        /// </summary>
        private void SessionHandler_SessionConnected(object sender, EventArgs e)
        {
            // The test is reversed compared with the other handlers, with the same effect: the
            // work below runs only on the dispatcher.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler(SessionHandler_SessionConnected), sender, e);
                return;
            }

            logger.Debug("Session is now connected, initializing handlers...");
            // The handlers are initialised only once the session exists. Settings are saved after
            // that, and firstLogOnAttempt is cleared so that auto login does not repeat.
            cameraHandler.Init();
            ringtoneHandler.LoadMappings();
            favoriteHandler.Init();
            statePointHandler.Init();
            doormaticHandler.Init();
            UpdateProgramBehaviorSettings();
            firstLogOnAttempt = false;

            // Screensaver suppression applies only after a successful connection.
            if (settingsHandler.ApplicationSettings.SuspendScreensaver)
            {
                screenSaverHandler.DisableScreenSaver();
            }

            // Executed last, with this view model as parameter, once all handlers and settings are
            // ready.
            CloseCommand.Execute(this);
        }

        private void UpdateProgramBehaviorSettings()
        {
            // Writes what the successful connection used into the first master account. Without
            // one, only the language and save steps run.
            var account = settingsHandler.ApplicationSettings.Accounts.FirstOrDefault(ac => ac.Master);

            if (account != null)
            {
                // The server address is stored regardless of SaveLogin. Credentials are stored
                // only when SaveLogin is on and blanked otherwise.
                account.Server = IpAddress;
                if (settingsHandler.ApplicationSettings.SaveLogin)
                {
                    account.User = UserName;
                    account.ClearPassword = Password;
                }
                else
                {
                    account.User = string.Empty;
                    account.ClearPassword = string.Empty;
                }
            }

            // Applied before saving; the language value comes from the application settings, not
            // from the page.
            UpdateDisplayLanguage(settingsHandler.ApplicationSettings.Language);

            settingsHandler.Save(AvailableSetting.Application);
        }

        private void InitializeNetworkSettings()
        {
            // Invoke is synchronous, so the collection bound to the UI is changed on the
            // dispatcher thread and the selection is ready when this method returns.
            Dispatcher.Invoke(() => { 
                NetworkCardCollection.Clear();
                var networkInterfaces = global::Tallavel.Access.BusinessLogic.ConfigurationHandling.SystemDataProvider.ListActiveNetworkCards();
                logger.Debug("Adding '{0}' NICs to the logon page", networkInterfaces.Length);

                foreach (var nic in networkInterfaces)
                {
                    NetworkCardCollection.Add(nic);
                }

                // Picks the card whose Id matches the master account's stored card, ignoring case:
                // a stored "ABC" matches Id "abc". No match gives null.
                var masterAccount = settingsHandler.ApplicationSettings.Accounts.FirstOrDefault(ac => ac.Master);

                if (masterAccount != null)
                {
                    SelectedNetworkCard =
                        NetworkCardCollection.FirstOrDefault(
                            (x) => x.Id.Equals(masterAccount.NetworkCard, StringComparison.OrdinalIgnoreCase));
                    logger.Trace("Selected network card configured '{0}'.", SelectedNetworkCard);
                }


                // Falls back to the first listed card when nothing matched.
                if (SelectedNetworkCard == null && NetworkCardCollection.Any())
                {
                    SelectedNetworkCard = NetworkCardCollection.First();
                    logger.Trace("Selected network card configured '{0}'.", SelectedNetworkCard);

                    // Saved here only while the page is loading, when OnSelectedNetworkCardChanged
                    // skips saving; after loading, the setter has already saved the choice.
                    if (!IsLoaded && SelectedNetworkCard != null && masterAccount != null)
                    {
                        masterAccount.NetworkCard = SelectedNetworkCard.Id;
                        settingsHandler.Save(AvailableSetting.Application);
                    }
                }

                // Raised even when the selection did not change, for example when no card is
                // present and the selection stays null.
                OnPropertyChanged(nameof(IsLogOnPossible));
            });
        }

        private void OnSelectedNetworkCardChanged()
        {
            // Ignores changes made during loading and null selections, so only choices made after
            // the page has loaded are persisted.
            if (!IsLoaded || SelectedNetworkCard == null)
            {
                return;
            }

            var masterAccount = settingsHandler.ApplicationSettings.Accounts.FirstOrDefault(ac => ac.Master);

            if (masterAccount == null)
            {
                return;
            }

            masterAccount.NetworkCard = SelectedNetworkCard.Id;
            settingsHandler.Save(AvailableSetting.Application);
        }

        /// <summary>
        /// e.Value is true when a newer version is available. Logon then stays blocked until the
        /// user commits or rejects the update.
        /// </summary>
        private void UpdateHandler_UpdateCheckFinished(object sender, EventArgs<bool> e)
        {
            if (Dispatcher.CheckAccess())
            {
                if (e.Value)
                {
                    logger.Info("Update 'v{0}' found on server.", updateHandler.AvailableVersion);
                    UpdateStatus = Translator<UIStrings>.Translate("UpdateQuestion", Translator.CurrentCulture);
                    UpdateActionAvailable = true;
                    return;
                }
                // With no update to install, ShutdownRequested is detached, logon is allowed, and
                // auto login is tried.
                updateHandler.ShutdownRequested -= UpdateHandler_ShutdownRequested;
                logger.Info("Version 'v{0}' found on server, no update available.", updateHandler.AvailableVersion);
                LogonPossible = true;
                AttemptAutoLogin();
                return;
            }

            // Action<object, EventArgs<bool>> matches this handler's signature for the dispatcher
            // call.
            Dispatcher.BeginInvoke(new Action<object, EventArgs<bool>>(UpdateHandler_UpdateCheckFinished), sender, e);
        }

        /// <summary>
        /// Leaves LogonPossible false, so the page stays on the update step and shows the failure.
        /// </summary>
        private void UpdateHandler_UpdateDownloadFailed(object sender, EventArgs e)
        {
            UpdateStatus = Translator<UIStrings>.Translate("LogonPageUpdateStatusDownloadFailed", Translator.CurrentCulture);
            UpdateFailed = true;
        }

        private void AttemptAutoLogin()
        {
            logger.Debug("Attempting auto login...");
            
            // Every condition must hold. Because firstLogOnAttempt is cleared only on success, a
            // failed auto login is tried again on the next opening. The attempt goes through
            // ExecuteRequestLogOn and its IsLogOnPossible check.
            if (settingsHandler.ApplicationSettings.AutoLogin &&
                !string.IsNullOrEmpty(UserName) &&
                !string.IsNullOrEmpty(Password) &&
                !string.IsNullOrEmpty(IpAddress) &&
                firstLogOnAttempt)
            {
                logger.Debug("is at least possible.");
                ExecuteRequestLogOn();
                return;
            }

            if (settingsHandler.ApplicationSettings.AutoLogin)
            {
                // The password is masked as **** in the log; the user name and address are written
                // as they are.
                logger.Debug(
                    $"Autologon not possible: {UserName} <=> {(string.IsNullOrEmpty(Password) ? string.Empty : "****")} <=> {IpAddress} <=> {firstLogOnAttempt}");
            }
        }


        /// <summary>
        /// Hides the update question and starts applying the update; the page reacts through the
        /// ShutdownRequested and UpdateDownloadFailed handlers.
        /// </summary>
        private void OnCommitCommand()
        {
            logger.Info("User decided to download and install the update.");
            UpdateStatus = Translator<UIStrings>.Translate("LogonPageUpdateStatusDownloading", Translator.CurrentCulture);
            UpdateActionAvailable = false;
            updateHandler.ApplyUpdate();
        }

        /// <summary>
        /// Rebuilds the card list after loading. A changed selection is then saved through
        /// OnSelectedNetworkCardChanged.
        /// </summary>
        private void OnRefreshNetwork()
        {
            InitializeNetworkSettings();
        }

        #endregion Methods
    }
}
