/*
 * Drives a status bar that offers an away toggle, a call-rerouting toggle, log off, help and
 * client info, using handlers taken from the session container. Both item collections are built
 * when the session reports Connected and emptied on Disconnected, and that work is queued on the
 * dispatcher. Assigning SelectedItem or SelectedHelpItem runs the action for the chosen item's
 * type. Changes on the user's away and rerouting view models, settings messages and culture
 * changes refresh the existing items in place. A repeating 15-second timer only re-announces
 * CurrentDateTime, and Dispose stops it and detaches from session, culture and message events.
 */
using Ninject.Extensions.Logging;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.AwayHandler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Handler.CallReroutingHandler;
using Tallavel.Access.DomainLogic.Handler.SessionHandler;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.ClientShared.Controller.WorkPageViewController;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.Localization;
using Gu.Localization;
using Timer = System.Timers.Timer;

namespace Tallavel.Access.ClientShared.ViewModels.Workbench
{
    /// <summary>
    /// Subclasses can override CallBeforeLogOff to run work before calls are closed, and
    /// OnShowSettingsPageCommandExecute to change what the settings command does.
    /// </summary>
    public class StatusBarViewModel : NotificationLoggingBase, IDisposable
    {
        #region Fields
        /// <summary>
        /// Fires every 15000 ms with AutoReset, so it keeps ticking until Dispose stops it. As a
        /// System.Timers.Timer without a synchronizing object, its Elapsed handler runs on a
        /// thread-pool thread, not on the dispatcher.
        /// </summary>
        private readonly Timer dateCheckerTimer_;
        private readonly Dispatcher dispatcher_;
        /// <summary>
        /// Provides the do-not-disturb and rerouting addresses used to find this user's view
        /// models. The display name is read from the session handler's SessionData instead.
        /// </summary>
        private readonly SessionData sessionData_;
        private readonly IAccessSessionHandler sessionHandler_;
        private readonly IWorkPageViewController workPageViewController_;
        private readonly ICallReroutingHandler callReroutingHandler_;
        private readonly ICallHandler callHandler_;
        private readonly IAwayHandler awayHandler_;
        private readonly IMessageManager messageManager_;
        /// <summary>
        /// The setter acts on every assignment, so assigning the same item again repeats its
        /// action.
        /// </summary>
        private StatusBarItem selectedItem_;
        private StatusBarItem selectedHelpItem_;
        /// <summary>
        /// Set by PrepareUserStatePoints only when a matching away entry exists. CleanUpStatePoints
        /// sets it back to null on disconnect.
        /// </summary>
        private AwayViewModel userAwayViewModel_;
        private CallReroutingViewModel userCallReroutingViewModel_;
        private bool isRedirectionActive_;
        private bool isLoggedIn_;
        private bool isDisposed_;
        private string accountName_;
        /// <summary>
        /// These three items are created lazily by their Update methods and added to StatusBarItems
        /// at that moment. On disconnect they are reset to null so that the next connect creates
        /// and adds fresh ones.
        /// </summary>
        private StatusBarItem stateStatusBarItem_;
        private StatusBarItem callReroutingStatusBarItem_;
        private StatusBarItem logOffStatusBarItem_;
        #endregion

        #region Properties
        /// <summary>
        /// Holds the away, rerouting and log-off items in that order, because InitStatusBarItems
        /// creates them in that sequence.
        /// </summary>
        public ObservableCollection<StatusBarItem> StatusBarItems { get; } = new ObservableCollection<StatusBarItem>();
        public ObservableCollection<StatusBarItem> StatusBarHelpItems { get; } = new ObservableCollection<StatusBarItem>();
        #endregion

        /// <summary>
        /// No status bar items are built here. They appear only once the session handler reports
        /// Connected, while the timer starts at once, even before login.
        /// </summary>
        public StatusBarViewModel(ILogger logger,
            Dispatcher dispatcher,
            SessionData sessionData,
            IWorkPageViewController workPageViewController,
            ISessionContainer sessionContainer,
            IMessageManager messageManager)
            : base(logger)
        {
            dispatcher_ = dispatcher;
            sessionData_ = sessionData;
            workPageViewController_ = workPageViewController;
            // Translator's CurrentCultureChanged is a static event, so this instance stays
            // reachable through it until Dispose removes the handler.
            Translator.CurrentCultureChanged += Translator_CurrentCultureChanged;

            dateCheckerTimer_ = new Timer(15000);
            dateCheckerTimer_.AutoReset = true;
            dateCheckerTimer_.Elapsed += DateCheckerTimer_TickHandle;
            dateCheckerTimer_.Start();

            // The command can execute only while IsLoggedIn is true.
            ShowSettingsPageCommand = new SmartRelayCommand(OnShowSettingsPageCommandExecute, () => IsLoggedIn);

            sessionHandler_ = sessionContainer.GetSessionHandler();
            sessionHandler_.AccessSessionStateChanged += SessionHandler_AccessSessionStateChanged;
            awayHandler_ = sessionContainer.GetAwayHandler();
            callReroutingHandler_ = sessionContainer.GetCallReroutingHandler();
            callHandler_ = sessionContainer.GetCallHandler();

            workPageViewController_.WorkPageContentChanged += WorkPageViewController_WorkPageContentChanged;

            messageManager_ = messageManager;
            messageManager_.Subscribe<SettingsChangedMessage>(this, OnSettingsChangedMessageReceived);
        }

        #region Methods
        /// <summary>
        /// Evaluated fresh on every read. The timer just raises the change notification, so a bound
        /// display can lag the clock by up to 15 seconds.
        /// </summary>
        public DateTime CurrentDateTime => DateTime.Now;

        public string AccountName
        {
            get { return accountName_; }

            set
            {
                accountName_ = value;
                OnPropertyChanged(nameof(AccountName));
            }
        }

        public StatusBarItem SelectedItem
        {
            get { return selectedItem_; }

            // Change notification is raised first. Assigning null then returns without running any
            // action, which makes clearing the selection harmless.
            set
            {
                selectedItem_ = value;
                OnPropertyChanged(nameof(SelectedItem));

                if (value == null) return;

                switch (value.ItemType)
                {
                    case StatusBarItemType.AwayFunctionSwitch:
                        // Reads SelectedItem, which was just set to value. Toggles the away state:
                        // if Value is true the request asks for false, and the reverse. A
                        // read-only or transitioning view model makes the toggle a silent no-op
                        // after the info log.
                        if (SelectedItem.IsPossible && userAwayViewModel_ != null)
                        {
                            Logger.Info("Setting user's AwayFunction");
                            if (userAwayViewModel_.IsReadOnly || userAwayViewModel_.IsTransitioning) break;
                            bool newValue = !userAwayViewModel_.Value;
                            var result = awayHandler_.SwitchAwayStatePoint(userAwayViewModel_, newValue);
                            // The result's Value and Error are written to the warning log.
                            if (result.IsFailure) Logger.Warn("Away change request '{0}' failed! {1}", result.Value, result.Error);
                        }
                        else
                            Logger.Debug("Unable to set user's AwayFunction");
                        break;

                    case StatusBarItemType.RedirectionSwitch:
                        // There is no null check on userCallReroutingViewModel_ here.
                        // UpdateCallReroutingStatusBarItem sets IsPossible to false whenever that
                        // view model is null, which keeps this branch from being reached in that
                        // case.
                        if (SelectedItem.IsPossible)
                        {
                            Logger.Info("Setting Redirection");
                            if (userCallReroutingViewModel_.IsActive)
                                callReroutingHandler_.DeactivateCallRerouting(userCallReroutingViewModel_);
                            else
                            {
                                // With no stored target number, activation has nothing to route
                                // to, so nothing happens.
                                if (string.IsNullOrEmpty(userCallReroutingViewModel_.StoredValue))
                                    break;

                                callReroutingHandler_.ActivateCallRerouting(userCallReroutingViewModel_, userCallReroutingViewModel_.StoredValue);
                            }
                        }
                        else
                            Logger.Debug("Unable to set Redirection");
                        break;
                    // The steps run in order: subclass hook, close calls, disconnect. The later
                    // Disconnected state event is what clears the items and resets login state.
                    case StatusBarItemType.LogOff:
                        Logger.Info("Logging off from StatusBar");
                        CallBeforeLogOff();
                        callHandler_.CloseAllCalls();
                        sessionHandler_.Disconnect();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Only Help and ClientInfo are acted upon. Any other item type just updates the selection.
        /// </summary>
        public StatusBarItem SelectedHelpItem
        {
            get { return selectedHelpItem_; }

            set
            {
                selectedHelpItem_ = value;
                OnPropertyChanged(nameof(SelectedHelpItem));

                if (value == null) return;

                switch (value.ItemType)
                {
                    case StatusBarItemType.Help:
                        OpenHelpFile();
                        break;
                    case StatusBarItemType.ClientInfo:
                        workPageViewController_.ChangeWorkPageContent(WorkPageContent.ClientInfo);
                        break;
                }
            }
        }

        public bool IsRedirectionActive
        {
            get { return isRedirectionActive_; }

            set
            {
                isRedirectionActive_ = value;
                OnPropertyChanged(nameof(IsRedirectionActive));
            }
        }

        /// <summary>
        /// True only when a user away view model was found and its Value is true. It is false after
        /// disconnect or when no match was found.
        /// </summary>
        public bool IsAwayFunctionActive => userAwayViewModel_ != null && userAwayViewModel_.Value;

        /// <summary>
        /// Uses the same conditions that the away branch of SelectedItem checks before toggling:
        /// the view model exists, is not read-only and is not transitioning.
        /// </summary>
        public bool IsAwayFunctionAvailable
        {
            get
            {
                if (userAwayViewModel_ == null)
                    return false;

                if (userAwayViewModel_.IsReadOnly)
                    return false;

                return !userAwayViewModel_.IsTransitioning;
            }
        }

        public bool IsLoggedIn
        {
            get { return isLoggedIn_; }

            set
            {
                isLoggedIn_ = value;
                OnPropertyChanged(nameof(IsLoggedIn));
            }
        }

        /// <summary>
        /// A computed value with no backing field. Notifications for it are raised after every
        /// session state change and every work page content change.
        /// </summary>
        public bool IsSettingsVisible => IsLoggedIn
                                         && workPageViewController_.CurrentContent == WorkPageContent.Settings;

        public ICommand ShowSettingsPageCommand { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by isDisposed_, so repeated calls do nothing. With disposing set to false, only
        /// the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed_)
                return;

            if (disposing)
            {
                dateCheckerTimer_.Stop();
                dateCheckerTimer_.Elapsed -= DateCheckerTimer_TickHandle;

                sessionHandler_.AccessSessionStateChanged -= SessionHandler_AccessSessionStateChanged;
                Translator.CurrentCultureChanged -= Translator_CurrentCultureChanged;

                messageManager_.Unsubscribe<SettingsChangedMessage>(this);
            }

            isDisposed_ = true;
        }

        /// <summary>
        /// Empty here. It runs before calls are closed and before the session disconnects.
        /// </summary>
        protected virtual void CallBeforeLogOff()
        { }

        protected virtual void OnShowSettingsPageCommandExecute()
        {
            workPageViewController_.ChangeWorkPageContent(WorkPageContent.Settings);
        }

        /// <summary>
        /// Maps the calling thread's UI culture to a language subfolder and file next to the
        /// resource assembly. Unlisted languages fall back to English. For example, culture de-CH
        /// gives TwoLetterISOLanguageName "de", which resolves to &lt;assembly
        /// dir&gt;\de\help_de.chm.
        /// </summary>
        private static string GetHelpFilePath()
        {
            var culture = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            switch (culture)
            {
                case "da":
                    culture = @"da\help_da.chm";
                    break;
                case "es":
                    culture = @"es\help_es.chm";
                    break;
                case "fr":
                    culture = @"fr\help_fr.chm";
                    break;
                case "de":
                    culture = @"de\help_de.chm";
                    break;
                case "it":
                    culture = @"it\help_it.chm";
                    break;
                case "nl":
                    culture = @"nl\help_nl.chm";
                    break;
                case "pl":
                    culture = @"pl\help_pl.chm";
                    break;
                case "ru":
                    culture = @"ru\help_ru.chm";
                    break;
                case "sv":
                    culture = @"sv\help_sv.chm";
                    break;
                default:
                    culture = @"en\help_en.chm";
                    break;
            }

            return Path.Combine(Path.GetDirectoryName(Application.ResourceAssembly.Location), culture);
        }

        /// <summary>
        /// Expects the three item fields to be null and StatusBarItems to be empty, so each Update
        /// call creates its item and appends it. This call order fixes the display order.
        /// </summary>
        private void InitStatusBarItems()
        {
            UpdateStateStatusBarItem();
            UpdateCallReroutingStatusBarItem();
            UpdateLogOffStatusBarItem();
        }

        /// <summary>
        /// Item names are translated when the items are created. A culture change therefore clears
        /// and rebuilds these items instead of updating them.
        /// </summary>
        private void InitStatusBarHelpItems()
        {
            StatusBarHelpItems.Add(new StatusBarItem(Translate.Key("Help"), StatusBarItemType.Help));
            StatusBarHelpItems.Add(new StatusBarItem(Translate.Key("About") + "/" + Translate.Key("Licensing"), StatusBarItemType.ClientInfo));
        }

        /// <summary>
        /// If the culture-specific .chm is missing, falls back to "help.pdf", which is resolved
        /// against the assembly directory because it is relative. For example, a missing
        /// sv\help_sv.chm leads to &lt;assembly dir&gt;\help.pdf, and if that is absent too, only a
        /// warning is logged.
        /// </summary>
        private void OpenHelpFile()
        {
            var helpFile = GetHelpFilePath();

            if (!File.Exists(helpFile))
                helpFile = "help.pdf";

            if (!Path.IsPathRooted(helpFile))
                helpFile = Path.Combine(Path.GetDirectoryName(Application.ResourceAssembly.Location), helpFile);

            if (File.Exists(helpFile))
            {
                Process process = null;

                // Only the four caught exception types are turned into warnings. Any other
                // exception from Process.Start propagates to the caller of SelectedHelpItem.
                try
                {
                    // Shell execution opens the file with whatever program the shell associates
                    // with it. Disposing the Process object afterwards releases the handle and
                    // leaves the viewer running.
                    process = new Process { StartInfo = { FileName = helpFile, UseShellExecute = true } };
                    process.Start();
                }
                catch (FileNotFoundException)
                {
                    Logger.Warn("Can't open linked file '{0}'.", helpFile);
                }
                catch (FileLoadException)
                {
                    Logger.Warn("Can't open linked file '{0}'.", helpFile);
                }
                catch (FileFormatException)
                {
                    Logger.Warn("Can't open linked file '{0}'.", helpFile);
                }
                catch (Win32Exception)
                {
                    Logger.Warn("Can't open linked file '{0}'.", helpFile);
                }
                finally
                {
                    process?.Dispose();
                }
            }
            else
            {
                Logger.Warn("Linked file '{0}' does not exist.", helpFile);
            }
        }

        private void DateCheckerTimer_TickHandle(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(CurrentDateTime));
        }

        private void SessionHandler_AccessSessionStateChanged(object sender, AccessSessionStateChangedEventArgs e)
        {
            // Work is queued with InvokeAsync so the observable collections and properties change
            // on the dispatcher thread. On Connected, the user's view models are resolved before
            // the items are built, because the Update methods read them. IsLoggedIn is set last.
            dispatcher_.InvokeAsync(() =>
            {
                if (e.State == SessionState.Connected)
                {
                    AccountName = sessionHandler_.SessionData.DisplayName;
                    PrepareUserStatePoints();
                    StatusBarItems.Clear();
                    InitStatusBarItems();
                    StatusBarHelpItems.Clear();
                    InitStatusBarHelpItems();
                    IsLoggedIn = true;
                }
                else if (e.State == SessionState.Disconnected)
                {
                    // IsLoggedIn is cleared first, so a queued culture-change handler that runs
                    // afterwards skips its refresh. The handlers are detached before the item
                    // fields are nulled, and nulling them lets the next connect recreate the
                    // items.
                    IsLoggedIn = false;
                    CleanUpStatePoints();
                    AccountName = string.Empty;
                    stateStatusBarItem_ = null;
                    callReroutingStatusBarItem_ = null;
                    logOffStatusBarItem_ = null;
                    StatusBarItems.Clear();
                    StatusBarHelpItems.Clear();
                }
                // Raised for every state, including states other than Connected and Disconnected,
                // which change nothing else.
                OnPropertyChanged(nameof(IsSettingsVisible));

            });
        }

        private void WorkPageViewController_WorkPageContentChanged(object sender, WorkPageContentChangedEventArgs e)
        {
            OnPropertyChanged(nameof(IsSettingsVisible));
        }

        /// <summary>
        /// Picks the first entry whose Key equals the session's address. An empty address or no
        /// match leaves the corresponding field unchanged.
        /// </summary>
        private void PrepareUserStatePoints()
        {
            if (!string.IsNullOrEmpty(sessionData_.DoNotDisturbAddress))
            {
                var awayViewModel = awayHandler_.AwayStatePointList.FirstOrDefault(x => x.Key == sessionData_.DoNotDisturbAddress);
                if (awayViewModel != null)
                {
                    userAwayViewModel_ = awayViewModel;
                    userAwayViewModel_.PropertyChanged += UserViewModel__PropertyChanged;
                }
            }

            if (!string.IsNullOrEmpty(sessionData_.CallReroutingAddress))
            {
                var callReroutingViewModel = callReroutingHandler_.CallReroutingViewModelItemList.FirstOrDefault(x => x.Key == sessionData_.CallReroutingAddress);
                if (callReroutingViewModel != null)
                {
                    userCallReroutingViewModel_ = callReroutingViewModel;
                    userCallReroutingViewModel_.PropertyChanged += CallReroutingViewModel__PropertyChanged;
                }
            }

            OnPropertyChanged(nameof(IsAwayFunctionActive));
        }

        private void UserViewModel__PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsReadOnly, Value and IsTransitioning changes refresh the away item here.
            if (e.PropertyName != nameof(AwayViewModel.IsReadOnly)
                && e.PropertyName != nameof(AwayViewModel.Value)
                && e.PropertyName != nameof(AwayViewModel.IsTransitioning)) return;

            // The property-name filter runs before the sender type check, so only those three
            // changes from an AwayViewModel sender refresh the away item.
            if (sender is AwayViewModel)
            {
                UpdateStateStatusBarItem();
            }
        }

        private void CallReroutingViewModel__PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsActive changes matter here. A change to StoredValue alone does not refresh
            // the item until another update path runs.
            if (e.PropertyName != nameof(CallReroutingViewModel.IsActive)) return;

            if (sender is CallReroutingViewModel)
            {
                UpdateCallReroutingStatusBarItem();
            }
        }

        /// <summary>
        /// Handlers are removed before the references are cleared, so the view models no longer
        /// call back into this instance.
        /// </summary>
        private void CleanUpStatePoints()
        {
            if (userAwayViewModel_ != null)
                userAwayViewModel_.PropertyChanged -= UserViewModel__PropertyChanged;
            if (userCallReroutingViewModel_ != null)
                userCallReroutingViewModel_.PropertyChanged -= CallReroutingViewModel__PropertyChanged;

            userCallReroutingViewModel_ = null;
            userAwayViewModel_ = null;
        }

        private void OnSettingsChangedMessageReceived(SettingsChangedMessage message)
        {
            // Every other kind of setting change is ignored. For this kind, all three items are
            // refreshed, which creates and adds any item whose field is null.
            if (message.ChangedSetting != ChangedSetting.AwayAndRerouteStatus) return;

            UpdateStateStatusBarItem();
            UpdateCallReroutingStatusBarItem();
            UpdateLogOffStatusBarItem();
        }

        /// <summary>
        /// The label reads "Away" while the function is off and "Online" while it is on. The two
        /// availability properties are announced so that bindings re-read them.
        /// </summary>
        private void UpdateStateStatusBarItem ()
        {
            if (stateStatusBarItem_ == null)
            {
                stateStatusBarItem_ = new StatusBarItem();
                stateStatusBarItem_.ItemType = StatusBarItemType.AwayFunctionSwitch;
                StatusBarItems.Add(stateStatusBarItem_);
            }

            stateStatusBarItem_.IsActivated = IsAwayFunctionActive;
            stateStatusBarItem_.IsPossible = IsAwayFunctionAvailable;
            stateStatusBarItem_.Name = IsAwayFunctionActive == false ? Translate.Key("Away") : Translate.Key("Online");
            OnPropertyChanged(nameof(IsAwayFunctionActive));
            OnPropertyChanged(nameof(IsAwayFunctionAvailable));
        }

        private void UpdateCallReroutingStatusBarItem()
        {
            if (callReroutingStatusBarItem_ == null)
            {
                callReroutingStatusBarItem_ = new StatusBarItem();
                callReroutingStatusBarItem_.ItemType = StatusBarItemType.RedirectionSwitch;
                StatusBarItems.Add(callReroutingStatusBarItem_);
            }

            // Without a rerouting view model the item is only disabled, and its name is left as it
            // was.
            if (userCallReroutingViewModel_ == null)
            {
                callReroutingStatusBarItem_.IsPossible = false;
            }
            else
            {
                // When rerouting is inactive and nothing is stored, neither branch runs, so the
                // previous name stays (null on a newly created item). IsPossible then evaluates to
                // false in that case.
                if (userCallReroutingViewModel_.IsActive)
                    callReroutingStatusBarItem_.Name = Translate.Key("ForwardingOff");
                else if (!string.IsNullOrEmpty(userCallReroutingViewModel_.StoredValue))
                    callReroutingStatusBarItem_.Name = Translate.Key("ForwardingOn");

                callReroutingStatusBarItem_.IsPossible =
                    userCallReroutingViewModel_.IsActive ||
                    !string.IsNullOrEmpty(userCallReroutingViewModel_.StoredValue);                
            }
        }

        /// <summary>
        /// IsPossible is set to true once, at creation, and is never changed afterwards. Only the
        /// label is retranslated on each call.
        /// </summary>
        private void UpdateLogOffStatusBarItem()
        {
            if (logOffStatusBarItem_ == null)
            {
                logOffStatusBarItem_ = new StatusBarItem();
                logOffStatusBarItem_.ItemType = StatusBarItemType.LogOff;
                logOffStatusBarItem_.IsPossible = true;
                StatusBarItems.Add(logOffStatusBarItem_);
            }

            logOffStatusBarItem_.Name = Translate.Key("Logout");
        }

        /// <summary>
        /// Queued on the dispatcher. While logged out there are no items to retranslate, so nothing
        /// happens. Help items are rebuilt because their names are fixed when they are created.
        /// </summary>
        private void Translator_CurrentCultureChanged(object sender, CultureChangedEventArgs e)
        {
            dispatcher_.InvokeAsync(() =>
            {
                if (!IsLoggedIn) return;

                UpdateStateStatusBarItem();
                UpdateCallReroutingStatusBarItem();
                UpdateLogOffStatusBarItem();
                StatusBarHelpItems.Clear();
                InitStatusBarHelpItems();
            });
        }
        #endregion
    }
}
