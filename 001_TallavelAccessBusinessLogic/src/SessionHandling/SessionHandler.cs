/*
 * Logs a master account in to an Access server in stages and reports the overall session state
 * through three events. Connect picks a local IPv4 endpoint, creates or updates the master session
 * in the dictionary, and hands its AccessUser to the connection service. When the data connection
 * succeeds, a non-CTI session registers with SIP and loads system subscriptions after registration
 * succeeds, while a CTI master session loads them at once; SessionConnected is raised only when
 * the table subscription service reports an added system subscription. A lost connection schedules
 * a relogon timeout that keeps reconnecting until a connection succeeds and removes it. The shared
 * DisconnectType decides whether a failed connect is reported or kept quiet.
 */
using Tallavel.Access.BusinessLogic.AudioHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.BusinessLogic.Services;
using Tallavel.Access.BusinessLogic.Services.Entities;
using Tallavel.Access.DataPlugin;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.SubscriptionService;
using Tallavel.Access.DataPlugin.Services.TableSubscriptionService;
using Tallavel.Access.Logging;
using Tallavel.Access.SipPlugin;
using Tallavel.Access.SipPlugin.Entities;
using Tallavel.Access.SipPlugin.Services.ConfigService;
using Tallavel.Access.SipPlugin.Services.RegistrationService;
using AudioDevice = Tallavel.Access.SipPlugin.Entities.AudioDevice;
using Tallavel.Access.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace Tallavel.Access.BusinessLogic.SessionHandling
{
    /// <summary>
    /// Every service result reaches this class through the event handlers wired in the constructor,
    /// and each handler finds its session by the Id or SipAccountId in the event args; an id that
    /// is not a dictionary key is logged and the event is dropped.
    /// </summary>
    internal class SessionHandler : ISessionHandler
    {
        /// <summary>
        /// Maximum time for scattering the initial login
        /// </summary>
        private const int MAX_SCATTER_TIME = 5000;

        /// <summary>
        /// Minimum time for scattering the initial login
        /// </summary>
        private const int MIN_SCATTER_TIME = 500;

        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly IBusinessLogicFactory factory;

        private readonly IConnectionService connectionService;

        private readonly IRegistrationService registrationService;

        private readonly IConfigService configService;

        private readonly ISettingsHandler settingsHandler;

        private readonly ISubscriptionService subscriptionService;

        private readonly ITableSubscriptionService tableSubscriptionService;

        /// <summary>
        /// Keyed by ISession.Id, which is also the id the connection service reports back and the
        /// account id given to the SIP account, so both kinds of events map back here; entries are
        /// added in Connect and not removed anywhere in this class.
        /// </summary>
        private readonly ConcurrentDictionary<int, ISession> sessionsDictionary = new ConcurrentDictionary<int, ISession>();

        private readonly ITimeoutService timeoutService;

        private readonly AppCommons appCommons;

        private readonly AutoResetEvent disconnectResetEvent = new AutoResetEvent(false);

        /// <summary>
        /// Guards Dispose(bool) so that a second call releases nothing again.
        /// </summary>
        private bool isDisposed;

        public SessionHandler(
            IBusinessHandlerFactory businessHandlerFactory,
            IBusinessLogicFactory factory,
            IDataServiceFactory dataServiceFactory,
            ISipServiceFactory sipServiceFactory,
            AppCommons appCommons)
        {
            logger.Debug("Creating ISessionHandler instance.");
            this.factory = factory;
            this.appCommons = appCommons;
            // The services are created once per handler; results of connectionService.Connect and
            // registrationService.Connect are only observed through the handlers subscribed below,
            // so the subscriptions must exist before the first Connect.
            settingsHandler = businessHandlerFactory.CreateSettingsHandler();
            connectionService = dataServiceFactory.CreateConnectionService();
            registrationService = sipServiceFactory.CreateRegistrationService();
            configService = sipServiceFactory.CreateConfigService();
            subscriptionService = dataServiceFactory.CreateSubscriptionService();
            tableSubscriptionService = dataServiceFactory.CreateTableSubscriptionService();
            timeoutService = businessHandlerFactory.CreateTimeoutService();

            // core functionality for establishing the app session
            connectionService.ConnectionCancelled += ConnectionService_ConnectionCancelled;
            connectionService.ConnectionFailed += ConnectionService_ConnectionFailed;
            connectionService.ConnectionSuccessful += ConnectionService_ConnectionSuccessful;

            // initialize SIP stack and upper device services afterwards
            this.registrationService.SipRegistrationCancelled += RegistrationService_SipRegistrationCancelled;
            this.registrationService.SipRegistrationFailed += RegistrationService_SipRegistrationFailed;
            this.registrationService.SipRegistrationSuccessful += RegistrationService_SipRegistrationSuccessful;

            // at the very end we load our system subscriptions and wait for the server push events
            tableSubscriptionService.SystemSubscriptionChanged += TableSubscriptionService_SystemSubscriptionChanged;

            // additional timeout feature
            timeoutService.TimeoutReached += TimeoutService_TimeoutReached;
        }

        #region [      P R O P E R T I E S      ]
        /// <summary>
        /// Returns an array copy of the values, so callers can enumerate it while the dictionary
        /// changes.
        /// </summary>
        public IReadOnlyCollection<ISession> AccessSessions => sessionsDictionary.Values.ToArray();

        /// <summary>
        /// Set by the caller and read in HandleSipLogin; while it is null, no volume, processing
        /// flag or audio device is pushed to the config service.
        /// </summary>
        public TelephonySettings TelephonySettings { get; set; }

        /// <summary>
        /// Null when no session in the dictionary is marked as master.
        /// </summary>
        public ISession MasterSession => AccessSessions.FirstOrDefault(s => s.IsMasterSession);

        /// <summary>
        /// Becomes true only in OnSessionConnected and false in OnSessionDisconnected.
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// Shared by the connect, timeout and cancel handlers: ConnectionLost makes
        /// ConnectionFailed stay quiet during automatic relogon, and a successful data connection
        /// sets it back to None.
        /// </summary>
        public DisconnectType DisconnectType { get; private set; }
        #endregion

        #region [      M E T H O D S      ]
        /// <summary>
        /// An empty or null networkId gives a null local endpoint, which is still passed on to the
        /// session.
        /// </summary>
        public void Connect(
            string accountName,
            string password,
            IPAddress server,
            string networkId)
        {
            // getting the IP-address to be sure we have one at hand
            IPEndPoint localEndpoint = GetEndPointFromNicId(networkId);

            // reset disconnect type; a relogon after a lost connection keeps it, so its failures stay quiet
            DisconnectType = DisconnectType.None;

            Connect(accountName, password, server, localEndpoint);
        }

        /// <summary>
        /// Acts only on the master session; its SIP registration is cleared before the data
        /// connection is closed, and the session stays in the dictionary so a later Connect updates
        /// it instead of creating a new one.
        /// </summary>
        public void Disconnect()
        {
            // get master session
            ISession masterSession = sessionsDictionary.Values.FirstOrDefault(s => s.IsMasterSession);
            if (masterSession == null)
            {
                logger.Warn("No primary session found, exiting.");
                return;
            }

            logger.Info("Session '{0}': Disconnecting primary session.", masterSession.Id);

            // clear SIP registration
            if (!masterSession.IsCtiSession)
            {
                logger.Info("Clearing SIP registration.");
                registrationService.Disconnect(masterSession.SipAccount);
            }

            connectionService.Disconnect(masterSession.AccessUser);
        }

        /// <summary>
        /// DisconnectType is set first so that it already reads ClientShutdown when the disconnect
        /// events come back.
        /// </summary>
        public void DisconnectAndShutdown()
        {
            logger.Info("Executing direct application shutdown.");
            DisconnectType = DisconnectType.ClientShutdown;
            Disconnect();
        }

        public void SetSessionCulture(CultureInfo culture)
        {
            // culture must not be null, because its language name is read for the log before the
            // connection service is called.
            logger.Debug("Settings session culture to '{0}'", culture.TwoLetterISOLanguageName);
            connectionService.SetCulture(culture);
        }

        public void SetTelephonyConfig(TelephonyConfig config, bool enable, int startPort = -1, int endPort = -1)
        {
            // Each value switches one processing flag of the SIP config service; a value outside
            // the enum throws ArgumentOutOfRangeException.
            switch (config)
            {
                case TelephonyConfig.EchoCancellation:
                    configService.EnableAec = enable;
                    break;

                case TelephonyConfig.VoiceDetection:
                    configService.EnableVad = enable;
                    break;

                case TelephonyConfig.ComfortNoise:
                    configService.EnableCng = enable;
                    break;

                case TelephonyConfig.AutomaticGain:
                    configService.EnableAgc = enable;
                    break;

                case TelephonyConfig.NoiseSuppression:
                    configService.EnableAns = enable;
                    break;

                case TelephonyConfig.PortRange:
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(config), config, null);
            }
        }
        #endregion

        #region [      I M P L E M E N T A T I O N      ]
        public event EventHandler SessionDataLoading;

        public event EventHandler SessionConnected;

        public event EventHandler<SessionDisconnectedEventArgs> SessionDisconnected;

        protected virtual void OnSessionDataLoading()
        {
            // Copying the delegate to a local keeps the null check and the invoke on the same
            // value if a subscriber is removed in between.
            EventHandler handler = SessionDataLoading;

            logger.Trace("Invoking '{0}' event", nameof(SessionDataLoading));
            handler?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSessionConnected()
        {
            EventHandler handler = SessionConnected;

            // The flag is updated before the event, so handlers already see IsConnected as true.
            IsConnected = true;

            logger.Trace("Invoking '{0}' event", nameof(SessionConnected));
            handler?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSessionDisconnected(SessionDisconnectedEventArgs e)
        {
            EventHandler<SessionDisconnectedEventArgs> handler = SessionDisconnected;

            // Cleared before the event, so handlers already see IsConnected as false.
            IsConnected = false;

            logger.Trace("Invoking '{0}' event", nameof(SessionDisconnected));
            handler?.Invoke(this, e);
        }
        #endregion

        #region [      I D I S P O S A B L E      ]
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected virtual void Dispose(bool dispose)
        {
            if (isDisposed)
            {
                return;
            }
            // The flag is set before anything is released, so a reentrant call returns at the
            // check above.
            isDisposed = true;

            // The false path only marks the instance as disposed and touches no managed service.
            if (!dispose)
            {
                return;
            }
            subscriptionService.Dispose();

            disconnectResetEvent.Close();
            disconnectResetEvent.Dispose();

            tableSubscriptionService.Dispose();
            timeoutService.Dispose();
        }
        #endregion

        #region [      H E L P E R S      ]
        /// <summary>
        /// Returns null for an empty id; otherwise it takes the NIC whose Id matches
        /// case-insensitively, or else the first NIC that is up and not loopback, and returns its
        /// first IPv4 unicast address with port 0. For example, an unknown id on a machine with an
        /// up Ethernet NIC holding an IPv6 and an IPv4 address yields that IPv4 address; no NIC or
        /// no IPv4 address gives null.
        /// </summary>
        private static IPEndPoint GetEndPointFromNicId(string nicId)
        {
            if (string.IsNullOrEmpty(nicId))
            {
                return null;
            }
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            NetworkInterface activeNic = networkInterfaces.FirstOrDefault(ni => ni.Id.Equals(nicId, StringComparison.InvariantCultureIgnoreCase));
            if (activeNic == null)
            {
                activeNic = networkInterfaces.FirstOrDefault(nic =>
                    nic.OperationalStatus.Equals(OperationalStatus.Up) &&
                    !nic.NetworkInterfaceType.Equals(NetworkInterfaceType.Loopback));
            }
            UnicastIPAddressInformation ipInformation = activeNic?.GetIPProperties().UnicastAddresses.FirstOrDefault(ip =>
                    ip.Address.AddressFamily.Equals(AddressFamily.InterNetwork));
            return ipInformation == null ? null : new IPEndPoint(ipInformation.Address, 0);
        }

        /// <summary>
        /// Reuses the master session when one exists and overwrites its credentials in place, so
        /// its Id and SipAccount stay the same for later events and SIP updates; otherwise it
        /// builds a new master AccessUser and session.
        /// </summary>
        private void Connect(
            string accountName,
            string password,
            IPAddress server,
            IPEndPoint localEndpoint)
        {
            // try to find an existing session
            ISession masterSession;
            if (sessionsDictionary.Values.Any(s => s.IsMasterSession))
            {
                masterSession = sessionsDictionary.Values.FirstOrDefault(s => s.IsMasterSession);
                // Covers the case where the master session is gone between the Any check and this
                // lookup.
                if (masterSession == null)
                {
                    // something's wrong!
                    logger.Warn("Primary session disappeared.");
                    return;
                }
                logger.Debug("Session '{0}': Updating master session.", masterSession.Id);

                masterSession.AccessUser.UserName = accountName;
                masterSession.AccessUser.Password = password;
                masterSession.AccessUser.Server = server;
                masterSession.AccessUser.LocalEndPoint = localEndpoint;
            }
            else
            {
                logger.Debug("Creating new master session.");

                AccessUser masterAccount = new AccessUser
                {
                    UserName = accountName,
                    Password = password,
                    Server = server,
                    LocalEndPoint = localEndpoint,
                    IsMaster = true
                };
                // TryAdd returns false on a duplicate Id, in which case the new session is not
                // stored and later events for that Id find the older entry.
                masterSession = factory.CreateSession(masterAccount, true);

                // updating the session dictionary
                sessionsDictionary.TryAdd(masterSession.Id, masterSession);
            }
            logger.Info("Session '{0}': Connecting master session to Access5 server", masterSession.Id);
            logger.Trace("Session '{0}': User '{1}' at server '{2}'", masterSession.Id,
                masterSession.AccessUser.UserName, masterSession.AccessUser.Server);

            // update AppCommons
            appCommons.MasterAccount = masterSession.AccessUser.UserName;

            // let's start
            connectionService.Connect(masterSession.AccessUser);
        }

        /// <summary>
        /// Runs once the data connection for e.Id is up and selects the next login stage by session
        /// kind.
        /// </summary>
        private void ConnectionService_ConnectionSuccessful(object sender, ConnectionEventArgs e)
        {
            // search for a proper entry in the dictionary
            if (!sessionsDictionary.TryGetValue(e.Id, out ISession session))
            {
                logger.Warn("Session '{0}':No IAccess5Session  contained in the internal dictionary.", e.Id);
                return;
            }

            // validate configured application type against device/account type
            if (session.IsMasterSession && !CommandLineOptions.Instance.IgnoreAppLock)
            {
                // A concierge account requires the Concierge application type and any other
                // account requires Superuser; a mismatch closes the connection and reports
                // InvalidDevice. The check is skipped for non-master sessions and when the
                // IgnoreAppLock option is set.
                AppType configuredApplicationType = session.AccessUser.IsConciergeAccount ? AppType.Concierge : AppType.Superuser;
                if (appCommons.ApplicationType != configuredApplicationType)
                {
                    logger.Warn("Invalid device/account combination, disconnecting the application.");
                    connectionService.Disconnect(session.AccessUser);
                    OnSessionDisconnected(SessionDisconnectedEventArgs.Create(SessionDisconnectedReason.InvalidDevice));
                    return;
                }
            }

            // updating app commons
            appCommons.EntityId = session.AccessUser.EntityId;
            // For example, a LateVideoTimeout of 5 becomes 5000.
            appCommons.VideoTrailingTime = session.AccessUser.LateVideoTimeout * 1000; // for some reasons this setting is returned in [sec], but expected in [msec]
            appCommons.AllowSnapshots = session.AccessUser.AllowSnapshots;

            // removing timeout
            timeoutService.Remove(int.MaxValue, ToString());

            // Non-CTI sessions continue with SIP registration and load subscriptions in
            // RegistrationService_SipRegistrationSuccessful; CTI master sessions load them here; a
            // CTI session that is not master stops at this point.
            if (!session.IsCtiSession)
            {
                appCommons.IsCtiViewer = false;
                logger.Info("Session '{0}': Data connection established, starting sip registration", e.Id);
                HandleSipLogin(session);
            }
            else
            {
                logger.Info("Session '{0}': CTI session connected.", e.Id);
                if (session.IsMasterSession)
                {
                    appCommons.IsCtiViewer = true;
                    OnSessionDataLoading();
                    subscriptionService.AddSystemSubscriptions(true);
                    tableSubscriptionService.AddSystemSubscriptions(tableSubscriptionService.AccessUser);
                }
            }
            // Reached only after the application type check, so a successful relogon makes later
            // connection failures reported again.
            DisconnectType = DisconnectType.None;
        }

        private void TableSubscriptionService_SystemSubscriptionChanged(object sender, SystemSubscriptionChangedEventArgs e)
        {
            // Only the Added state completes the login; every other state is ignored.
            if (e.State != SystemSubscriptionState.Added)
            {
                return;
            }
            logger.Info("System subscription added, session is connected and ready.");
            OnSessionConnected();
        }

        private void ConnectionService_ConnectionFailed(object sender, ConnectionFailedEventArgs e)
        {
            if (!sessionsDictionary.TryGetValue(e.Id, out ISession session))
            {
                logger.Warn("Session '{0}':No IAccess5Session  contained in the internal dictionary.", e.Id);
                return;
            }
            logger.Warn("Session '{0}': Failed to establish a data connection to '{1}', because: '{2}'", e.Id,
                session.AccessUser.Server, e.Cause);

            // use DisconnectType
            if (DisconnectType == DisconnectType.ConnectionLost)
            {
                logger.Info("Reconnect to Access server failed.");
                return;
            }

            // IncorrectCredentials and InvalidDevice keep their own reasons; every other cause is
            // reported as ServerNotFound.
            switch (e.Cause)
            {
                case ConnectionFailedCause.IncorrectCredentials:
                    OnSessionDisconnected(SessionDisconnectedEventArgs.Create(SessionDisconnectedReason.CredentialsInvalid));
                    break;

                case ConnectionFailedCause.InvalidDevice:
                    OnSessionDisconnected(SessionDisconnectedEventArgs.Create(SessionDisconnectedReason.InvalidDevice));
                    break;

                default:
                    OnSessionDisconnected(SessionDisconnectedEventArgs.Create(SessionDisconnectedReason.ServerNotFound));
                    break;
            }
        }

        /// <summary>
        /// Calls the private Connect, which does not reset DisconnectType, so a failed retry stays
        /// quiet. It then schedules a plain 30000 ms retry even when no master session exists; the
        /// chain ends only when a successful connection removes the item. For example, a loss with
        /// 2000 ms scatter gives a first retry after 32000 ms and then retries 30000 ms apart.
        /// </summary>
        private void TimeoutService_TimeoutReached(object sender, TimeoutReachedEventArgs e)
        {
            if (e.ItemType != TimeoutItemType.SystemReLogOn)
            {
                return;
            }
            logger.Debug("ReLogOnTimeout reached, trying to reconnect to server.");
            ISession masterSession = sessionsDictionary.Values.FirstOrDefault(s => s.IsMasterSession);
            if (masterSession != null)
            {
                AccessUser userData = masterSession.AccessUser;
                Connect(userData.UserName, userData.Password, userData.Server, userData.LocalEndPoint);
            }
            AddReLogOnTimeout();
        }

        /// <summary>
        /// A lost connection and a duplicate session both unregister the SIP account whose Id
        /// equals the session Id; only a lost connection schedules an automatic relogon.
        /// </summary>
        private void ConnectionService_ConnectionCancelled(object sender, ConnectionCancelledEventArgs e)
        {
            if (!sessionsDictionary.TryGetValue(e.Id, out ISession session))
            {
                logger.Warn("Session '{0}':No IAccess5Session  contained in the internal dictionary.", e.Id);
                return;
            }

            if (e.Cause == ConnectionCancelledCause.ConnectionLost)
            {
                logger.Warn("-------------                   -------------");
                logger.Warn("Connection to Access server with id '{0}' lost.", e.Id);
                logger.Warn("-------------                   -------------");

                // disconnect SIP stack
                SipAccount sipAccount = registrationService.CurrentSipUsers.FirstOrDefault(su => su.Id.Equals(e.Id));
                if (sipAccount != null && sipAccount.IsConnected)
                {
                    logger.Debug("Disconnection SIP stack after loosing server connection.");
                    registrationService.Disconnect(sipAccount);
                }

                // do auto relogon
                AddReLogOnTimeout(true);
                // Set before the event is raised, so handlers and later ConnectionFailed events
                // see ConnectionLost.
                DisconnectType = DisconnectType.ConnectionLost;

                OnSessionDisconnected(SessionDisconnectedEventArgs.Create(SessionDisconnectedReason.ServerShutDown));
            }
            else if (e.Cause == ConnectionCancelledCause.DuplicateSession)
            {
                logger.Warn("-------------               -------------");
                logger.Warn("Duplicate session for id '{0}' detected.", e.Id);
                logger.Warn("-------------               -------------");

                // disconnect SIP stack
                SipAccount sipAccount = registrationService.CurrentSipUsers.FirstOrDefault(su => su.Id.Equals(e.Id));
                if (sipAccount != null && sipAccount.IsConnected)
                {
                    logger.Debug("Disconnection SIP stack after loosing server connection.");
                    registrationService.Disconnect(sipAccount);
                }

                // No relogon timeout is added here, so the client stays disconnected.
                DisconnectType = DisconnectType.DuplicateSession;

                OnSessionDisconnected(SessionDisconnectedEventArgs.Create(SessionDisconnectedReason.DuplicateSession));
            }
            else
            {
                // Every other cancel cause is reported as a client shutdown.
                logger.Debug("Client will shut down now");
                OnSessionDisconnected(SessionDisconnectedEventArgs.Create(SessionDisconnectedReason.ClientShutDown));
            }
        }

        /// <summary>
        /// The waiting time is in milliseconds; Random.Next excludes its upper bound, so the
        /// scatter adds 500 to 4999 ms. For example, a draw of 1234 gives 31234 ms, and without
        /// scatter it is always 30000 ms.
        /// </summary>
        private void AddReLogOnTimeout(bool addScatterTime = false)
        {
            int waitingTime = 30000;

            // max waitime is MAX_SCATTER_TIME + 30000
            if (addScatterTime)
            {
                waitingTime = new Random().Next(MIN_SCATTER_TIME, MAX_SCATTER_TIME) + waitingTime;
            }

            logger.Debug("Adding ReLogOnTimeout '{0}' to service.", waitingTime);
            timeoutService.AddItem(int.MaxValue, ToString(), null, timeout: waitingTime,
                itemType: TimeoutItemType.SystemReLogOn);
        }

        /// <summary>
        /// Builds or updates the SIP account with the session Id as account id, which lets
        /// registration events find the session in the dictionary, and uses the same password as
        /// the data login.
        /// </summary>
        private void HandleSipLogin(ISession session)
        {
            logger.Info("Beginning SIP registration for id '{0}'", session.Id);

            // initialize new SIP account
            if (session.SipAccount == null)
            {
                logger.Debug("Creating new SIP account.");
                session.SipAccount = SipAccountFactory.Create()
                    .WithAccountId(session.Id)
                    .WithAuthenticationName(session.AccessUser.SipAccount)
                    .WithPassword(session.AccessUser.Password)
                    .AtServer(session.AccessUser.Server)
                    .WithDisplayName(session.AccessUser.DisplayName)
                    .Execute();
            }
            else
            {
                logger.Debug("Updating existing SIP account.");
                session.SipAccount = SipAccountFactory.Update(session.SipAccount)
                    .WithAccountId(session.Id)
                    .WithAuthenticationName(session.AccessUser.SipAccount)
                    .WithPassword(session.AccessUser.Password)
                    .AtServer(session.AccessUser.Server)
                    .WithDisplayName(session.AccessUser.DisplayName)
                    .Execute();
            }

            // checking validity of telephony devices
            settingsHandler.GetTelephonyDevice(true, out TelephonyDevice telephonyInput);
            settingsHandler.GetTelephonyDevice(false, out TelephonyDevice telephonyOutput);
            // A real device needs both an input and an output device; a single missing one
            // switches both directions to virtual devices.
            bool bothDevicesValid = telephonyInput != null && telephonyOutput != null;

            // setting up virtual audio devices
            if (!settingsHandler.TelephonySettings.EnableTelephonyDevices || !bothDevicesValid)
            {
                session.SipAccount = SipAccountFactory.Update(session.SipAccount).UsingVirtualAudioDevices().Execute();
            }

            // platform agnostic part
            if (TelephonySettings != null)
            {
                // The volume values are cast to byte, so they are expected to fit 0 to 255.
                configService.CaptureVolume = (byte)TelephonySettings.CaptureVolume;
                configService.RenderVolume = (byte)TelephonySettings.RenderVolume;
                configService.EnableAec = TelephonySettings.EnableEchoCancellation;
                configService.EnableAgc = TelephonySettings.EnableAutomaticGain;
                configService.EnableAns = TelephonySettings.EnableNoiseSuppression;
                configService.EnableCng = TelephonySettings.EnableComfortNoise;
                configService.EnableVad = TelephonySettings.EnableVoiceDetection;

                if (TelephonySettings.EnableTelephonyDevices && bothDevicesValid)
                {
                    configService.SelectedCaptureDevice = new AudioDevice
                    {
                        Id = telephonyInput.Id,
                        Name = telephonyInput.Name,
                        Direction = DirectionType.Input
                    };
                    configService.SelectedRenderDevice = new AudioDevice
                    {
                        Id = telephonyOutput.Id,
                        Name = telephonyOutput.Name,
                        Direction = DirectionType.Output
                    };
                }
            }

            // start registration
            registrationService.Connect(session.SipAccount);
        }

        /// <summary>
        /// Starts the same subscription loading as the CTI master branch, but for any session found
        /// by its SIP account id; SessionConnected follows when the table subscription service
        /// reports the added system subscription.
        /// </summary>
        private void RegistrationService_SipRegistrationSuccessful(object sender, SipRegistrationResultEventArgs e)
        {
            if (!sessionsDictionary.TryGetValue(e.SipAccountId, out ISession session))
            {
                logger.Warn("Session '{0}': No IAccess5Session  contained in the internal dictionary.", e.SipAccountId);
                return;
            }
            logger.Info("Session '{0}': SIP registration complete.", e.SipAccountId);

            OnSessionDataLoading();

            subscriptionService.AddSystemSubscriptions(true);
            tableSubscriptionService.AddSystemSubscriptions(tableSubscriptionService.AccessUser);
        }

        private void RegistrationService_SipRegistrationFailed(object sender, SipRegistrationChangedEventArgs e)
        {
            if (!sessionsDictionary.TryGetValue(e.SipAccountId, out ISession session))
            {
                logger.Warn("Session '{0}': No IAccess5Session  contained in the internal dictionary.", e.SipAccountId);
                return;
            }

            // A failed SIP registration closes the data connection of a non-CTI session; the
            // connection service then reports the outcome through its own events.
            if (!session.IsCtiSession)
            {
                // close data connection if SIP registration failed.
                logger.Warn("Session '{0}': SIP registration failed ('{1}'), closing data connection.", e.SipAccountId,
                    e.Reason);
                connectionService.Disconnect(session.AccessUser);
            }
        }

        /// <summary>
        /// Only logs, so the data connection and DisconnectType are left as they are.
        /// </summary>
        private void RegistrationService_SipRegistrationCancelled(object sender, SipRegistrationResultEventArgs e)
        {
            if (!sessionsDictionary.TryGetValue(e.SipAccountId, out ISession session))
            {
                logger.Warn("Session '{0}': No IAccess5Session  contained in the internal dictionary.", e.SipAccountId);
                return;
            }
            logger.Info("Session '{0}': SIP session disconnected.", e.SipAccountId);
        }
        #endregion
    }
}
