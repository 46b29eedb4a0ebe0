/*
 * Manages one user's web socket connection and turns the server's JSON envelopes into typed
 * service messages published through the message aggregator. Connect builds a fresh socket, wires
 * its events and opens it. Until the user counts as connected, each envelope is handled inline as
 * a handshake step (hello, login, client info); the client-info step fills in the user, marks it
 * connected and starts a background consumer. After that, envelopes are queued, and the consumer
 * parses them, drops those from another session and publishes one message per recognised command.
 * The close event publishes why the connection ended, and an AutoResetEvent lets callers wait for
 * a signal.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tallavel.Access.DataPlugin.AccessMessages;
using Tallavel.Access.DataPlugin.EventAggregator;
using Tallavel.Access.DataPlugin.EventAggregator.Messages;
using Tallavel.Access.DataPlugin.Services;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.JsonService;
using Tallavel.Access.Logging;
using SuperSocket.ClientEngine;
using WebSocket4Net;

namespace Tallavel.Access.DataPlugin.Infrastructure
{
    /// <summary>
    ///     The wrapper class for the <see cref="WebSocket" /> with methods for connecting and reacting to signals
    /// </summary>
    internal class WebSocketWrapper : IDisposable, IWebSocketWrapper
    {
        #region Fields

        /// <summary>
        /// Seconds between automatic pings, applied to each new socket in Init.
        /// </summary>
        private const int PING_SEND_INTERVAL_S = 30;
        private const int RECEIVE_BUFFER_SIZE = 65536;
        /// <summary>
        /// Pause in Init before Open, which blocks the calling thread for 250 ms.
        /// </summary>
        private const int WEBSOCKET_OPEN_WAIT_TIME_MS = 250;
        /// <summary>
        /// The consumer skips an envelope only when it equals this exact text. Any other spelling
        /// of the same error goes on to parsing.
        /// </summary>
        private const string ENVELOPE_JSON_ERROR = "{ \"status\": \"ERROR\", \"error\": \"Envelope json error\" }";

        [NotNull]
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        [NotNull]
        private readonly BlockingCollection<string> receivedEnvelopes = new BlockingCollection<string>();

        [NotNull]
        private readonly AutoResetEvent syncEvent = new AutoResetEvent(initialState: false);

        [NotNull]
        private readonly IMessageAggregator messageAggregator;

        [NotNull]
        private readonly IJsonService jsonService;

        [NotNull]
        private readonly IEntitiesFactory factory;

        /// <summary>
        /// Replaced on every Init. Its token is copied into envelopeToken, which both the queue's
        /// Add and the consumer use.
        /// </summary>
        private CancellationTokenSource tokenSource;
        private Task envelopeConsumerTask;
        private CancellationToken envelopeToken;

        private IWebSocket webSocket;

        /// <summary>
        /// Makes a second Dispose call return immediately.
        /// </summary>
        private bool isDisposing;
        /// <summary>
        /// True from Init until Opened fires. While it is true, Closed publishes nothing and Error
        /// sets syncEvent.
        /// </summary>
        private bool isConnecting;
        /// <summary>
        /// Set by Disconnect so that Closed reports LoggedOff instead of ConnectionLost.
        /// </summary>
        private bool isDisconnecting;
        /// <summary>
        /// Set when the server sends Client__Close. It makes Closed report DuplicateSession, and
        /// Init clears it.
        /// </summary>
        private bool isDuplicateSession;

        #endregion Fields

        #region Constructors

        public WebSocketWrapper([NotNull] AccessUser accessUser, [NotNull] IMessageAggregator messageAggregator,
            [NotNull] IJsonService jsonService, [NotNull] IEntitiesFactory entitiesFactory)
        {
            AccessUser = accessUser;
            this.messageAggregator = messageAggregator;
            this.jsonService = jsonService;
            factory = entitiesFactory;
        }

        #endregion Constructors

        #region Properties

        [NotNull]
        public AccessUser AccessUser { get; }

        [NotNull]
        public string SessionId => AccessUser.SessionId;

        /// <summary>
        /// Reports Closed when there is no socket, including after the Closed handler has discarded
        /// it.
        /// </summary>
        public WebSocketState WebSocketState => webSocket?.State ?? WebSocketState.Closed;

        /// <summary>
        /// Within this class it is only set to false, in the Closed handler.
        /// </summary>
        public bool IsSocketConnected { get; internal set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Every connect goes through Init, so a reconnect replaces the socket and token source
        /// instead of reusing them.
        /// </summary>
        public void Connect(int receiveBufferSize)
        {
            Init(receiveBufferSize);
        }

        /// <summary>
        /// isDisconnecting is set before closing so the Closed handler publishes LoggedOff.
        /// webSocket and tokenSource are used without null checks, so a socket must still exist
        /// from a prior Connect.
        /// </summary>
        public void Disconnect()
        {
            logger.Info($"Closing WebSocket of AccessUser '{AccessUser.Id}'.");
            isDisconnecting = true;
            webSocket.Close(410, "User log off");
            // Cancelling also stops the consumer loop while it waits for the next envelope.
            tokenSource.Cancel(throwOnFirstException: false);
        }

        /// <summary>
        /// Returns true if the event was signalled within the time and false on timeout.
        /// AutoResetEvent resets itself when it releases the wait.
        /// </summary>
        public bool WaitOrTimeout(int milliseconds)
        {
            return syncEvent.WaitOne(milliseconds);
        }

        public void SignalReceived()
        {
            syncEvent.Set();
        }

        public void SignalReset()
        {
            syncEvent.Reset();
        }

        /// <summary>
        /// Does nothing when there is no socket, for example after Closed has discarded it. The
        /// full JSON is logged at trace level.
        /// </summary>
        public void SendEnvelope(string json)
        {
            logger.Trace("Sending: '" + json + "'");
            webSocket?.Send(json);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (isDisposing) 
                return;
            isDisposing = true;

            if (!disposing) 
                return;

            receivedEnvelopes.Dispose();
            tokenSource?.Dispose();
            // A Task may only be disposed once it has completed, so a consumer that is still
            // running is left alone.
            if (envelopeConsumerTask?.IsCompleted == true)
                envelopeConsumerTask.Dispose();
            webSocket?.Dispose();
            syncEvent.Dispose();
        }

        private void Init(int receiveBufferSize)
        {
            logger.Info("Initializing WebSocket and helpers.");

            // Plain ws on port 3122, or wss on port 3123 when UseTls is set. The host comes from
            // the user.
            var url = $"ws://{AccessUser.Server}:3122/a5/";
            if (AccessUser.UseTls)
                url = $"wss://{AccessUser.Server}:3123/a5/";

            // Cleared for each new connection, so a close on the new socket does not report a
            // duplicate session flagged on the old one.
            isDuplicateSession = false;

            // Cancelling the previous source ends a consumer left from an earlier connection
            // before the token is replaced.
            tokenSource?.Cancel(throwOnFirstException: false);
            tokenSource = new CancellationTokenSource();
            envelopeToken = tokenSource.Token;

            // The old socket's handlers are detached before it is disposed, so its late events do
            // not reach this wrapper.
            if (webSocket != null)
            {
                logger.Debug("Cleaning previous instances of the WebSocket.");
                webSocket.Error -= WebSocketOnError;
                webSocket.Opened -= WebSocketOnOpened;
                webSocket.Closed -= WebSocketOnClosed;
                webSocket.MessageReceived -= WebSocketOnMessageReceived;
                webSocket.Dispose();
            }

            // TLS 1.2 or 1.1 is requested only when UseTls is set; otherwise no SSL protocol is
            // given.
            webSocket = factory.CreateWebSocket(
                url,
                "access5",
                AccessUser.UseTls ? SslProtocols.Tls12 | SslProtocols.Tls11 : SslProtocols.None,
                receiveBufferSize);


            // A local endpoint is bound only when the user supplies one.
            if (AccessUser.LocalEndPoint != null)
                webSocket.LocalEndPoint = AccessUser.LocalEndPoint;

            webSocket.EnableAutoSendPing = true;
            webSocket.AutoSendPingInterval = PING_SEND_INTERVAL_S;
            webSocket.Error += WebSocketOnError;
            webSocket.Opened += WebSocketOnOpened;
            webSocket.Closed += WebSocketOnClosed;
            webSocket.MessageReceived += WebSocketOnMessageReceived;

            // Reset so that a signal left from an earlier attempt does not satisfy the next
            // WaitOrTimeout.
            syncEvent.Reset();
            // If Open fails while this is true, Error sets syncEvent, so a caller in WaitOrTimeout
            // wakes before its timeout.
            isConnecting = true;
            isDisconnecting = false;

            Thread.Sleep(WEBSOCKET_OPEN_WAIT_TIME_MS);
            logger.Trace("Opening WebSocket connection.");
            // Do not use the openAsync method of the WebSocket 4 Net library - it does not seem to work like intended.
            webSocket.Open();
        }

        private void WebSocketOnMessageReceived([NotNull] object sender, [NotNull] MessageReceivedEventArgs e)
        {
            logger.Debug("JSON envelope received.");
            logger.Trace("Content: '" + e.Message + "'");

            // Before client info marks the user connected, envelopes are handled here on the
            // socket's event thread as handshake steps; after that they are queued. Add throws
            // OperationCanceledException if envelopeToken is already cancelled.
            if (AccessUser.IsConnected && webSocket.State == WebSocketState.Open)
            {
                receivedEnvelopes.Add(e.Message, envelopeToken);
            }
            else
            {
                HandleConnectionMessages(e);
                return;
            }
        }

        private void WebSocketOnClosed([NotNull] object sender, [NotNull] EventArgs eventArgs)
        {
            logger.Debug("WebSocket has been disconnected from the server.");

            // The socket is discarded here, so the next Connect must build a new one through Init.
            IsSocketConnected = false;
            AccessUser.IsConnected = false;

            webSocket.Error -= WebSocketOnError;
            webSocket.Opened -= WebSocketOnOpened;
            webSocket.Closed -= WebSocketOnClosed;
            webSocket.MessageReceived -= WebSocketOnMessageReceived;

            webSocket.Dispose();
            webSocket = null;

            receivedEnvelopes.Clear();

            // Nothing is published while still connecting. Otherwise DuplicateSession takes
            // precedence, then LoggedOff if Disconnect was called, else ConnectionLost. Example:
            // if the server sends Client__Close and the socket then closes, DuplicateSession is
            // reported even when Disconnect was also called.
            if (!isConnecting)
                messageAggregator.Publish(
                    ConnectionServiceMessage.Create(
                        this,
                        !isDuplicateSession
                            ? (isDisconnecting ? ConnectionMessageContent.LoggedOff : ConnectionMessageContent.ConnectionLost)
                            : ConnectionMessageContent.DuplicateSession));
        }

        private void WebSocketOnOpened([NotNull] object sender, [NotNull] EventArgs e)
        {
            // Once cleared, later errors are only logged and Closed publishes its reason.
            isConnecting = false;
            logger.Debug("WebSocket has connected to the server.");
        }

        private void WebSocketOnError([NotNull] object o, [NotNull] ErrorEventArgs errorEventArgs)
        {
            logger.ErrorException("Websocket encountered an error.", errorEventArgs.Exception);

            // While connecting, an error wakes a caller waiting in WaitOrTimeout. After that it is
            // only logged.
            if (isConnecting)
            {
                logger.Warn($"Wrapper '{AccessUser.Id}': Unable to reach the server.");
                syncEvent.Set();
            }
        }

        /// <summary>
        /// Handles the handshake: Hello stores the session id, Login publishes its outcome, and
        /// Get_Info fills in the user and starts the consumer. Other commands are ignored here.
        /// JObject.Parse throws on malformed text, and nothing here catches it.
        /// </summary>
        private void HandleConnectionMessages([NotNull] MessageReceivedEventArgs messageData)
        {
            var parsedEnvelope = JObject.Parse(messageData.Message);

            var metaToken = parsedEnvelope["meta"];
            var meta = jsonService.ToObject<MetaContent>(metaToken);

            switch (meta.Command)
            {
                case MetaCommand.Client__Hello:
                    // The consumer later compares each envelope's meta session with this stored
                    // value.
                    AccessUser.SessionId = meta.Session;

                    logger.Info("'Hello' received from server, WebSocket is connected!");
                    messageAggregator.Publish(
                        ConnectionServiceMessage.Create(this, ConnectionMessageContent.HelloReceived));
                    break;

                case MetaCommand.Client__Login:
                    var dataToken = parsedEnvelope["data"];
                    bool result = jsonService.ToObject<bool>(dataToken);

                    // Needs both an OK status and a data value of true. If either fails,
                    // InvalidCredentials is published.
                    if (meta.Status.Equals(HttpStatusCode.OK) && result)
                    {
                        logger.Info("Login successful.");
                        messageAggregator.Publish(
                            ConnectionServiceMessage.Create(this, ConnectionMessageContent.LoginSuccessful));
                    }
                    else
                    {
                        logger.Info("Login failed, invalid credentials.");
                        messageAggregator.Publish(
                            ConnectionServiceMessage.Create(this, ConnectionMessageContent.InvalidCredentials));
                    }
                    break;

                case MetaCommand.Client__Get_Info:
                    logger.Info("Client info received.");
                    var data = parsedEnvelope["data"];
                    var client = jsonService.ToObject<DataContentClient>(data);

                    // Disconnect sets isDisconnecting, so the later close reports LoggedOff as
                    // well as this InvalidCredentials message.
                    if (data == null || client == null)
                    {
                        logger.Error("Data part of ClientInfo was invalid.");
                        Disconnect();
                            messageAggregator.Publish(ConnectionServiceMessage.Create(this, ConnectionMessageContent.InvalidCredentials));
                        return;
                    }

                    // Setting IsConnected true makes MessageReceived queue every later envelope
                    // for the consumer instead of handling it here.
                    AccessUser.IsConnected = true;
                    AccessUser.EntityId = client.EntityId;
                    AccessUser.DisplayName = client.DisplayName;
                    AccessUser.CallNumber = client.CallNumber;
                    AccessUser.SipAccount = client.SipAccount;
                    AccessUser.PresenceAddress = client.PresenceAddress;
                    AccessUser.DndAddress = client.DndAddress;
                    AccessUser.RedirAddress = client.RedirAddress;
                    AccessUser.ServerName = client.ServerId;
                    AccessUser.IsCtiViewer = client.IsCtiViewer;
                    AccessUser.IsConciergeAccount = client.ClientType == Entities.Record.ServerContactType.Concierge;
                    AccessUser.LateVideoTimeout = client.LateVideoTimeout;
                    AccessUser.AllowSnapshots = client.AllowSnapshots;
                    // Only Write or ReadWrite allow address book editing; any other permission
                    // value does not.
                    AccessUser.AllowAddressBookEdit = client.AddressBookPermission == Entities.ServerPermission.Write ||
                                                      client.AddressBookPermission == Entities.ServerPermission.ReadWrite;

                    // For a CTI viewer, CtiPhone overwrites the EntityId assigned above.
                    if (client.IsCtiViewer)
                        AccessUser.EntityId = client.CtiPhone;

                    if (!string.IsNullOrEmpty(client.PresenceAddress))
                    {
                        // Example: PresenceAddress "a/b/presence" gives root "a/b" and
                        // DoormaticAddress "a/b/doormatic". With no '/', LastIndexOf returns -1
                        // and Substring throws ArgumentOutOfRangeException.
                        var rootAddress = client.PresenceAddress.Substring(0, client.PresenceAddress.LastIndexOf('/'));
                        AccessUser.DoormaticAddress = $"{rootAddress}/doormatic";
                    }

                    // The redir address is derived the same way, and only when the server sent
                    // none.
                    if (!string.IsNullOrEmpty(client.PresenceAddress) && string.IsNullOrEmpty(client.RedirAddress))
                    {
                        var rootAddress = client.PresenceAddress.Substring(0, client.PresenceAddress.LastIndexOf('/'));
                        AccessUser.RedirAddress = $"{rootAddress}/redir";
                    }

                    // The consumer starts only here, after the user fields are set, and it uses
                    // the token of the current Init.
                    envelopeConsumerTask = Task.Run(() => ConsumeEnvelopes(), tokenSource.Token);

                    messageAggregator.Publish(
                        ConnectionServiceMessage.Create(this, ConnectionMessageContent.ClientInfoReceived));
                    break;
            }
        }

        /// <summary>
        /// The loop keeps the token it started with and passes it to GetConsumingEnumerable, so
        /// cancellation also ends a wait for the next envelope.
        /// </summary>
        private void ConsumeEnvelopes()
        {
            var token = envelopeToken;
            // If cancellation interrupts the wait, GetConsumingEnumerable throws
            // OperationCanceledException for the same token Task.Run was given. The task then ends
            // as cancelled, without reaching the final log line.
            foreach (var envelope in receivedEnvelopes.GetConsumingEnumerable(token))
            {
                // Catches a cancellation that arrives while envelopes are still available.
                if (token.IsCancellationRequested)
                {
                    logger.Debug("Cancellation for WebSocket receiver loop has been requested.");
                    break;
                }

                logger.Trace("Consuming envelope: '" + envelope + "'");
                if (envelope.Equals(ENVELOPE_JSON_ERROR))
                {
                    logger.Warn("Envelope error received, last envelope was invalid.");
                    continue;
                }

                try
                {
                    var parsedEnvelope = JObject.Parse(envelope);

                    var metaToken = parsedEnvelope["meta"];
                    var meta = jsonService.ToObject<MetaContent>(metaToken);

                    // ignore messages from other connections
                    if (!meta.Session.Equals(SessionId))
                    {
                        logger.Warn("SessionId in received envelope does not match, ignoring envelope.");
                        continue;
                    }

                    switch (meta.Command)
                    {
                        // Every command in this group becomes a RecordServiceMessage carrying the
                        // command, the user id and the raw envelope text, which subscribers parse
                        // themselves.
                        case MetaCommand.Contact__List:
                        case MetaCommand.Contact__Add_Record:
                        case MetaCommand.Contact__Delete_Record:
                        case MetaCommand.Contact__Delete_Records_By_Mask:
                        case MetaCommand.Table__Get:
                        case MetaCommand.Table__Delete_Record:
                        case MetaCommand.Table__Download:
                            var recordMessage = RecordServiceMessage.Create(meta.Command, AccessUser.Id, envelope);
                            messageAggregator.Publish(recordMessage);
                            break;
                        case MetaCommand.Contact__Update_Record:
                            var recordUpdateMessage = RecordServiceMessage.Create(meta.Command, AccessUser.Id, envelope);
                            messageAggregator.Publish(recordUpdateMessage);
                            break;
                        case MetaCommand.Table__Get_Attachment:
                            var fileMessage = FileServiceMessage.Create(meta.Command, AccessUser.Id, envelope);
                            messageAggregator.Publish(fileMessage);
                            break;
                        case MetaCommand.Client__Subscribe:
                        case MetaCommand.Client__Unsubscribe:
                            // Subscription, state point, video and CTI messages also carry
                            // meta.Guid.
                            var subscriptionAnswer = SubscriptionServiceMessage.Create(meta.Command, AccessUser.Id,
                                envelope, meta.Guid);
                            messageAggregator.Publish(subscriptionAnswer);
                            break;
                        case MetaCommand.Client__Updated:
                            var updated = SubscriptionServiceMessage.Create(meta.Command, AccessUser.Id,
                                envelope, meta.Guid);
                            // Updates whose content contains "CALLFIELD" are published
                            // synchronously, so their handlers finish before the next envelope is
                            // consumed. Other updates run on tasks and can interleave.
                            messageAggregator.Publish(updated, synchronously: updated.Content.Contains("CALLFIELD"));
                            break;
                        case MetaCommand.StatePoint__List:
                        case MetaCommand.StatePoint__Get:
                        case MetaCommand.StatePoint__Set:
                            var statePointMessage = StatePointServiceMessage.Create(meta.Command, AccessUser.Id,
                                envelope, meta.Guid);
                            messageAggregator.Publish(statePointMessage);
                            break;
                        case MetaCommand.Client__Video_Start_H264:
                        case MetaCommand.Client__Video_Stop_H264:
                        case MetaCommand.Client__GrabPic:
                            var videoMessage = VideoServiceMessage.Create(meta.Command, AccessUser.Id, envelope,
                                meta.Guid);
                            messageAggregator.Publish(videoMessage);
                            break;
                        case MetaCommand.Client__Assistant_Call:
                            var ctiMessage = CtiServiceMessage.Create(meta.Command, AccessUser.Id, envelope,
                                meta.Guid);
                            messageAggregator.Publish(ctiMessage);
                            break;
                        // This only sets the flag; the later Closed event reports
                        // DuplicateSession.
                        case MetaCommand.Client__Close:
                            isDuplicateSession = true;
                            break;
                    }
                }
                catch (JsonException e)
                {
                    logger.Warn(e, "Encountered an error while trying to process the server messages.");
                }
            }
            // Reached after the loop breaks on cancellation.
            logger.Info("Consumer task has finished executing.");
        }

        #endregion Methods
    }
}
