/*
 * Runs the sign-in and sign-out of an access client session as a Stateless state machine. Connect
 * stores the user's credentials and starts a WebSocket login. From then on, each step is driven by
 * an event from the connection service, the SIP registration service or the jingle player, or by a
 * handler's initialization-completed message, and each event fires a trigger whose entry action
 * starts the next step. Four flags record why a session is ending; the Disconnected entry reads
 * them to pick the reason it reports, then clears them. A ManualResetEvent lets the sign-out paths
 * wait a bounded time for the log-off jingle before the session is reported closed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using JetBrains.Annotations;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.DomainLogic.Services;
using Tallavel.Access.DomainLogic.Services.JinglePlaybackService;
using Tallavel.Access.DomainLogic.Services.SubscriptionTracking;
using Tallavel.Access.WebSocketModule;
using Tallavel.Access.WebSocketModule.Services.Common;
using Tallavel.Access.WebSocketModule.Services.ConnectionService;
using Tallavel.Basics.Extensions;
using Tallavel.SIP.Client;
using Tallavel.SIP.Client.Services.CallHandling;
using Tallavel.SIP.Client.Services.Registration;
using Stateless;

namespace Tallavel.Access.DomainLogic.Handler.SessionHandler
{
    /// <summary>
    /// Keeps one session state machine per instance and publishes its progress through
    /// AccessSessionStateChanged. The published state lives in SharedData, so other components can
    /// read it.
    /// </summary>
    internal class AccessSessionHandlerImplementation : BaseHandler, IAccessSessionHandler
    {
        #region private members

        /// <summary>
        /// Upper bound in seconds for waiting on logOffResetEvent_ during sign-out. A jingle that
        /// never reports completion therefore delays the final Disconnected report by at most 6
        /// seconds.
        /// </summary>
        private const int LOGOFF_RESET_EVENT_WAIT_IN_SECONDS = 6;

        /// <summary>
        /// Set on entry to AwaitingJinglePlaybackCompleted through the DuplicateSession trigger.
        /// AwaitingWebSocketDisconnect reads it to skip the WebSocket close call. It takes first
        /// priority when Disconnected picks its reason, and every entry to Disconnected clears it.
        /// </summary>
        private bool duplicateSessionDetected_;
        /// <summary>
        /// Set when ServerConnectionLost leads into AwaitingJinglePlaybackCompleted or
        /// AwaitingWebSocketDisconnect. It makes the disconnect step skip TryDisconnect and report
        /// ConnectionLost, unless a duplicate session was also detected.
        /// </summary>
        private bool connectionLossDetected_;
        /// <summary>
        /// Set by RegistrationFailed before the failure trigger fires, so the entry actions that
        /// follow already see it. It makes AwaitingSipStackDisconnect skip deregistration and makes
        /// Disconnected report InvalidCredentials.
        /// </summary>
        private bool invalidSipCredentialsDetected_;
        /// <summary>
        /// Set when the WebSocketConnected entry rejects the account type for this application. If
        /// no other flag is set, Disconnected reports InvalidDevice.
        /// </summary>
        private bool invalidDeviceDetected_;

        /// <summary>
        /// Starts unsignalled. It is Reset just before each jingle starts and Set by
        /// JinglePlaybackFinished. The sign-out waits on it with a timeout, and only when jingles
        /// are enabled, so with jingles off nothing blocks on it.
        /// </summary>
        private readonly ManualResetEvent logOffResetEvent_ = new ManualResetEvent(false);
        /// <summary>
        /// Starts in Disconnected. Transitions and entry actions are configured once, from the
        /// constructor, in InitStateMachine.
        /// </summary>
        private readonly StateMachine<SessionStateMachineState, SessionStateMachineTrigger> sessionStateMachine_ = new StateMachine<SessionStateMachineState, SessionStateMachineTrigger>( SessionStateMachineState.Disconnected );
        /// <summary>
        /// Holds the user's credentials, server address and TLS choice from Connect until the login
        /// steps use them. It is cleared right after the SIP register request, or after a client
        /// that needs no SIP session skips registration.
        /// </summary>
        private readonly LogOnDataContainer logOnDataContainer_ = new LogOnDataContainer();
        private readonly IWebSocketUserAgent webSocketUserAgent_;
        private readonly IConnectionService connectionService_;
        private readonly ISubscriptionTrackingService subscriptionTrackingService_;
        private readonly ISystemJinglePlaybackService systemJinglePlaybackService_;
        private readonly IRegistrationService registrationService_;
        /// <summary>
        /// Used here to end or reject the open calls before SIP deregistration.
        /// </summary>
        private readonly ITelephonyService sipTelephonyService_;
        private readonly DomainLogicHelper businessLogicHelper_;
        private readonly IMessageManager messageManager_;

        #endregion

        #region constructors and destructors

        /// <summary>
        /// Every subscription set up here ends in Fire, so the services and the message manager
        /// drive all transitions after Connect. InitStateMachine runs last, after the fields are
        /// assigned.
        /// </summary>
        public AccessSessionHandlerImplementation( ILogger logger,
                                                   IBusinessLogicServiceFactory businessLogicServiceFactory,
                                                   IWebSocketUserAgent webSocketUserAgent,
                                                   ISipUserAgent sipUserAgent,
                                                   DomainLogicHelper businessLogicHelper,
                                                   Dispatcher dispatcher,
                                                   SessionData sessionData,
                                                   SharedData sharedData,
                                                   AppCommons appCommons,
                                                   IMessageManager messageManager) : base( logger, dispatcher, sessionData, sharedData, appCommons )
        {
            webSocketUserAgent_ = webSocketUserAgent;
            // The WebSocket connection service comes from the WebSocket user agent. Registration
            // and telephony come from the SIP user agent.
            connectionService_ = webSocketUserAgent.ConnectionServiceService;
            subscriptionTrackingService_ = businessLogicServiceFactory.CreateSubscriptionTrackingService();
            systemJinglePlaybackService_ = businessLogicServiceFactory.CreateSystemJinglePlaybackService();
            registrationService_ = sipUserAgent.RegistrationService;
            sipTelephonyService_ = sipUserAgent.TelephonyService;
            businessLogicHelper_ = businessLogicHelper;
            messageManager_ = messageManager;

            // Connection state changes decide whether a connect succeeded or failed, whether a
            // disconnect finished, and whether the connection was lost or a duplicate session
            // appeared.
            connectionService_.ConnectionStateChanged += ConnectionService_ConnectionStateChanged;

            // The three registration events map one-to-one to the SIP established, failed and
            // disconnection-completed triggers.
            registrationService_.RegistrationFailed += RegistrationService_RegistrationFailed;
            registrationService_.RegistrationSuccessful += RegistrationService_RegistrationSuccessful;
            registrationService_.RegistrationRemoved += RegistrationService_RegistrationRemoved;

            systemJinglePlaybackService_.JinglePlaybackFinished += SystemJinglePlaybackService__JinglePlaybackFinished;

            // Pairs with RequestHandlerInitialization. Each handler the chain asks to initialize
            // answers with this message, which advances the machine by one state.
            messageManager_.Subscribe<DomainLogicHandlerInitializationCompletedMessage>(this, DomainLogicHandlerInitializationCompletedMessageReceived);
            
            InitStateMachine();
        }

        #endregion

        #region public events

        /// <summary>
        /// Raised by OnAccessSessionStateChanged only when the published SessionState actually
        /// changes.
        /// </summary>
        public event EventHandler<AccessSessionStateChangedEventArgs> AccessSessionStateChanged;
        /// <summary>
        /// Raised on entry to AwaitingCallFieldSubscription, that is, once server registration is
        /// done or skipped. This happens before the handler chain runs, not when the session
        /// reaches Connected.
        /// </summary>
        public event EventHandler ConnectionEstablished;

        #endregion

        #region public properties

        public override string DisplayName => "IAccessSessionHandler";

        /// <summary>
        /// The setter writes SharedData directly and raises no event. Setting State through
        /// OnAccessSessionStateChanged is what notifies listeners.
        /// </summary>
        public SessionState State
        {
            get => SharedData.SessionState;
            set => SharedData.SessionState = value;
        }

        #endregion

        #region public methods

        /// <summary>
        /// WebSocketConnectionRequested is permitted only in Disconnected. If Connect is called
        /// during a session, the stored credentials are still overwritten and subscription tracking
        /// is still initialized, but Fire only logs a warning and no new login starts.
        /// </summary>
        public void Connect(string authenticationName, string password, System.Net.IPAddress serverAddress)
        {
            logOnDataContainer_.AuthId = authenticationName;
            logOnDataContainer_.Password = password;
            logOnDataContainer_.Server = serverAddress;

            // Command line switch can force insecure connection.
            if ( AppCommons.CommandLine.DisableSecureCommunication )
            {
                // Once UseTls is false, SIP registration uses port 5060 and UDP instead of 5061
                // and TLS.
                logOnDataContainer_.UseTls = false;
            }   

            // If no local address is found for the server, SessionData.ClientIpAddress keeps
            // whatever value it had.
            if ( businessLogicHelper_.TryGetLocalIpAddress( serverAddress, out var localAddress ) )
            {
                SessionData.ClientIpAddress = localAddress;
            }
            
            subscriptionTrackingService_.Initialize();
            // The AwaitingWebSocketConnected entry action runs inside this call, so TryConnect is
            // issued on the caller's thread before Connect returns.
            Fire( SessionStateMachineTrigger.WebSocketConnectionRequested );
        }

        /// <summary>
        /// Only Connected permits DisconnectRequested. From there the path is: log-off jingle, then
        /// SIP deregister, then WebSocket close, then Disconnected.
        /// </summary>
        public void Disconnect()
        {
            Logger.Info("The user is requesting a disconnect from the system.");
            Fire( SessionStateMachineTrigger.DisconnectRequested );
        }

        public void SetSessionCulture(CultureInfo culture)
        {
            connectionService_.SetLanguage(culture);
        }

        /// <summary>
        /// A trigger the current state does not permit is logged as a warning instead of throwing.
        /// An exception from an entry action is written to the console and rethrown to the caller.
        /// Entry actions themselves call Fire, so one external call can pass through several states
        /// before it returns.
        /// </summary>
        public void Fire([NotNull] SessionStateMachineTrigger trigger)
        {
            try
            {
                if (sessionStateMachine_.CanFire(trigger))
                {
                    if (sessionStateMachine_.PermittedTriggers.Contains(trigger))
                    {
                        Logger.Info("Firing trigger [{0}] in state [{1}]", trigger, sessionStateMachine_.State);
                        sessionStateMachine_.Fire(trigger);
                    }
                }
                else
                {
                    Logger.Warn("Unable to fire trigger [{0}] in current state [{1}]", trigger, sessionStateMachine_.State);
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                throw;
            }
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Events that repeat the current state are dropped even when the reason differs. For
        /// example, after a failed SIP registration the Disconnected entry publishes Disconnected
        /// with InvalidCredentials. The later Disconnected with UserDisconnect from the connection
        /// handler then only produces this debug log.
        /// </summary>
        protected virtual void OnAccessSessionStateChanged(AccessSessionStateChangedEventArgs e)
        {
            // skip event dispatching if state of ACS has not changed
            if (State == e.State)
            {
                Logger.Debug("Session already in state [{0}], reason given [{1}]", e.State, e.Reason);
                return;
            }

            // State is stored before listeners are invoked, so a handler reading State sees the
            // new value.
            State = e.State;
            AccessSessionStateChanged?.Invoke(this, e);
        }

        protected virtual void OnConnectionEstablished()
        {
            ConnectionEstablished?.Invoke( this, EventArgs.Empty );
        }

        #endregion

        #region private methods

        /// <summary>
        /// Fires on a thread-pool task after a 10 ms sleep, so the calling entry action can finish
        /// its transition before the next trigger is processed. The same permission checks and
        /// logging as in Fire apply. Nothing awaits the task, so the caller continues at once.
        /// </summary>
        private void FireDelayed([NotNull] SessionStateMachineTrigger trigger)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Thread.Sleep(10);

                    if (sessionStateMachine_.CanFire(trigger))
                    {
                        if (sessionStateMachine_.PermittedTriggers.Contains(trigger))
                        {
                            Logger.Info("Firing trigger [{0}] in state [{1}]", trigger, sessionStateMachine_.State);
                            sessionStateMachine_.Fire(trigger);
                        }
                    }
                    else
                    {
                        Logger.Warn("Unable to fire trigger [{0}] in current state [{1}]", trigger, sessionStateMachine_.State);
                    }
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception);
                    throw;
                }
            });
        }

        /// <summary>
        /// Login path: Disconnected, AwaitingWebSocketConnected, WebSocketConnected, then
        /// AwaitingSipStackConnected unless no SIP session is required, then the handler chain,
        /// then Connected. Sign-out path: AwaitingJinglePlaybackCompleted,
        /// AwaitingSipStackDisconnect, AwaitingWebSocketDisconnect, Disconnected. Failures during
        /// the WebSocket connect, SIP registration or the device check skip the jingle and SIP
        /// steps.
        /// </summary>
        private void InitStateMachine()
        {
            Logger.Debug( "Configuring session state machine." );

            // state: Disconnected
            // current ASC is not authenticated and not connected to VIP
            sessionStateMachine_
                .Configure( SessionStateMachineState.Disconnected )
                .OnEntry( transition =>
                          {
                              // A reason is published here only when Disconnected is reached
                              // through a completed WebSocket disconnect. A failed connect is
                              // reported by ConnectionService_ConnectionStateChanged after its
                              // Fire returns. When no flag is set, this entry publishes nothing.
                              if ( transition.Trigger == SessionStateMachineTrigger.WebSocketDisconnectCompleted )
                              {
                                  // The checks run in priority order, and only the first flag that
                                  // is set is reported. For example, with both
                                  // duplicateSessionDetected_ and connectionLossDetected_ true,
                                  // the reason is DuplicateSession.
                                  if (duplicateSessionDetected_)
                                  {
                                      OnAccessSessionStateChanged( AccessSessionStateChangedEventArgs.Create( SessionState.Disconnected, SessionStateChangeReason.DuplicateSession ) );
                                  }
                                  else if (connectionLossDetected_)
                                  {
                                      OnAccessSessionStateChanged( AccessSessionStateChangedEventArgs.Create( SessionState.Disconnected, SessionStateChangeReason.ConnectionLost ) );
                                  }
                                  else if ( invalidSipCredentialsDetected_ )
                                  {
                                      Logger.Info( "WebSocket connection failed." );
                                      OnAccessSessionStateChanged( AccessSessionStateChangedEventArgs.Create( SessionState.Disconnected, SessionStateChangeReason.InvalidCredentials ) );
                                  }
                                  else if ( invalidDeviceDetected_ )
                                  {
                                      OnAccessSessionStateChanged( AccessSessionStateChangedEventArgs.Create( SessionState.Disconnected, SessionStateChangeReason.InvalidDevice ) );
                                  }
                              }
                              // All four flags are cleared on every entry, whatever the trigger,
                              // so the next Connect starts without stale reasons.
                              connectionLossDetected_ = false;
                              duplicateSessionDetected_ = false;
                              invalidSipCredentialsDetected_ = false;
                              invalidDeviceDetected_ = false;
                          } )
                .Permit( SessionStateMachineTrigger.WebSocketConnectionRequested, SessionStateMachineState.AwaitingWebSocketConnected );

            // state: AwaitingWebSocketConnection
            sessionStateMachine_
                .Configure( SessionStateMachineState.AwaitingWebSocketConnected )
                .OnEntry( () =>
                          {
                              Logger.Debug( "WebSocket connected, trying to connect [{0}]", logOnDataContainer_.AuthId );
                              // Connecting is published before TryConnect is issued. The outcome
                              // comes back through ConnectionStateChanged: Authentication means
                              // established, Disconnected means failed.
                              OnAccessSessionStateChanged( AccessSessionStateChangedEventArgs.Create( SessionState.Connecting, SessionStateChangeReason.UserConnect ) );
                              connectionService_.TryConnect(logOnDataContainer_.AuthId, logOnDataContainer_.Password, logOnDataContainer_.Server, logOnDataContainer_.UseTls );
                          } )
                .Permit( SessionStateMachineTrigger.WebSocketConnectionFailed, SessionStateMachineState.Disconnected )
                .Permit( SessionStateMachineTrigger.WebSocketConnectionEstablished, SessionStateMachineState.WebSocketConnected );

            // state: WebSocketConnected
            // determine is a SIP register is required
            sessionStateMachine_
                .Configure( SessionStateMachineState.WebSocketConnected )
                .OnEntry( () =>
                          {
                              // Unless the IgnoreAppLock switch is set, the ASC application
                              // refuses an account whose client type is the smart home tablet
                              // starter.
                              if ( !AppCommons.CommandLine.IgnoreAppLock )
                              {
                                  if ( AppCommons.AppType == AppType.Asc && connectionService_.ClientInfo.ClientType == AccessClientType.AccessSmartHomeTabletStarter)
                                  {
                                      Logger.Warn("Attempting to use the ASC with an ASHT account, forbidden!");
                                      invalidDeviceDetected_ = true;
                                      // WebSocketInvalidDevice leads to
                                      // AwaitingWebSocketDisconnect, which closes the socket. The
                                      // return skips the SessionData update and the SIP decision.
                                      Fire( SessionStateMachineTrigger.WebSocketInvalidDevice );
                                      return;
                                  }
                              }
                              else
                              {
                                  Logger.Info("Application lock is ignored");
                              }
                              
                              // The session data takes the server-supplied client info before any
                              // registration or handler initialization uses it.
                              SessionData.Update( connectionService_.ClientInfo ); 

                              // A CTI client needs no SIP session and goes straight to the handler
                              // chain. For any other client, SIP registration comes first.
                              if ( connectionService_.ClientInfo.IsCtiClient )
                              {
                                  Logger.Info( "WebSocket connected => No SIP session required, skipping SIP register." );
                                  Fire( SessionStateMachineTrigger.NoSipStackConnectionRequired );
                                  // Runs after the chain started by the Fire above. No later step
                                  // reads the credentials on this path.
                                  logOnDataContainer_.Clear();
                              }
                              else
                              {
                                  Logger.Info( "WebSocket connected => SIP session required, starting SIP register." );
                                  Fire( SessionStateMachineTrigger.SipStackConnectionRequested );
                              }
                          } )
                .Permit( SessionStateMachineTrigger.SipStackConnectionRequested, SessionStateMachineState.AwaitingSipStackConnected )
                .Permit( SessionStateMachineTrigger.NoSipStackConnectionRequired, SessionStateMachineState.AwaitingCallFieldSubscription )
                .Permit( SessionStateMachineTrigger.WebSocketInvalidDevice, SessionStateMachineState.AwaitingWebSocketDisconnect)
                .Permit( SessionStateMachineTrigger.ServerConnectionLost, SessionStateMachineState.AwaitingWebSocketDisconnect );

            // state: AwaitingSipStackConnection
            sessionStateMachine_
                .Configure( SessionStateMachineState.AwaitingSipStackConnected )
                .OnEntry( () =>
                          {
                              Logger.Info( "Trying for SIP register" );

                              // The SIP account and password come from the client info the server
                              // returned, not from the credentials the user entered.
                              var clientInfo = connectionService_.ClientInfo;

                              // The port follows the TLS choice. For example, with UseTls false
                              // the domain is the server address on port 5060 over UDP; with
                              // UseTls true it is port 5061 over TLS.
                              var registrationData = new RegistrationData
                                                     {
                                                         AuthId = clientInfo.SipAccount,
                                                         Password = clientInfo.GetSipPassword().ToSecureString(),
                                                         Domain = new System.Net.IPEndPoint(clientInfo.ServerAddress, logOnDataContainer_.UseTls ? 5061 : 5060),
                                                         UseSimulatedDevices = SessionData.DisableCommunicationDevices,
                                                         LogFolder = AppCommons.SipStackLogFolder,
                                                         LogLevel = AppCommons.SipLogLevel,
                                                         TransportType = logOnDataContainer_.UseTls ? TransportType.Tls : TransportType.Udp
                                                     };

                              // Command line switch can force insecure connection.
                              if ( AppCommons.CommandLine.DisableSecureCommunication )
                              {
                                  registrationData.TransportType = TransportType.Udp;
                              }

                              // Capture and render device indices are only filled in when real
                              // communication devices are used. With simulated devices they are
                              // left unset.
                              if (!SessionData.DisableCommunicationDevices)
                              {
                                  registrationData.CaptureDeviceId = SessionData.CommunicationCaptureDeviceIndex;
                                  registrationData.RenderDeviceId = SessionData.CommunicationRenderDeviceIndex;
                              }
                              
                              // The result arrives asynchronously: RegistrationSuccessful fires
                              // SipStackConnectionEstablished, and RegistrationFailed fires
                              // SipStackConnectionFailed.
                              registrationService_.Register( registrationData );
                              
                              // The user's password is dropped as soon as the register request is
                              // made. A SIP failure in this state goes straight to
                              // AwaitingWebSocketDisconnect, skipping the jingle and
                              // deregistration.
                              logOnDataContainer_.Clear();
                          } )
                .Permit( SessionStateMachineTrigger.SipStackConnectionFailed, SessionStateMachineState.AwaitingWebSocketDisconnect )
                .Permit( SessionStateMachineTrigger.SipStackConnectionEstablished, SessionStateMachineState.AwaitingCallFieldSubscription )
                .Permit( SessionStateMachineTrigger.ServerConnectionLost, SessionStateMachineState.AwaitingJinglePlaybackCompleted );

            // state: AwaitingCallFieldSubscription
            sessionStateMachine_
                .Configure( SessionStateMachineState.AwaitingCallFieldSubscription )
                .OnEntry( () =>
                          {
                              Logger.Info("Server registration completed, adding system subscriptions");

                              // The log-on jingle resets the event so that a later wait blocks
                              // until this or a following jingle reports completion.
                              if ( SharedData.AudioSettings.EnableJingles )
                              {
                                  logOffResetEvent_.Reset();
                                  systemJinglePlaybackService_.PlaybackJingle( AvailableJingle.LogOn );
                              }

                              // Listeners learn the connection is up before any handler has
                              // initialized.
                              OnConnectionEstablished();
                              // This is the first link of a fixed chain. Each Awaiting* state
                              // requests one handler, and that handler's completion message fires
                              // the trigger for the next state. The order is: call, camera, vCard,
                              // call detail record, voice mail, image memory, automation, call
                              // rerouting, door function, away function, then Connected. Only
                              // Connected permits a disconnect request, so one made during this
                              // chain is logged and ignored.
                              RequestHandlerInitialization( InitializedHandler.CallHandler );
                          } )
                .Permit( SessionStateMachineTrigger.CallFieldSubscriptionCompleted, SessionStateMachineState.AwaitingCameraListSubscription )
                .Permit( SessionStateMachineTrigger.ServerConnectionLost, SessionStateMachineState.AwaitingJinglePlaybackCompleted );

            // state: AwaitingEntranceCameraListSubscription
            sessionStateMachine_
                .Configure( SessionStateMachineState.AwaitingCameraListSubscription )
                .OnEntry( () => RequestHandlerInitialization( InitializedHandler.CameraHandler ) )
                .Permit( SessionStateMachineTrigger.CameraListSubscriptionCompleted, SessionStateMachineState.AwaitingVCardListSubscription )
                .Permit( SessionStateMachineTrigger.ServerConnectionLost, SessionStateMachineState.AwaitingJinglePlaybackCompleted );

            // state: AwaitingVisitorCardListSubscription
            sessionStateMachine_
                .Configure( SessionStateMachineState.AwaitingVCardListSubscription )
                .OnEntry( () => RequestHandlerInitialization( InitializedHandler.VCardHandler ) )
                .Permit( SessionStateMachineTrigger.VCardListSubscriptionCompleted, SessionStateMachineState.AwaitingCallDetailRecordListSubscription )
                .Permit( SessionStateMachineTrigger.ServerConnectionLost, SessionStateMachineState.AwaitingJinglePlaybackCompleted );

            // state: AwaitingCallDetailRecordListSubscription
            sessionStateMachine_
                .Configure( SessionStateMachineState.AwaitingCallDetailRecordListSubscription )
                .OnEntry( () => RequestHandlerInitialization( InitializedHandler.CallDetailRecordHandler ) )
                .Permit( SessionStateMachineTrigger.CallDetailRecordSubscriptionCompleted, SessionStateMachineState.AwaitingVoiceMailListSubscription )
                .Permit( SessionStateMachineTrigger.ServerConnectionLost, SessionStateMachineState.AwaitingJinglePlaybackCompleted );

            // state: AwaitingVoiceMailListSubscription
            sessionStateMachine_
                .Configure( SessionStateMachineState.AwaitingVoiceMailListSubscription )
                .OnEntry( () => RequestHandlerInitialization( InitializedHandler.VoiceMailRecordHandler ) )
                .Permit( SessionStateMachineTrigger.VoiceMailRecordSubscriptionCompleted, SessionStateMachineState.AwaitingImageMemoryRecordList)
                .Permit( SessionStateMachineTrigger.ServerConnectionLost, SessionStateMachineState.AwaitingJinglePlaybackCompleted );
            
            // state: AwaitingImageMemoryRecordList
            sessionStateMachine_
                .Configure( SessionStateMachineState.AwaitingImageMemoryRecordList )
                .OnEntry( () => RequestHandlerInitialization( InitializedHandler.ImageMemoryHandler ) )
                .Permit( SessionStateMachineTrigger.ImageMemoryRecordListLoaded, SessionStateMachineState.AwaitingAutomationStatePointList)
                .Permit( SessionStateMachineTrigger.ServerConnectionLost, SessionStateMachineState.AwaitingJinglePlaybackCompleted );
            
            // state : AwaitingAutomationStatePointList
            sessionStateMachine_
                .Configure( SessionStateMachineState.AwaitingAutomationStatePointList )
                .OnEntry( () => RequestHandlerInitialization( InitializedHandler.AutomationHandler ) )
                .Permit( SessionStateMachineTrigger.AutomationStatePointListLoaded, SessionStateMachineState.AwaitingRedirectionStatePointList )
                .Permit( SessionStateMachineTrigger.ServerConnectionLost, SessionStateMachineState.AwaitingJinglePlaybackCompleted );

            // state : AwaitingRedirectionStatePointList
            sessionStateMachine_
                .Configure( SessionStateMachineState.AwaitingRedirectionStatePointList )
                .OnEntry( () => RequestHandlerInitialization( InitializedHandler.CallReroutingHandler ) )
                .Permit( SessionStateMachineTrigger.RedirectionStatePointListLoaded, SessionStateMachineState.AwaitingDoorFunctionStatePointList )
                .Permit( SessionStateMachineTrigger.ServerConnectionLost, SessionStateMachineState.AwaitingJinglePlaybackCompleted );

            // state : AwaitingDoorFunctionStatePointList
            sessionStateMachine_
                .Configure( SessionStateMachineState.AwaitingDoorFunctionStatePointList )
                .OnEntry( () => RequestHandlerInitialization( InitializedHandler.DoorFunctionHandler ) )
                .Permit( SessionStateMachineTrigger.DoorFunctionStatePointListLoaded, SessionStateMachineState.AwaitingAwayFunctionStatePointList )
                .Permit( SessionStateMachineTrigger.ServerConnectionLost, SessionStateMachineState.AwaitingJinglePlaybackCompleted );

            // state : AwaitingAwayFunctionStatePointList
            sessionStateMachine_
                .Configure( SessionStateMachineState.AwaitingAwayFunctionStatePointList )
                .OnEntry( () => RequestHandlerInitialization( InitializedHandler.AwayFunctionHandler ) )
                .Permit( SessionStateMachineTrigger.AwayFunctionStatePointListLoaded, SessionStateMachineState.Connected )
                .Permit( SessionStateMachineTrigger.ServerConnectionLost, SessionStateMachineState.AwaitingJinglePlaybackCompleted );

            // state: Connected
            sessionStateMachine_
                .Configure( SessionStateMachineState.Connected )
                .OnEntry( () =>
                          {
                              
                              // Connected is only published after every handler in the chain has
                              // reported completion. Five triggers lead from here into the
                              // sign-out path.
                              OnAccessSessionStateChanged( AccessSessionStateChangedEventArgs.Create( SessionState.Connected, SessionStateChangeReason.ConnectionCompleted ) );
                          } )
                // Deregister and disconnect on user request
                .Permit( SessionStateMachineTrigger.DisconnectRequested,                            SessionStateMachineState.AwaitingJinglePlaybackCompleted)
                .Permit( SessionStateMachineTrigger.ServerConnectionLost,                       SessionStateMachineState.AwaitingJinglePlaybackCompleted )
                .Permit( SessionStateMachineTrigger.SipStackConnectionFailed,                   SessionStateMachineState.AwaitingJinglePlaybackCompleted )
                .Permit( SessionStateMachineTrigger.DuplicateSession,                           SessionStateMachineState.AwaitingJinglePlaybackCompleted )
                .Permit( SessionStateMachineTrigger.ApplicationCloseRequested,                  SessionStateMachineState.AwaitingJinglePlaybackCompleted );

            // state: log off jingle playback terminated
            sessionStateMachine_
                .Configure( SessionStateMachineState.AwaitingJinglePlaybackCompleted )
                .OnEntry(  
                           transition =>
                           {
                               // Publishes Disconnecting with a reason that depends on how
                               // sign-out began. Each of the five triggers that enter this state
                               // has a case.
                               switch ( transition.Trigger )
                               {
                                   case SessionStateMachineTrigger.DisconnectRequested:
                                       OnAccessSessionStateChanged( AccessSessionStateChangedEventArgs.Create( SessionState.Disconnecting, SessionStateChangeReason.UserDisconnect ));
                                       break;
                                   case SessionStateMachineTrigger.ServerConnectionLost:
                                       // This flag later makes AwaitingWebSocketDisconnect skip
                                       // the close call and makes Disconnected report
                                       // ConnectionLost.
                                       connectionLossDetected_ = true;
                                       OnAccessSessionStateChanged( AccessSessionStateChangedEventArgs.Create( SessionState.Disconnecting, SessionStateChangeReason.ConnectionLost ) );
                                       break;
                                   case SessionStateMachineTrigger.DuplicateSession:
                                       duplicateSessionDetected_ = true;
                                       OnAccessSessionStateChanged( AccessSessionStateChangedEventArgs.Create( SessionState.Disconnecting, SessionStateChangeReason.DuplicateSession ) );
                                       break;
                                   case SessionStateMachineTrigger.ApplicationCloseRequested:
                                       OnAccessSessionStateChanged( AccessSessionStateChangedEventArgs.Create( SessionState.Disconnecting, SessionStateChangeReason.UserDisconnect ) );
                                       break;
                                   // Reported as ConnectionLost here. When RegistrationFailed
                                   // caused this trigger, invalidSipCredentialsDetected_ is
                                   // already set, so Disconnected later reports
                                   // InvalidCredentials.
                                   case SessionStateMachineTrigger.SipStackConnectionFailed:
                                       OnAccessSessionStateChanged( AccessSessionStateChangedEventArgs.Create( SessionState.Disconnecting, SessionStateChangeReason.ConnectionLost ) );
                                       break;
                               }

                               // The log-off jingle starts, but this state does not wait for it.
                               // The wait happens in the WebSocket disconnect step.
                               if (SharedData.AudioSettings.EnableJingles)
                               {
                                   logOffResetEvent_.Reset();
                                   systemJinglePlaybackService_.PlaybackJingle( AvailableJingle.LogOff );
                               }

                               // Delayed so this entry action finishes first. The machine then
                               // moves to AwaitingSipStackDisconnect about 10 ms later, whatever
                               // the jingle is doing.
                               FireDelayed( SessionStateMachineTrigger.JinglePlaybackCompleted );
                           } )
                .Permit( SessionStateMachineTrigger.JinglePlaybackCompleted, SessionStateMachineState.AwaitingSipStackDisconnect);
            
            // state: AwaitingSipStackDisconnection (has to be issued only when a SIP call is present
            sessionStateMachine_
                .Configure( SessionStateMachineState.AwaitingSipStackDisconnect )
                .OnEntry(     () =>
                              {
                                  // CTI clients never registered with SIP, and a failed
                                  // registration has nothing to remove, so both skip straight to
                                  // the WebSocket step.
                                  if ( connectionService_.ClientInfo.IsCtiClient || invalidSipCredentialsDetected_ )
                                  {
                                      Logger.Debug( "CTI client, no SIP disconnect required." );
                                      FireDelayed( SessionStateMachineTrigger.SipStackDisconnectionSkipped );
                                      return;
                                  }
                              
                                  // Calls are closed before deregistering. RegistrationRemoved
                                  // then fires SipStackDisconnectionCompleted, which moves on to
                                  // the WebSocket step.
                                  CloseAllSipSessions();
                                  Logger.Debug( "Executing SIP deregister" );
                                  registrationService_.Deregister( true );
                              } )
                .Permit( SessionStateMachineTrigger.SipStackDisconnectionSkipped, SessionStateMachineState.AwaitingWebSocketDisconnect)
                .Permit( SessionStateMachineTrigger.SipStackDisconnectionCompleted, SessionStateMachineState.AwaitingWebSocketDisconnect);
            
            // state: log off in progress
            sessionStateMachine_
                .Configure( SessionStateMachineState.AwaitingWebSocketDisconnect )
                .OnEntry( transition =>
                          {
                              // ServerConnectionLost can enter this state directly from
                              // WebSocketConnected, so the loss is recorded here as well as in the
                              // jingle step.
                              if ( transition.Trigger == SessionStateMachineTrigger.ServerConnectionLost )
                              {
                                  connectionLossDetected_ = true;
                              }
                              // In these cases no TryDisconnect is issued, so no Disconnected
                              // notification will complete the step. The entry action waits up to
                              // 6 seconds for the jingle, blocking the thread that fired the
                              // transition, and then fires the completion itself.
                              if ( duplicateSessionDetected_ || connectionLossDetected_)
                              {
                                  Logger.Debug("DuplicateSession detected, WebSocket already close.");
                                  if (SharedData.AudioSettings.EnableJingles)
                                  {
                                      logOffResetEvent_.WaitOne(TimeSpan.FromSeconds(LOGOFF_RESET_EVENT_WAIT_IN_SECONDS));
                                  }
                                  FireDelayed( SessionStateMachineTrigger.WebSocketDisconnectCompleted );
                              }
                              else
                              {
                                  Logger.Debug("Disconnecting WebSocket...");
                                  // The close result comes back as ConnectionState.Disconnected
                                  // while in this state. ConnectionService_ConnectionStateChanged
                                  // then waits for the jingle and fires
                                  // WebSocketDisconnectCompleted.
                                  connectionService_.TryDisconnect();
                              }
                          } )
                .Permit( SessionStateMachineTrigger.WebSocketDisconnectCompleted, SessionStateMachineState.Disconnected );
            
            // Logs every transition with its source, trigger and destination at trace level.
            sessionStateMachine_.OnTransitioned( transition =>
            {
                Logger.Trace( "Transitioning from [{0}] -> [{1}] -> [{2}]",
                    transition.Source,
                    transition.Trigger,
                    transition.Destination );
            } );
        }

        /// <summary>
        /// Completes the deregistration started in AwaitingSipStackDisconnect. In any other state,
        /// Fire logs a warning.
        /// </summary>
        private void RegistrationService_RegistrationRemoved( object sender, EventArgs e )
        {
            Fire( SessionStateMachineTrigger.SipStackDisconnectionCompleted );
        }

        /// <summary>
        /// Permitted only in AwaitingSipStackConnected, where it starts the handler chain.
        /// </summary>
        private void RegistrationService_RegistrationSuccessful( object sender, EventArgs e )
        {
            Fire( SessionStateMachineTrigger.SipStackConnectionEstablished );
        }

        private void RegistrationService_RegistrationFailed( object sender, Basics.ItemEventArgs<SIP.Client.PortSip.SipStatusCode> e )
        {
            // The flag is set before Fire, so the entry actions reached by this trigger see it. If
            // the state does not permit the trigger, the flag still stays set until the next entry
            // to Disconnected.
            invalidSipCredentialsDetected_ = true;
            Fire( SessionStateMachineTrigger.SipStackConnectionFailed );
            Logger.Warn( "Invalid SIP credentials detected." );
        }

        /// <summary>
        /// How a connection state is handled depends on which machine state it arrives in.
        /// ConnectionError and any other unlisted states are ignored.
        /// </summary>
        private void ConnectionService_ConnectionStateChanged( object sender, ConnectionStateChangedEventArgs e )
        {
            Logger.Debug( "Data connection state has changed to [{0}] because [{1}].", e.ConnectionState, e.ChangeReason );

            switch ( e.ConnectionState )
            {
                case ConnectionState.Disconnected:
                    // A Disconnected notification while connecting is a failed login. Fire moves
                    // to Disconnected without publishing, because the trigger is not
                    // WebSocketDisconnectCompleted. The ChangeReason then selects the reason
                    // published below; since State was Connecting, the event is raised.
                    if ( sessionStateMachine_.IsInState( SessionStateMachineState.AwaitingWebSocketConnected ) )
                    {
                        Fire( SessionStateMachineTrigger.WebSocketConnectionFailed );

                        if (e.ChangeReason == ChangeReason.WebSocketAuthError)
                        {
                            Logger.Info("WebSocket connection failed.");
                            OnAccessSessionStateChanged( AccessSessionStateChangedEventArgs.Create( SessionState.Disconnected, SessionStateChangeReason.InvalidCredentials ));
                        }
                        else if (e.ChangeReason == ChangeReason.WebSocketError)
                        {
                            Logger.Info( "WebSocket connection failed." );
                            OnAccessSessionStateChanged( AccessSessionStateChangedEventArgs.Create( SessionState.Disconnected, SessionStateChangeReason.ServerNotFound ) );
                        }
                        else if (e.ChangeReason == ChangeReason.Requested)
                        {
                            /* if user conn and disconn. to quickly the closing reason will be requested. So report the closed state*/
                            OnAccessSessionStateChanged( AccessSessionStateChangedEventArgs.Create( SessionState.Disconnected, SessionStateChangeReason.UserDisconnect ) );
                        }
                        else
                        {
                            OnAccessSessionStateChanged( AccessSessionStateChangedEventArgs.Create( SessionState.Disconnected, SessionStateChangeReason.ConnectionLost ) );
                        }
                    }
                    else if (sessionStateMachine_.IsInState(SessionStateMachineState.AwaitingWebSocketDisconnect))
                    {
                        if (SharedData.AudioSettings.EnableJingles)
                        {
                            logOffResetEvent_.WaitOne( TimeSpan.FromSeconds(LOGOFF_RESET_EVENT_WAIT_IN_SECONDS) );
                        }
                        Fire( SessionStateMachineTrigger.WebSocketDisconnectCompleted );
                        OnAccessSessionStateChanged( AccessSessionStateChangedEventArgs.Create( SessionState.Disconnected, SessionStateChangeReason.UserDisconnect ) );
                    }
                    else if ( !sessionStateMachine_.IsInState( SessionStateMachineState.Disconnected ) &&
                              e.ConnectionState == ConnectionState.Disconnected &&
                              e.ChangeReason == ChangeReason.Unspecified )
                    {
                        Logger.Info("WebSocket connection lost!");
                        Fire( SessionStateMachineTrigger.ServerConnectionLost );
                    }
                    break;
                case ConnectionState.Authentication:
                    // Authentication while awaiting the connect means the WebSocket login
                    // succeeded.
                    if ( sessionStateMachine_.IsInState( SessionStateMachineState.AwaitingWebSocketConnected ) )
                    {
                        Logger.Info("WebSocket connection established.");
                        Fire( SessionStateMachineTrigger.WebSocketConnectionEstablished );
                    }
                    break;
                case ConnectionState.ConnectionError:
                    break;
                case ConnectionState.Connected:
                    // A Connected notification while the session is already Connected is treated
                    // as another login with the same account, which starts sign-out with the
                    // DuplicateSession reason.
                    if ( sessionStateMachine_.IsInState( SessionStateMachineState.Connected ) )
                    {
                        Logger.Info("Duplicate session detected, disconnecting this instance.");
                        Fire( SessionStateMachineTrigger.DuplicateSession );
                    }
                    break;
            }
        }

        /// <summary>
        /// Turns each handler's completion into the trigger for the next chain state, but only
        /// while the machine is in the matching state. A late or repeated message advances nothing;
        /// it logs a warning and then every state IsInState reports as current.
        /// </summary>
        private void DomainLogicHandlerInitializationCompletedMessageReceived([NotNull] DomainLogicHandlerInitializationCompletedMessage message)
        {
            Logger.Debug("Initialization completed message of handler [{0}] received, in state [{1}].", message.Source, sessionStateMachine_.State);

            var isUnexpectedState = false;

            switch (message.Source)
            {
                case InitializedHandler.CallHandler:
                    if ( sessionStateMachine_.IsInState( SessionStateMachineState.AwaitingCallFieldSubscription ) )
                    {
                        Fire( SessionStateMachineTrigger.CallFieldSubscriptionCompleted );
                    }
                    else
                    {
                        isUnexpectedState = true;
                        Logger.Warn("StateMachine not in expected state [{0}]", SessionStateMachineState.AwaitingCallFieldSubscription );
                    }
                    break;
                case InitializedHandler.CameraHandler:
                    if ( sessionStateMachine_.IsInState( SessionStateMachineState.AwaitingCameraListSubscription ) )
                    {
                        Fire( SessionStateMachineTrigger.CameraListSubscriptionCompleted );
                    }
                    else
                    {
                        isUnexpectedState = true;
                        Logger.Warn("StateMachine not in expected state [{0}]", SessionStateMachineState.AwaitingCameraListSubscription );
                    }
                    break;
                case InitializedHandler.VCardHandler:
                    if ( sessionStateMachine_.IsInState( SessionStateMachineState.AwaitingVCardListSubscription ) )
                    {
                        Fire( SessionStateMachineTrigger.VCardListSubscriptionCompleted );
                    }
                    else
                    {
                        isUnexpectedState = true;
                        Logger.Warn("StateMachine not in expected state [{0}]", SessionStateMachineState.AwaitingVCardListSubscription );
                    }
                    break;
                case InitializedHandler.CallDetailRecordHandler:
                    if ( sessionStateMachine_.IsInState( SessionStateMachineState.AwaitingCallDetailRecordListSubscription ) )
                    {
                        Fire( SessionStateMachineTrigger.CallDetailRecordSubscriptionCompleted );
                    }
                    else
                    {
                        isUnexpectedState = true;
                        Logger.Warn("StateMachine not in expected state [{0}]", SessionStateMachineState.AwaitingCallDetailRecordListSubscription );
                    }
                    break;
                case InitializedHandler.VoiceMailRecordHandler:
                    if ( sessionStateMachine_.IsInState( SessionStateMachineState.AwaitingVoiceMailListSubscription ) )
                    {
                        Fire( SessionStateMachineTrigger.VoiceMailRecordSubscriptionCompleted );
                    }
                    else
                    {
                        isUnexpectedState = true;
                        Logger.Warn("StateMachine not in expected state [{0}]", SessionStateMachineState.AwaitingVoiceMailListSubscription);
                    }
                    break;
                case InitializedHandler.AutomationHandler:
                    if ( sessionStateMachine_.IsInState( SessionStateMachineState.AwaitingAutomationStatePointList ) )
                    {
                        Fire( SessionStateMachineTrigger.AutomationStatePointListLoaded );
                    }
                    else
                    {
                        isUnexpectedState = true;
                        Logger.Warn("StateMachine not in expected state [{0}]", SessionStateMachineState.AwaitingAutomationStatePointList );
                    }
                    break;
                case InitializedHandler.CallReroutingHandler:
                    if ( sessionStateMachine_.IsInState( SessionStateMachineState.AwaitingRedirectionStatePointList ) )
                    {
                        Fire( SessionStateMachineTrigger.RedirectionStatePointListLoaded );
                    }
                    else
                    {
                        isUnexpectedState = true;
                        Logger.Warn("StateMachine not in expected state [{0}]", SessionStateMachineState.AwaitingRedirectionStatePointList );
                    }
                    break;
                case InitializedHandler.DoorFunctionHandler:
                    if ( sessionStateMachine_.IsInState( SessionStateMachineState.AwaitingDoorFunctionStatePointList ) )
                    {
                        Fire( SessionStateMachineTrigger.DoorFunctionStatePointListLoaded );
                    }
                    else
                    {
                        isUnexpectedState = true;
                        Logger.Warn("StateMachine not in expected state [{0}]", SessionStateMachineState.AwaitingDoorFunctionStatePointList );
                    }
                    break;
                case InitializedHandler.AwayFunctionHandler:
                    if ( sessionStateMachine_.IsInState( SessionStateMachineState.AwaitingAwayFunctionStatePointList ) )
                    {
                        Fire( SessionStateMachineTrigger.AwayFunctionStatePointListLoaded );
                    }
                    else
                    {
                        isUnexpectedState = true;
                        Logger.Warn("StateMachine not in expected state [{0}]", SessionStateMachineState.AwaitingAwayFunctionStatePointList );
                    }
                    break;
                
                case InitializedHandler.ImageMemoryHandler:
                    if ( sessionStateMachine_.IsInState( SessionStateMachineState.AwaitingImageMemoryRecordList ) )
                    {
                        Fire( SessionStateMachineTrigger.ImageMemoryRecordListLoaded );
                    }
                    else
                    {
                        isUnexpectedState = true;
                        Logger.Warn("StateMachine not in expected state [{0}]", SessionStateMachineState.AwaitingImageMemoryRecordList);
                    }
                    break;
            }

            // IsInState is checked against each value of the state enum, so the error log lists
            // what the machine actually is in when a message arrived out of order.
            if (isUnexpectedState)
            {
                foreach ( SessionStateMachineState  item in Enum.GetValues(typeof(SessionStateMachineState)))
                {
                    if (sessionStateMachine_.IsInState(item))
                    {
                        Logger.Error("Detected state [{0}]", item);
                    }
                }
            }
        }

        /// <summary>
        /// Sent once per chain state from its entry action. The named handler answers with
        /// DomainLogicHandlerInitializationCompletedMessage, handled above.
        /// </summary>
        private void RequestHandlerInitialization(InitializedHandler handlerToInitialize)
        {
            Logger.Debug( "Requesting initialization of handler [{0}]", handlerToInitialize );
            messageManager_.Send( DomainLogicHandlerInitializationRequestedMessage.Create( this, handlerToInitialize ));
        }

        private void SystemJinglePlaybackService__JinglePlaybackFinished( object sender, EventArgs e )
        {
            // Releases any sign-out step waiting on the event. It also leaves the event signalled,
            // so a wait that starts later returns immediately until the next Reset.
            logOffResetEvent_.Set();
            Logger.Debug( "Jingle playback has been completed." );
        }

        /// <summary>
        /// Runs only during sign-out, right before SIP deregistration.
        /// </summary>
        private void CloseAllSipSessions()
        {
            Logger.Debug( "Closing all open IP sessions." );

            foreach ( var session in sipTelephonyService_.ActiveCallSessions )
            {
                // Ringing, awaiting-acknowledge, established and held calls are ended. Calls
                // awaiting rejection are rejected, and sessions with status None are left alone.
                switch ( session.Status )
                {
                    case CallSessionStatus.None:
                        break;
                    case CallSessionStatus.Ringing:
                    case CallSessionStatus.AwaitingAcknowledge:
                    case CallSessionStatus.Established:
                    case CallSessionStatus.OnHold:
                        sipTelephonyService_.EndCall( session.Id );
                        break;
                    case CallSessionStatus.AwaitingRejection:
                        sipTelephonyService_.RejectCall( session.Id );
                        break;
                    default:
                        // An unlisted status throws out of the entry action and through Fire to
                        // the caller, before Deregister is reached.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        #endregion
    }
}
