/*
 * Drives the sign-in page: it restores saved credentials and the server address when the page
 * opens, validates them, and runs a logon in two stages. A logon request first resolves the server
 * address and asks the update service to check for a newer client. Only when that check completes
 * without failure and reports no update does it connect the session handler with the entered user
 * name and password. Session state events are marshaled onto the dispatcher; they then clear the
 * busy flag and set the feedback text and category. Handlers are added in PageOpening and removed
 * in PageClosing, so the two calls must come in pairs.
 */
using Tallavel.Access.ClientShared.Controller.MasterPageViewController;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Services;
using Tallavel.Access.ClientShared.Services.ApplicationUpdateService;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler.SessionHandler;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.Localization;
using Tallavel.Access.Localization.SupportedLanguages;
using Tallavel.Access.Utilities;
using Gu.Localization;
using Ninject.Extensions.Logging;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows.Input;
using System.Windows.Threading;

namespace Tallavel.Access.ClientShared.ViewModels.MainPages
{
    /// <summary>
    /// Implements IDataErrorInfo so bindings can ask for a per-property error message; only
    /// UserName and Password have rules, and the Error summary is always null.
    /// </summary>
    public sealed class LogOnPageViewModel : MainPageViewModel, IDataErrorInfo
    {
        /// <summary>
        /// GetValidationError returns null for any name not in this array, and IsValid checks
        /// exactly these names.
        /// </summary>
        private static readonly string[] validatedProperties_ = { nameof(UserName), nameof(Password) };
        private readonly bool noAutoLogOn_;
        private readonly IAccessSessionHandler accessSessionHandler_;
        private readonly IApplicationUpdateService applicationUpdateService_;
        private readonly DomainLogicHelper domainLogicHelper_;
        private readonly IMasterPageViewController masterPageViewController_;
        private readonly ISettingsHandler settingsHandler_;
        /// <summary>
        /// Set only for the ConnectionLost state; in PageOpening it forces a logon attempt
        /// regardless of AutoLogin and noAutoLogOn_.
        /// </summary>
        private readonly bool serverReLoginRequired_;
        /// <summary>
        /// Starts as the sign-in prompt. The DuplicateSession state replaces this text in the
        /// constructor, while ConnectionLost only changes FeedbackType and keeps it.
        /// </summary>
        private string connectionFeedback_ = Translate.Key("PleaseSignIn");
        /// <summary>
        /// Blocks a second logon while one is in flight. IsLogOnPossible reads this field, so every
        /// change must also raise IsLogOnPossible.
        /// </summary>
        private bool isConnecting_;
        private string password_ = string.Empty;
        private FeedbackType feedbackType_;
        private string userName_ = string.Empty;
        private string ipAddress_ = string.Empty;


        public LogOnPageViewModel(ILogger loggerParam,
            AppCommons appCommons,
            Dispatcher dispatcherParam,
            ISettingsHandler settingsHandler,
            ISessionContainer sessionContainerParam,
            IMasterPageViewController masterPageViewControllerParam,
            ICommonsServiceFactory commonsServiceFactory,
            DomainLogicHelper domainLogicHelper,
            LogOnPageState logOnPageState)
            : base(loggerParam, appCommons, dispatcherParam)
        {
            settingsHandler_ = settingsHandler;
            masterPageViewController_ = masterPageViewControllerParam;
            // The update service's UpdateCheckCompleted event continues a logon that
            // ExecuteRequestLogOn started.
            applicationUpdateService_ = commonsServiceFactory.CreateApplicationUpdateService();
            accessSessionHandler_ = sessionContainerParam.GetSessionHandler();
            domainLogicHelper_ = domainLogicHelper;


            // LogOn is enabled only when both fields pass validation and IsLogOnPossible holds;
            // Cancel is enabled only while no connection attempt is running.
            LogOnCommand = new SmartRelayCommand(ExecuteRequestLogOn, CanExecuteRequestLogOn);
            CancelCommand = new SmartRelayCommand(ExecuteCancelCommand, CanExecuteCancelCommand);

            // ConnectionLost makes PageOpening start a logon even when AutoLogin is off. LogOff
            // and DuplicateSession suppress AutoLogin so the user is not signed straight back in.
            switch (logOnPageState)
            {
                case LogOnPageState.DuplicateSession:
                    FeedbackType = FeedbackType.DuplicateSession;
                    ConnectionFeedback = Translate.Key("UserLogOnWithOtherMachine");
                    noAutoLogOn_ = true;
                    break;
                case LogOnPageState.ConnectionLost:
                    FeedbackType = FeedbackType.ServerConnectionLost;
                    serverReLoginRequired_ = true;
                    break;
                case LogOnPageState.LogOff:
                    noAutoLogOn_ = true;
                    break;
                default:
                    break;
            }
        }

        public ICommand LogOnCommand { get; }

        public ICommand CancelCommand { get; }

        public static string VersionInfo => "v " + Utils.GetApplicationVersion();

        public override string DisplayName => "LogOnPageViewModel";

        /// <summary>
        /// False for an empty address, which GenerateIpAddressDisplayText yields for an unset or
        /// wildcard server address, so logon stays disabled until the user types one.
        /// </summary>
        public bool IsValidIpAddress => !string.IsNullOrEmpty(IpAddress);

        public string IpAddress
        {
            get => ipAddress_;
            // Raises IsLogOnPossible and IsValidIpAddress as well, because both are derived from
            // this value.
            set
            {
                ipAddress_ = value;
                OnPropertyChanged(nameof(IpAddress));
                OnPropertyChanged(nameof(IsLogOnPossible));
                OnPropertyChanged(nameof(IsValidIpAddress));
            }
        }

        public string UserName
        {
            get => userName_;
            set
            {
                userName_ = value;
                OnPropertyChanged(nameof(UserName));
                OnPropertyChanged(nameof(IsLogOnPossible));
            }
        }

        public string Password
        {
            get => password_;
            set
            {
                password_ = value;
                OnPropertyChanged(nameof(Password));
                OnPropertyChanged(nameof(IsLogOnPossible));
            }
        }

        /// <summary>
        /// Uses plain emptiness checks, so a user name of "  " counts as present here although
        /// ValidateUserName rejects it; CanExecuteRequestLogOn combines both checks.
        /// </summary>
        public bool IsLogOnPossible =>
            !string.IsNullOrEmpty(UserName)
            && !string.IsNullOrEmpty(Password)
            && IsValidIpAddress
            && !isConnecting_;

        public string ConnectionFeedback
        {
            get => connectionFeedback_;

            set
            {
                // A null assignment is ignored and keeps the previous text, whereas an empty
                // string clears it; a new logon attempt wipes the old message this way.
                if (value == null)
                {
                    return;
                }


                connectionFeedback_ = value;
                OnPropertyChanged(nameof(ConnectionFeedback));
            }
        }

        public FeedbackType FeedbackType
        {
            get => feedbackType_;
            set
            {
                feedbackType_ = value;
                OnPropertyChanged(nameof(FeedbackType));
            }
        }

        string IDataErrorInfo.Error => null;

        /// <summary>
        /// Bindings query this per property; the answer comes from GetValidationError.
        /// </summary>
        string IDataErrorInfo.this[string propertyName] => GetValidationError(propertyName);

        public bool IsConnecting
        {
            get => isConnecting_;
            // Raises only IsConnecting; callers that change the busy state also raise
            // IsLogOnPossible themselves.
            set
            {
                isConnecting_ = value;
                OnPropertyChanged(nameof(IsConnecting));
            }
        }

        /// <summary>
        /// True when every name in validatedProperties_ yields no error; it is false, for example,
        /// while Password is empty or only spaces.
        /// </summary>
        public override bool IsValid() => validatedProperties_.All(property => GetValidationError(property) == null);

        public override void PageOpening()
        {
            base.PageOpening();
            // Subscribed on every opening, and each += adds another handler. Without the matching
            // removals in PageClosing, a reopened page would receive each event twice.
            accessSessionHandler_.AccessSessionStateChanged += AccessSessionHandler_AccessSessionStateChanged;
            accessSessionHandler_.ConnectionEstablished += AccessSessionHandler_ConnectionEstablished;
            applicationUpdateService_.UpdateCheckCompleted += ApplicationUpdateService__UpdateCheckCompleted;

            var applicationSettings = settingsHandler_.ApplicationSettings;

            // Saved credentials are restored only when saving is enabled and the command line does
            // not ask for empty credentials. Otherwise both fields are cleared, so nothing from an
            // earlier visit remains.
            if (applicationSettings.SaveLogin && !AppCommons.CommandLine.UseEmptyCredentials)
            {
                Logger.Debug("Restoring saved login data.");
                UserName = applicationSettings.UserName;

                var pass = string.Empty;

                // If reading the password throws, the password stays empty and the page still
                // opens with the restored user name.
                try
                {
                    pass = applicationSettings.Password;
                }
                catch (IndexOutOfRangeException exception)
                {
                    Logger.Debug("Can't retrieve password for user." + exception.Message);
                }

                Password = pass;
            }
            else
            {
                UserName = string.Empty;
                Password = string.Empty;
            }

            // Set after the credentials, so IsLogOnPossible sees all three values before the
            // automatic logon check below.
            IpAddress = GenerateIpAddressDisplayText(applicationSettings.ServerAddress);

            // && binds tighter than ||, so this reads (AutoLogin && !noAutoLogOn_) ||
            // serverReLoginRequired_: a lost connection triggers an attempt even with AutoLogin
            // off. The attempt still does nothing unless IsLogOnPossible holds.
            if (applicationSettings.AutoLogin && !noAutoLogOn_ || serverReLoginRequired_)
            {
                ExecuteRequestLogOn();
            }
        }

        public override void PageClosing()
        {
            base.PageClosing();
            accessSessionHandler_.AccessSessionStateChanged -= AccessSessionHandler_AccessSessionStateChanged;
            accessSessionHandler_.ConnectionEstablished -= AccessSessionHandler_ConnectionEstablished;
            applicationUpdateService_.UpdateCheckCompleted -= ApplicationUpdateService__UpdateCheckCompleted;
        }

        /// <summary>
        /// Treats null, empty and whitespace-only text as missing; for example, "  " trims to ""
        /// and counts as missing.
        /// </summary>
        private static bool IsStringMissing(string value) => string.IsNullOrEmpty(value) || string.IsNullOrEmpty(value.Trim());

        private static string GenerateIpAddressDisplayText(IPAddress ipAddress)
        {
            if (Equals(ipAddress, IPAddress.None)
                || Equals(ipAddress, IPAddress.IPv6None)
                || Equals(ipAddress, IPAddress.Any)
                || Equals(ipAddress, IPAddress.IPv6Any))
            {
                return string.Empty;
            }

            return $"{ipAddress}";
        }

        private void AccessSessionHandler_AccessSessionStateChanged(object sender, AccessSessionStateChangedEventArgs e)
        {
            // The property changes below run on the dispatcher's thread, not on the thread that
            // raised the session event.
            Dispatcher.InvokeAsync(() =>
            {
                switch (e.State)
                {
                    case SessionState.Offline:
                        IsConnecting = false;
                        OnPropertyChanged(nameof(IsLogOnPossible));

                        // Reasons not listed here leave ConnectionFeedback and FeedbackType
                        // unchanged; only the busy state is cleared above.
                        switch (e.Reason)
                        {
                            case SessionStateChangeReason.UserAuthenticationFailed:
                                Logger.Debug("Session refused, no server response");
                                ConnectionFeedback = Translate.Key("ServerInvalid");
                                FeedbackType = FeedbackType.Common;
                                break;
                            // Credential and device refusals use the AccountName category, while
                            // server problems use Common.
                            case SessionStateChangeReason.AccountDataInvalid:
                                Logger.Debug("Session refused, credentials invalid");
                                ConnectionFeedback = Translate.Key("AccountDataInvalid");
                                FeedbackType = FeedbackType.AccountName;
                                break;
                            case SessionStateChangeReason.SIPAccountDataInvalid:
                                Logger.Debug("Session refused, SIP credentials invalid");
                                ConnectionFeedback = Translate.Key("AccountDataInvalid");
                                FeedbackType = FeedbackType.AccountName;
                                break;
                            case SessionStateChangeReason.InvalidDevice:
                                Logger.Debug("Session disconnected, account not valid for this application type.");
                                ConnectionFeedback = Translate.Key("LogonErrorMessageInvalidDevice");
                                FeedbackType = FeedbackType.AccountName;
                                break;
                        }


                        break;

                    case SessionState.Connecting:
                        IsConnecting = true;
                        OnPropertyChanged(nameof(IsLogOnPossible));
                        break;

                    case SessionState.Online:
                    case SessionState.Disconnecting:
                        break;

                    // A state outside the four handled ones throws inside the dispatcher callback,
                    // not in the code that raised the event.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            });
        }

        /// <summary>
        /// Marshaled to the dispatcher like the state handler; it replaces the empty feedback left
        /// by the logon start.
        /// </summary>
        private void AccessSessionHandler_ConnectionEstablished(object sender, EventArgs e) => Dispatcher.InvokeAsync(() => { ConnectionFeedback = Translate.Key("ReceivingUserData"); });

        /// <summary>
        /// Returns null for names outside validatedProperties_; otherwise it returns the translated
        /// missing-value message from the matching validator.
        /// </summary>
        private string GetValidationError(string propertyName)
        {
            if (Array.IndexOf(validatedProperties_, propertyName) < 0)
            {
                return null;
            }

            string error = null;

            switch (propertyName)
            {
                case nameof(UserName):
                    error = ValidateUserName();
                    break;

                case nameof(Password):
                    error = ValidatePassword();
                    break;
            }

            return error;
        }

        private string ValidateUserName()
        {
            if (!IsStringMissing(UserName))
            {
                return null;
            }

            return Translator<UIStrings>.Translate(nameof(UIStrings.MissingAccountName), Translator.CurrentCulture);
        }

        private string ValidatePassword()
        {
            if (!IsStringMissing(Password))
            {
                return null;
            }

            return Translator<UIStrings>.Translate(nameof(UIStrings.MissingPassword), Translator.CurrentCulture);
        }

        // Executes the logon so that the user can logon into the Access 5 system.
        private void ExecuteRequestLogOn()
        {
            // Only IsLogOnPossible is checked here. When this is called from PageOpening, no
            // CanExecute check runs first.
            if (!IsLogOnPossible)
            {
                return;
            }

            // Resolves the address before the update check, so the check targets the entered
            // server; on failure TryParseAccessServer has already set the feedback.
            if (!TryParseAccessServer(out var serverAddress))
            {
                return;
            }

            FeedbackType = FeedbackType.None;
            ConnectionFeedback = string.Empty;
            // Set through the field, so both notifications are raised by hand. The flag stays true
            // until the update check ends the attempt or the session goes Offline.
            isConnecting_ = true;
            OnPropertyChanged(nameof(IsLogOnPossible));
            OnPropertyChanged(nameof(IsConnecting));

            // Nothing connects here; the logon continues in
            // ApplicationUpdateService__UpdateCheckCompleted.
            applicationUpdateService_.CheckForUpdate(serverAddress);
        }

        private void ApplicationUpdateService__UpdateCheckCompleted(object sender, UpdateCheckCompletedEventArgs e)
        {
            // A failed check is reported as an invalid server and ends the attempt without
            // connecting.
            if (e.HasFailed)
            {
                ConnectionFeedback = Translate.Key("ServerInvalid");
                FeedbackType = FeedbackType.Common;
                isConnecting_ = false;
                OnPropertyChanged(nameof(IsLogOnPossible));
                OnPropertyChanged(nameof(IsConnecting));
                return;
            }

            if (e.UpdateAvailable)
            {
                // The address is resolved again from the entered text and, on success, handed to
                // the master page controller through UpdateRequired. Either way, this page's busy
                // state is cleared.
                if (TryParseAccessServer(out var updateServerAddress))
                {
                    masterPageViewController_.UpdateRequired(updateServerAddress);
                }

                isConnecting_ = false;
                OnPropertyChanged(nameof(IsLogOnPossible));
                OnPropertyChanged(nameof(IsConnecting));
                return;
            }

            // Once Connect is called, isConnecting_ stays true; the session state events clear it
            // when the session goes Offline.
            if (TryParseAccessServer(out var serverAddress))
            {
                FeedbackType = FeedbackType.None;
                ConnectionFeedback = string.Empty;
                Logger.Info("Attempting to logon to Access 5 server.");

                accessSessionHandler_.SetSessionCulture(Translator.Culture);
                accessSessionHandler_.Connect(UserName, Password, serverAddress);
            }
            else
            {
                // Resolution runs a second time here, so it can fail even though the first pass
                // succeeded; the busy state is cleared because Connect was not called.
                isConnecting_ = false;
                OnPropertyChanged(nameof(IsLogOnPossible));
                OnPropertyChanged(nameof(IsConnecting));
            }
        }

        /// <summary>
        /// Accepts a literal IPv4 or IPv6 address first and falls back to a DNS lookup through
        /// domainLogicHelper_. Every failure sets the ServerInvalid feedback before returning
        /// false.
        /// </summary>
        private bool TryParseAccessServer(out IPAddress serverAddress)
        {
            if (!IPAddress.TryParse(ipAddress_, out serverAddress))
            {
                if (!domainLogicHelper_.TryResolveDnsName(ipAddress_, out serverAddress))
                {
                    ConnectionFeedback = Translate.Key("ServerInvalid");
                    FeedbackType = FeedbackType.Common;
                    return false;
                }
            }

            // Rejects addresses that cannot name a single server, including broadcast, whether
            // they were typed literally or came back from DNS.
            if (serverAddress.Equals(IPAddress.None)
                || serverAddress.Equals(IPAddress.IPv6None)
                || serverAddress.Equals(IPAddress.Any)
                || serverAddress.Equals(IPAddress.IPv6Any)
                || serverAddress.Equals(IPAddress.Broadcast))
            {
                ConnectionFeedback = Translate.Key("ServerInvalid");
                FeedbackType = FeedbackType.Common;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires both validation (fields not blank after trimming) and IsLogOnPossible (address
        /// present and no attempt running).
        /// </summary>
        private bool CanExecuteRequestLogOn()
        {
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
        /// Cancel asks the master controller to close the whole application.
        /// </summary>
        private void ExecuteCancelCommand() => masterPageViewController_.ApplicationCloseRequested();

        private bool CanExecuteCancelCommand() => !IsConnecting;
    }
}
