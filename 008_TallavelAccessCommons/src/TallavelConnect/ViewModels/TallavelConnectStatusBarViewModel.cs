/*
 * Drives a WPF status bar that shows the account name, a do-not-disturb toggle, a call-forwarding
 * toggle, logout, help/about/licensing entries and a clock refreshed every 15 seconds. The
 * constructor gets its handlers from the factory and subscribes to session, subscription,
 * settings-visibility and culture events. SessionConnected reads the master session's states and
 * fills the two item collections, and SessionDisconnected clears them again. The view sets
 * SelectedItem or SelectedHelpItem, and those setters call the business handlers. Events raised on
 * other threads are re-posted through the Dispatcher captured in the constructor, and the item
 * handlers rely on fixed positions: index 0 is do-not-disturb and index 1 is forwarding.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.DoNotDisturbHandling;
using Tallavel.Access.BusinessLogic.RedirectionHandling;
using Tallavel.Access.BusinessLogic.SessionHandling;
using Tallavel.Access.BusinessLogic.StatePointHandling;
using Tallavel.Access.BusinessLogic.SubscriptionHandling;
using Tallavel.Access.BusinessLogic.VideoStreamHandling;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.Localization;
using Tallavel.Access.Localization.SupportedLanguages;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Logging;
using Translator = Gu.Localization.Translator;

namespace Tallavel.Access.Commons.TallavelConnect.ViewModels
{
    /// <summary>
    /// Each property setter below returns early when the value is unchanged, so PropertyChanged is
    /// raised only on a real change.
    /// </summary>
    public class TallavelConnectStatusBarViewModel : NotificationBase
    {
        #region Fields

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Ticks every 15 seconds on the dispatcher thread and only raises a change for
        /// CurrentDateTime. It is started in the constructor, started again on connect and stopped
        /// on disconnect.
        /// </summary>
        private readonly DispatcherTimer dateCheckerTimer;
        private readonly ISessionHandler sessionHandler;
        private readonly IVideoStreamHandler videoStreamHandler;
        private readonly IRedirectionHandler redirectionHandler;
        private readonly IApplicationStateHandler applicationStateHandler;
        private readonly IDoNotDisturbHandler doNotDisturbHandler;
        private readonly IStatePointHandler statePointHandler;
        /// <summary>
        /// Set from the first session flagged as master when a session connects, and read by the
        /// forwarding and do-not-disturb code. It is null until the first connect and is not
        /// cleared on disconnect.
        /// </summary>
        private ISession masterSession;

        #endregion

        #region (Constructor)

        /// <summary>
        /// Both arguments are checked for null before use. Every handler except
        /// applicationStateHandler comes from the factory.
        /// </summary>
        public TallavelConnectStatusBarViewModel(IBusinessHandlerFactory businessHandlerFactory,
            IApplicationStateHandler applicationStateHandler)
        {
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }

            this.sessionHandler = businessHandlerFactory.CreateSessionHandler();
            this.videoStreamHandler = businessHandlerFactory.CreateVideoStreamHandler();
            this.redirectionHandler = businessHandlerFactory.CreateRedirectionHandler();
            this.applicationStateHandler = applicationStateHandler ??
                                           throw new ArgumentNullException(nameof(applicationStateHandler));
            this.statePointHandler = businessHandlerFactory.CreateStatePointHandler();
            this.doNotDisturbHandler = businessHandlerFactory.CreateDoNotDisturbHandler();

            // Removing a handler before adding it keeps at most one subscription of this object's
            // delegate. Removing a handler that is not attached does nothing.
            this.sessionHandler.SessionConnected -= this.SessionHandler_SessionConnected;
            ISubscriptionHandler subscriptionHandler = businessHandlerFactory.CreateSubscriptionHandler();
            subscriptionHandler.DoNotDisturbSubscriptionChanged -= this.SubscriptionHandler_DoNotDisturbSubscriptionChanged;

            this.sessionHandler.SessionConnected += this.SessionHandler_SessionConnected;
            subscriptionHandler.DoNotDisturbSubscriptionChanged += this.SubscriptionHandler_DoNotDisturbSubscriptionChanged;

            subscriptionHandler.RedirectionStateChanged -= this.SubscriptionHandler_RedirectionStateChanged;
            subscriptionHandler.RedirectionStateChanged += this.SubscriptionHandler_RedirectionStateChanged;

            this.applicationStateHandler.SettingsVisibleChanged -= this.ApplicationStateHandler_SettingsVisibleChanged;

            this.applicationStateHandler.SettingsVisibleChanged += this.ApplicationStateHandler_SettingsVisibleChanged;

            // Culture changes rebuild the item texts and pass the new culture on to the session.
            Translator.CurrentCultureChanged += this.CurrentCultureChangedHandler;

            // All later marshalling goes through this dispatcher, and the parameterless
            // DispatcherTimer also binds to the current thread's dispatcher. The object must
            // therefore be created on the UI thread.
            this.Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            this.dateCheckerTimer = new DispatcherTimer();
            this.dateCheckerTimer.Interval = TimeSpan.FromSeconds(15);
            this.dateCheckerTimer.Tick += this.DateCheckerTimerTickHandle;

            this.dateCheckerTimer.Start();

            // The command can execute only while a session is logged in.
            this.ShowSettingsPageCommand = new RelayCommand(_ => this.ExecuteShowSettingsCommand(),
                _ => this.CanExecuteShowSettingsCommand());
        }

        #endregion

        #region Properties

        /// <summary>
        /// The order is fixed when the collection is built: [0] do-not-disturb, [1] forwarding, [2]
        /// logout. Other handlers index into it by these positions.
        /// </summary>
        public ObservableCollection<StatusBarItem> StatusBarItems { get; } = new ObservableCollection<StatusBarItem>();
        public ObservableCollection<StatusBarItem> StatusBarHelpItems { get; } = new ObservableCollection<StatusBarItem>();

        /// <summary>
        /// Evaluated on every read. Bindings re-read it only when the timer raises a change, so the
        /// shown time can lag by up to 15 seconds.
        /// </summary>
        public DateTime CurrentDateTime => DateTime.Now;

        private string accountName = string.Empty;

        /// <summary>
        /// The comparison is ordinal, so a change of letter case alone still raises
        /// PropertyChanged.
        /// </summary>
        public string AccountName
        {
            get => this.accountName;
            set
            {
                if (string.Equals(this.accountName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.accountName = value;
                this.OnPropertyChanged(nameof(this.AccountName));
            }
        }

        private bool isLoggedIn;

        public bool IsLoggedIn
        {
            get => this.isLoggedIn;
            set
            {
                if (this.isLoggedIn == value)
                {
                    return;
                }

                this.isLoggedIn = value;
                this.OnPropertyChanged(nameof(this.IsLoggedIn));
            }
        }

        private StatusBarItem selectedItem;

        /// <summary>
        /// The action runs before PropertyChanged is raised. Choosing the item that is already
        /// selected does nothing, and setting null skips the action because OnSelectedItemChanged
        /// returns early.
        /// </summary>
        public StatusBarItem SelectedItem
        {
            get => this.selectedItem;
            set
            {
                if (Equals(this.selectedItem, value))
                {
                    return;
                }

                this.selectedItem = value;
                this.OnSelectedItemChanged();
                this.OnPropertyChanged(nameof(this.SelectedItem));
            }
        }

        private StatusBarItem selectedHelpItem;

        public StatusBarItem SelectedHelpItem
        {
            get => this.selectedHelpItem;
            set
            {
                if (Equals(this.selectedHelpItem, value))
                {
                    return;
                }

                this.selectedHelpItem = value;
                this.OnSelectedHelpItemChanged();
                this.OnPropertyChanged(nameof(this.SelectedHelpItem));
            }
        }

        private bool isRedirectionActive;

        public bool IsRedirectionActive
        {
            get => this.isRedirectionActive;
            set
            {
                if (this.isRedirectionActive == value)
                {
                    return;
                }

                this.isRedirectionActive = value;
                this.OnPropertyChanged(nameof(this.IsRedirectionActive));
            }
        }

        private bool isDoNotDisturbActive;

        public bool IsDoNotDisturbActive
        {
            get => this.isDoNotDisturbActive;
            set
            {
                if (this.isDoNotDisturbActive == value)
                {
                    return;
                }

                this.isDoNotDisturbActive = value;
                this.OnPropertyChanged(nameof(this.IsDoNotDisturbActive));
            }
        }

        private bool isAbsentAvailable;

        public bool IsAbsentAvailable
        {
            get { return this.isAbsentAvailable; }
            set
            {
                if (this.isAbsentAvailable == value)
                {
                    return;
                }

                this.isAbsentAvailable = value;
                this.OnPropertyChanged(nameof(this.IsAbsentAvailable));
            }
        }

        public ICommand ShowSettingsPageCommand { get; }

        /// <summary>
        /// Read straight from the application state handler. Change notification comes from
        /// ApplicationStateHandler_SettingsVisibleChanged.
        /// </summary>
        public bool IsSettingsVisible => this.applicationStateHandler.IsSettingsVisible;

        public System.Windows.Threading.Dispatcher Dispatcher { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Only the SessionDisconnected subscription is removed here. The other subscriptions made
        /// in the constructor stay attached.
        /// </summary>
        public void PageWillBeClosed()
        {
            this.sessionHandler.SessionDisconnected -= this.SessionHandler_SessionDisconnected;
        }

        /// <summary>
        /// Maps the two-letter UI language to a subfolder and file under the directory of the
        /// resource assembly. For example, culture "de-CH" yields "de", which gives
        /// "de\help_de.chm". An unlisted language such as "ja" falls back to "en\help_en.chm".
        /// </summary>
        private static string GetHelpFilePath()
        {
            string helpfile;
            string lang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            switch (lang)
            {
                case "da":
                    helpfile = "da\\help_da.chm";
                    break;
                case "es":
                    helpfile = "es\\help_es.chm";
                    break;
                case "fr":
                    helpfile = "fr\\help_fr.chm";
                    break;
                case "de":
                    helpfile = "de\\help_de.chm";
                    break;
                case "it":
                    helpfile = "it\\help_it.chm";
                    break;
                case "nl":
                    helpfile = "nl\\help_nl.chm";
                    break;
                case "pl":
                    helpfile = "pl\\help_pl.chm";
                    break;
                case "ru":
                    helpfile = "ru\\help_ru.chm";
                    break;
                case "sv":
                    helpfile = "sv\\help_sv.chm";
                    break;
                default:
                    helpfile = "en\\help_en.chm";
                    break;
            }

            return Path.Combine(Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location),
                helpfile);
        }

        /// <summary>
        /// Tries the localized help file first and falls back to "help.pdf" in the same directory.
        /// If neither exists, it only logs. Only the four exception types below are caught; any
        /// other exception reaches the selection setter that called this method.
        /// </summary>
        private static void OpenHelpFile()
        {
            string helpfile = GetHelpFilePath();
            if (!File.Exists(helpfile))
            {
                helpfile = "help.pdf";
            }

            // Only the "help.pdf" fallback is relative here, because GetHelpFilePath already
            // combines its result with the assembly directory.
            if (!Path.IsPathRooted(helpfile))
            {
                helpfile = Path.Combine(Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location),
                    helpfile);
            }

            // The same message is logged for each caught exception. Disposing the Process in
            // finally releases only this object, not the viewer that was started.
            if (File.Exists(helpfile))
            {
                Process process = null;
                try
                {
                    process = new Process
                    {
                        StartInfo =
                        {
                            FileName = helpfile,
                            UseShellExecute = true
                        }
                    };
                    // Opening a document by file name relies on shell execution, which was the
                    // default for Process in .NET Framework and is set here.
                    process.Start();
                }
                catch (FileNotFoundException)
                {
                    logger.Info($"Can't open linked file '{helpfile}'.");
                }
                catch (FileLoadException)
                {
                    logger.Info($"Can't open linked file '{helpfile}'.");
                }
                catch (FileFormatException)
                {
                    logger.Info($"Can't open linked file '{helpfile}'.");
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    logger.Info($"Can't open linked file '{helpfile}'.");
                }
                finally
                {
                    process?.Dispose();
                }
            }
            else
            {
                logger.Info($"Linked file '{helpfile}' does not exist.");
            }
        }

        #region Command Methods

        private void ExecuteShowSettingsCommand()
        {
            // The other pages are hidden first so that only the settings page is visible. The flag is
            // cleared first: it stays set after a shortcut or another page left the settings, and only
            // its change to true opens the page.
            this.applicationStateHandler.IsAboutVisible = false;
            this.applicationStateHandler.IsLicensingVisible = false;
            this.applicationStateHandler.IsSettingsVisible = false;
            this.applicationStateHandler.IsSettingsVisible = true;
        }

        #endregion

        #region EventHandler

        private void CurrentCultureChangedHandler(object sender, Gu.Localization.CultureChangedEventArgs e)
        {
            // The Initialize methods return early when their collection is not empty, so both
            // collections must be cleared first for the items to be rebuilt with the new culture's
            // texts. While logged out the bar stays empty; SessionConnected builds it in the new
            // culture.
            if (this.IsLoggedIn)
            {
                this.StatusBarItems.Clear();
                this.StatusBarHelpItems.Clear();
                this.InitializeStatusBarItems();
                this.InitializeStatusBarHelpItems();
            }

            // The culture is passed to the session even while logged out.
            this.sessionHandler.SetSessionCulture(e.Culture);
        }

        /// <summary>
        /// The emptiness check runs on the calling thread before marshalling. Invoke then runs the
        /// build synchronously on the UI thread.
        /// </summary>
        private void InitializeStatusBarItems()
        {
            if (this.StatusBarItems.Any())
            {
                return;
            }

            this.Dispatcher.Invoke(() =>
            {
                this.StatusBarItems.Clear();
                // The first argument is replaced at once by Name. Name is "Away" while
                // IsDoNotDisturbActive is false and "Online" while it is true, the same mapping
                // the subscription handler applies later. IsPossible follows whether a
                // do-not-disturb address exists.
                this.StatusBarItems.Add(new StatusBarItem(Translate.Key("Online"), StatusBarItemType.DndState)
                {
                    IsActivated = this.IsDoNotDisturbActive,
                    IsPossible = this.IsAbsentAvailable,
                    Name = !this.IsDoNotDisturbActive ? Translate.Key("Away") : Translate.Key("Online")
                });
                // The forwarding item starts as not possible. CheckAndHandleRedirections enables
                // it once the forwarding state has been read.
                this.StatusBarItems.Add(new StatusBarItem(
                    Gu.Localization.Translator<UIStrings>.Translate(nameof(UIStrings.ForwardingOff), Translator.CurrentCulture),
                    StatusBarItemType.RedirState) {IsPossible = false});
                this.StatusBarItems.Add(new StatusBarItem(
                    Gu.Localization.Translator<UIStrings>.Translate(nameof(UIStrings.Logout), Translator.CurrentCulture), StatusBarItemType.Logout));

                // This is async void and is not awaited, so Invoke returns before the forwarding
                // state is known.
                this.CheckAndHandleRedirections();
            });
        }

        private void InitializeStatusBarHelpItems()
        {
            // Unlike InitializeStatusBarItems, the emptiness check here runs on the UI thread
            // inside the Invoke.
            this.Dispatcher.Invoke(() =>
            {
                if (!this.StatusBarHelpItems.Count.Equals(0))
                {
                    return;
                }

                this.StatusBarHelpItems.Add(new StatusBarItem(Translate.Key("Help"), StatusBarItemType.Help));
                this.StatusBarHelpItems.Add(new StatusBarItem(Translate.Key("About"), StatusBarItemType.About));
                this.StatusBarHelpItems.Add(new StatusBarItem(Translate.Key("Licensing"), StatusBarItemType.Licensing));
            });
        }

        /// <summary>
        /// Invoke with an async lambda returns the lambda's Task, which the outer method awaits.
        /// The IsLoggedIn guard turns a repeated connected event into a no-op. First throws if no
        /// session is flagged as master.
        /// </summary>
        private async void SessionHandler_SessionConnected(object sender, EventArgs e)
        {
            await this.Dispatcher.Invoke(async () =>
            {
                if (this.IsLoggedIn)
                {
                    return;
                }

                this.IsLoggedIn = true;
                this.masterSession = this.sessionHandler.AccessSessions.First(ses => ses.IsMasterSession);
                this.AccountName = this.masterSession.DisplayName;

                // Do-not-disturb is offered only when the master session has a non-blank address.
                // Otherwise both flags are false, and selecting the item only logs.
                if (!string.IsNullOrWhiteSpace(this.masterSession.DndAddress))
                {
                    this.IsAbsentAvailable = true;
                    // Because of ConfigureAwait(false), the rest of the lambda may continue off
                    // the UI thread. The two Initialize methods marshal their collection changes
                    // through Dispatcher.Invoke. A null state point leaves IsDoNotDisturbActive
                    // unchanged.
                    StatePointViewModel viewModel = await this.statePointHandler
                        .GetStatepointViewModel(this.masterSession.Id, this.masterSession.DndAddress)
                        .ConfigureAwait(false);

                    if (viewModel != null)
                    {
                        this.IsDoNotDisturbActive = viewModel.Value;
                    }
                }
                else
                {
                    this.IsAbsentAvailable = false;
                    this.IsDoNotDisturbActive = false;
                }

                this.InitializeStatusBarItems();
                this.InitializeStatusBarHelpItems();

                // Disconnect handling is attached only after a connect. Removing it first avoids a
                // double subscription when a session reconnects.
                this.sessionHandler.SessionDisconnected -= this.SessionHandler_SessionDisconnected;
                this.sessionHandler.SessionDisconnected += this.SessionHandler_SessionDisconnected;

                this.dateCheckerTimer.Start();
            }).ConfigureAwait(true);
        }
        
        /// <summary>
        /// A call on another thread re-posts itself with BeginInvoke and does not wait. The posted
        /// call checks IsLoggedIn again on the UI thread. Clearing both collections lets the next
        /// connect rebuild them, since the Initialize methods return early when not empty.
        /// </summary>
        private void SessionHandler_SessionDisconnected(object sender, SessionDisconnectedEventArgs e)
        {
            if (!this.IsLoggedIn)
            {
                return;
            }

            if (this.Dispatcher.CheckAccess())
            {
                this.StatusBarItems.Clear();
                this.StatusBarHelpItems.Clear();
                this.dateCheckerTimer.Stop();

                this.IsLoggedIn = false;
            }
            else
            {
                this.Dispatcher.BeginInvoke(new EventHandler<SessionDisconnectedEventArgs>(this.SessionHandler_SessionDisconnected), sender, e);
            }
        }
        
        /// <summary>
        /// Only events for the master session's do-not-disturb point are applied. The key is
        /// "{Id}_{DndAddress}" compared ignoring case, so Id 7 with address "dnd1" matches the key
        /// "7_DND1". The master session is looked up again here rather than taken from
        /// masterSession.
        /// </summary>
        private void SubscriptionHandler_DoNotDisturbSubscriptionChanged(object sender, SubscriptionChangedEventArgs<bool> e)
        {
            if (!this.IsLoggedIn)
            {
                return;
            }

            if (this.Dispatcher.CheckAccess())
            {
                ISession session = this.sessionHandler.AccessSessions.First(ses => ses.IsMasterSession);
                string compare = $"{session.Id}_{session.DndAddress}";
                if (!e.Key.Equals(compare, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                this.IsDoNotDisturbActive = e.Value;
                // Updates the first item in place, relying on it being the do-not-disturb entry.
                this.StatusBarItems[0].IsActivated = this.IsDoNotDisturbActive;
                this.StatusBarItems[0].Name = !this.IsDoNotDisturbActive
                    ? Gu.Localization.Translator<UIStrings>.Translate(nameof(UIStrings.Away), Translator.CurrentCulture)
                    : Gu.Localization.Translator<UIStrings>.Translate(nameof(UIStrings.Online), Translator.CurrentCulture);
            }
            else
            {
                this.Dispatcher.BeginInvoke(
                    new EventHandler<SubscriptionChangedEventArgs<bool>>(
                        this.SubscriptionHandler_DoNotDisturbSubscriptionChanged), sender, e);
            }
        }

        /// <summary>
        /// The address check runs on the raising thread before marshalling. The event's value is
        /// not used; the forwarding state is fetched again by CheckAndHandleRedirections.
        /// </summary>
        private void SubscriptionHandler_RedirectionStateChanged(object sender, SubscriptionChangedEventArgs<bool> e)
        {
            if (!this.IsLoggedIn || !e.SubscriptionAddress.Equals(this.masterSession.RedirAddress, StringComparison.OrdinalIgnoreCase))
                return;

            if (this.Dispatcher.CheckAccess())
            {
                this.CheckAndHandleRedirections();
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action<object, SubscriptionChangedEventArgs<bool>>(this.SubscriptionHandler_RedirectionStateChanged), sender, e);
            }
        }

        /// <summary>
        /// ConfigureAwait(true) resumes on the calling context, which is the UI thread when this is
        /// called from the dispatcher. The count check after the await skips the update if the bar
        /// was cleared, for example by a disconnect, while the request was pending.
        /// </summary>
        private async void CheckAndHandleRedirections()
        {
            RedirectionViewModel viewModel = await this.redirectionHandler
                .GetRedirection(this.masterSession.Id, this.masterSession.RedirAddress).ConfigureAwait(true);

            if (this.StatusBarItems.Count < 2)
            {
                return;
            }

            // Forwarding can be toggled only when a non-empty target exists and is not read-only.
            // Otherwise the item is disabled and the flag is cleared.
            if (viewModel == null || string.IsNullOrEmpty(viewModel.Value) || viewModel.IsReadOnly)
            {
                this.IsRedirectionActive = false;
                this.StatusBarItems[1].IsPossible = false;
            }
            else
            {
                this.StatusBarItems[1].IsPossible = true;
                this.StatusBarItems[1].IsActivated = viewModel.IsActive;
                this.IsRedirectionActive = viewModel.IsActive;
            
                // The label is always set to the ForwardingOff text. The on/off state is carried
                // only by IsActivated.
                this.StatusBarItems[1].Name = Translate.Key("ForwardingOff");
            }
        }

        private bool CanExecuteShowSettingsCommand()
        {
            return this.IsLoggedIn;
        }

        /// <summary>
        /// Re-raises the forwarded property so bindings to IsSettingsVisible refresh when the
        /// handler changes it.
        /// </summary>
        private void ApplicationStateHandler_SettingsVisibleChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged(nameof(this.IsSettingsVisible));
        }

        private void DateCheckerTimerTickHandle(object sender, EventArgs e)
        {
            this.OnPropertyChanged(nameof(this.CurrentDateTime));
        }
        #endregion

        /// <summary>
        /// Help opens a file. Licensing and About only switch page flags on the application state
        /// handler. Other item types do nothing.
        /// </summary>
        private void OnSelectedHelpItemChanged()
        {
            if (this.SelectedHelpItem == null)
            {
                return;
            }

            switch (this.SelectedHelpItem.ItemType)
            {
                case StatusBarItemType.Help:
                    OpenHelpFile();
                    break;
                case StatusBarItemType.Licensing:
                    // Licensing and About each hide the settings page when shown. The flag is
                    // cleared first: it stays set after another page was shown, and only its
                    // change to true opens the page.
                    this.applicationStateHandler.IsLicensingVisible = false;
                    this.applicationStateHandler.IsLicensingVisible = true;
                    this.applicationStateHandler.IsSettingsVisible = false;
                    break;
                case StatusBarItemType.About:
                    this.applicationStateHandler.IsAboutVisible = false;
                    this.applicationStateHandler.IsAboutVisible = true;
                    this.applicationStateHandler.IsSettingsVisible = false;
                    break;
            }
        }

        /// <summary>
        /// This is async void, so exceptions from the awaited calls are not returned to the setter.
        /// The do-not-disturb request asks for the opposite of the current flag. The flag itself
        /// changes only when DoNotDisturbSubscriptionChanged reports the new state.
        /// </summary>
        private async void OnSelectedItemChanged()
        {
            if (this.SelectedItem == null)
            {
                return;
            }

            switch (this.SelectedItem.ItemType)
            {
                case StatusBarItemType.DndState:
                    if (this.SelectedItem.IsPossible)
                    {
                        logger.Info("Setting DoNotDisturb");
                        await this.doNotDisturbHandler.SwitchDoNotDisturb(this.masterSession.Id, this.masterSession.DndAddress,
                                !this.IsDoNotDisturbActive)
                            .ConfigureAwait(false);
                    }
                    else
                    {
                        logger.Debug("Unable to set DoNotDisturb");
                    }

                    break;
                case StatusBarItemType.RedirState:
                    if (this.SelectedItem.IsPossible)
                    {
                        logger.Info("Setting Redirection");
                        // The forwarding state is fetched again before toggling. If forwarding is
                        // active, an empty target is sent to turn it off; otherwise the stored
                        // target Value is sent to turn it on.
                        RedirectionViewModel viewModel = await this.redirectionHandler
                            .GetRedirection(this.masterSession.Id, this.masterSession.RedirAddress).ConfigureAwait(false);

                        if (viewModel == null)
                        {
                            logger.Debug("Unable to set Redirection");
                        }
                        else if (viewModel.IsActive)
                        {
                            this.redirectionHandler.HandleRedirection(this.masterSession.Id,
                                this.masterSession.RedirAddress, string.Empty);
                        }
                        else
                        {
                            this.redirectionHandler.HandleRedirection(this.masterSession.Id,
                                this.masterSession.RedirAddress, viewModel.Value);
                        }
                    }
                    else
                    {
                        logger.Debug("Unable to set Redirection");
                    }
                    break;
                // Live streams are stopped before disconnecting. The bar is cleared by
                // SessionDisconnected when the session handler raises it, not here.
                case StatusBarItemType.Logout:
                    logger.Info("Logging off from StatusBar");
                    this.videoStreamHandler.StopAndCancelAllLiveStreams();
                    this.sessionHandler.Disconnect();
                    break;
            }
        }
        #endregion
    }
}
