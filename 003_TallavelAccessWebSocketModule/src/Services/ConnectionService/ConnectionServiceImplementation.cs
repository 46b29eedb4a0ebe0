/*
 * Drives a WebSocket login handshake and keeps the connection state for one client, sharing the
 * ClientInfo object with the envelope sender. TryConnect checks the credentials and stores them in
 * ClientInfo, then opens the socket. The server's ClientHello supplies the session id, which is
 * used to hash the password for the login envelope. Each reply callback then sends the next
 * request. Socket status events and the server's ClientClose command also feed state changes. All
 * of these go through OnConnectionStateChanged, which raises ConnectionStateChanged only when the
 * state really changes.
 */
using System;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Ninject.Extensions.Logging;
using Tallavel.Access.WebSocketModule.Protocol;
using Tallavel.Access.WebSocketModule.Protocol.Payload;
using Tallavel.Access.WebSocketModule.Scaffolding;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.EnvelopeService;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.FileService;
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Services.ConnectionService
{
    /// <summary>
    /// Owns the connection state. TryConnect sets Connecting. After that, ClientHello leads to
    /// login, login to get-info, and a successful get-info to Authentication. A closed socket becomes
    /// Disconnected, with a reason that depends on the state before it.
    /// </summary>
    internal sealed class ConnectionServiceImplementation
        : BaseServiceImplementation, IConnectionService
    {
        #region Fields

        /// <summary>
        /// Disposed together with this service in Dispose(true).
        /// </summary>
        private readonly IFileService fileService_;
        /// <summary>
        /// Makes repeated Dispose calls do nothing after the first.
        /// </summary>
        private Boolean disposed_;

        #endregion Fields

        #region Construction

        /// <summary>
        /// The two callbacks are permanent because the server sends ClientHello and ClientClose
        /// unprompted, not as replies to an envelope sent from here. The status subscription made
        /// here is removed again in Dispose.
        /// </summary>
        public ConnectionServiceImplementation(ILogger loggerParam, ClientInfo clientInfo, IFileService fileService,
                                     WebSocketConnection webSocketConnection, IEnvelopeService envelopeServiceParam)
            : base(loggerParam, clientInfo, webSocketConnection, envelopeServiceParam)
        {
            fileService_ = fileService;

            //Register permanent callbacks for the 'ClientHello' and 'ClientClose' commands
            var clientHelloCallback = new PermanentCallback(WebSocketClientCommand.ClientHello, HandleReceivedClientHelloCommand);
            var clientCloseCallback = new PermanentCallback(WebSocketClientCommand.ClientClose, HandleReceivedClientCloseCommand);
            WebSocketConnection.RegisterCallback(clientHelloCallback, clientCloseCallback);
            WebSocketConnection.WebSocketStatusChanged += WebSocketConnectionOnWebSocketStatusChanged;
        }

        #endregion Construction

        #region Events

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        #endregion Events

        #region IConnectionService Members

        /// <summary>
        /// False in the Connected state that ClientClose sets, because only Authentication counts
        /// as connected.
        /// </summary>
        public Boolean IsConnected
        {
            get { return ConnectionState == ConnectionState.Authentication; }
        }

        /// <summary>
        /// Inside this class it is assigned only in OnConnectionStateChanged, so every change also
        /// raises the event.
        /// </summary>
        public ConnectionState ConnectionState
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns false on bad input without changing state. True means only that the attempt has
        /// started; success or failure arrives later through ConnectionStateChanged.
        /// </summary>
        public Boolean TryConnect(String userName, String password, IPAddress serverAddress, Boolean useTls = false)
        {
            if (!GuardClauses.IsNotNullOrEmpty(userName))
            {
                Logger.Warn("{0}: Parameter '{1}' invalid, must not be null or empty", ClientInfo.Id, nameof(userName));
                return false;
            }

            if (!GuardClauses.IsNotNullOrEmpty(password))
            {
                Logger.Warn("{0}: Parameter '{1}' invalid, must not be null or empty", ClientInfo.Id, nameof(password));
                return false;
            }

            if (serverAddress == null || serverAddress.Equals(IPAddress.Any))
            {
                Logger.Warn("{0}: Parameter '{1}' invalid, must not be null or IPAddress.Any", ClientInfo.Id, nameof(serverAddress));
                return false;
            }

            // These values are read later, when ClientHello arrives and SendLoginEnvelope builds
            // the login.
            ClientInfo.UserName = userName;
            ClientInfo.Password = password;
            ClientInfo.ServerAddress = serverAddress;
            ClientInfo.UseTls = useTls;

            Logger.Info("{0}: Trying to connect '{1}' to server '{2}'", ClientInfo.Id, userName, serverAddress);
            // The state becomes Connecting before the socket opens, so a Closed status during
            // opening maps to WebSocketError.
            OnConnectionStateChanged(ConnectionState.Connecting, ChangeReason.UserRequested);

            WebSocketConnection.OpenWebSocket(serverAddress, useTls);
            return true;
        }

        /// <summary>
        /// The logout reply closes the socket. The Closed status that follows, seen while
        /// Disconnecting, ends in Disconnected with reason Requested.
        /// </summary>
        public Boolean TryDisconnect()
        {
            if (ConnectionState == ConnectionState.Disconnected || ConnectionState == ConnectionState.Disconnecting)
            {
                Logger.Warn("{0}: already disconnected", ClientInfo.Id);
                return false;
            }

            Logger.Info("{0} User requested disconnect", ClientInfo.Id);

            OnConnectionStateChanged(ConnectionState.Disconnecting, ChangeReason.UserRequested);
            SendLogOutEnvelope();
            return true;
        }

        /// <summary>
        /// Keeps the two-letter code, for example "en" for en-US. A null culture throws.
        /// </summary>
        public void SetLanguage(CultureInfo cultureInfo)
        {
            ClientInfo.Language = cultureInfo.TwoLetterISOLanguageName;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With dispose false, nothing is released and the object is only marked as disposed.
        /// </summary>
        private void Dispose(Boolean dispose)
        {
            if (disposed_)
            {
                return;
            }

            if (dispose)
            {
                fileService_?.Dispose();
                WebSocketConnection.WebSocketStatusChanged -= WebSocketConnectionOnWebSocketStatusChanged;
            }

            disposed_ = true;
        }

        #endregion IConnectionService Members

        /// <summary>
        /// Only Closed is handled. The reason depends on the prior state. In Disconnected no branch
        /// matches, so a close the client has already reported raises nothing more.
        /// </summary>
        private void WebSocketConnectionOnWebSocketStatusChanged(Object sender, ItemEventArgs<WebSocketStatus> e)
        {
            if (e.Item == WebSocketStatus.Closed)
            {
                if (ConnectionState == ConnectionState.Connecting)
                {
                    OnConnectionStateChanged(ConnectionState.Disconnected, ChangeReason.WebSocketError);
                }
                else if (ConnectionState == ConnectionState.Authentication || ConnectionState == ConnectionState.Connected)
                {
                    OnConnectionStateChanged(ConnectionState.Disconnected, ChangeReason.Unspecified);
                }
                else if (ConnectionState == ConnectionState.Disconnecting)
                {
                    OnConnectionStateChanged(ConnectionState.Disconnected, ChangeReason.Requested);
                }
            }
        }

        /// <summary>
        /// Every request is logged, but a request for the current state is dropped even if its
        /// reason differs. Example: after a rejected login sets Disconnected with
        /// WebSocketAuthError, the later Closed status leaves that reason as it was.
        /// </summary>
        private void OnConnectionStateChanged(ConnectionState connectionState, ChangeReason changeReason)
        {
            Logger.Debug("{0}: ConnectionState '{1}' changed '{2}'", ClientInfo.Id, connectionState, changeReason);

            if (ConnectionState == connectionState)
            {
                return;
            }
            ConnectionState = connectionState;
            ConnectionStateChanged?.Invoke(this, ConnectionStateChangedEventArgs.Create(connectionState, changeReason));
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the session id followed by the password, so the hash differs
        /// from one session to the next. SHA-256 gives 32 bytes, which become 64 hex characters.
        /// </summary>
        private static String CreatePasswordHash(String sessionId, String password)
        {
            using (var sha256Hash = SHA256.Create())
            {
                var bytes = Encoding.UTF8.GetBytes(sessionId + password);
                var hash = sha256Hash.ComputeHash(bytes);
                var builder = new StringBuilder();
                foreach (var val in hash)
                {
                    // X2 writes each byte as two uppercase hex digits, so 10 becomes "0A" and 255
                    // becomes "FF".
                    builder.Append($"{val:X2}");
                }
                return builder.ToString();
            }
        }

        #region Callbacks

        private void HandleReceivedClientHelloCommand(Envelope envelope, Boolean hasFailed)
        {
            // The session id must be stored before sending the login, because both the login
            // envelope and the password hash read it from ClientInfo.
            ClientInfo.SessionId = envelope.Meta.Session;

            Logger.Trace("[ClientHello] received.");
            SendLoginEnvelope();
        }

        private void HandleReceivedClientLoginCommand(Envelope envelope, Boolean hasFailed)
        {
            // A reply that is not a Boolean envelope is handled like a rejected login.
            var message = envelope as Envelope<Boolean>;
            if (message == null)
            {
                OnConnectionStateChanged(ConnectionState.Disconnected, ChangeReason.WebSocketAuthError);
                WebSocketConnection.CloseWebSocket();
                return;
            }

            // Login acceptance alone does not mean Authentication. That state is reached only after
            // get-info succeeds.
            if (message.Data)
            {
                SendGetInfoEnvelope();
            }
            else
            {
                OnConnectionStateChanged(ConnectionState.Disconnected, ChangeReason.WebSocketAuthError);
                WebSocketConnection.CloseWebSocket();
            }
        }

        private void HandleReceivedClientLogoutCommand(Envelope envelope, Boolean hasFailed)
        {
            // The socket is closed whatever the logout result was. The state change follows from
            // the Closed status.
            WebSocketConnection.CloseWebSocket();
        }

        private void HandleReceivedClientGetInfoCommand(Envelope message, Boolean hasFailed)
        {
            // With a status other than OK, or a payload of another type, the state stays where it
            // was, usually Connecting, and nothing is raised.
            if (!Equals(message.Meta.Status, HttpStatusCode.OK))
            {
                return;
            }
            Logger.Trace("[ClientGetInfo] received.");

            var envelope = message as Envelope<GetInfoPayload>;
            if (envelope != null)
            {
                // ClientInfo is updated first, so handlers of the Authentication event already see
                // the new info.
                ClientInfo.Update(envelope.Data);
                OnConnectionStateChanged(ConnectionState.Authentication, ChangeReason.NormalTransition);
            }
        }

        private void HandleReceivedClientCloseCommand(Envelope message, Boolean hasFailed)
        {
            Logger.Trace("[ClientClose] received.");
            // Reported as Connected, which the session handler reads as a duplicate session while
            // its session is up; the later Closed status then reports Unspecified.
            Logger.Warn("Duplicate session detected, this instance must be closed");
            OnConnectionStateChanged(ConnectionState.Connected, ChangeReason.DuplicateSession);
        }

        #endregion Callbacks

        #region Envelope Sender

        private void SendLogOutEnvelope()
        {
            var envelope = EnvelopeService.CreateEnvelope(WebSocketClientCommand.ClientLogout, ClientInfo.SessionId);
            Logger.Trace("Sending [{0}] command.", envelope.Meta.Command);
            // The reply is routed to HandleReceivedClientLogoutCommand.
            SendEnvelope(envelope, HandleReceivedClientLogoutCommand);
        }

        private void SendLoginEnvelope()
        {
            // The discarded out value is not needed here.
            var envelope = EnvelopeService.CreateEnvelope<LoginPayload>(WebSocketClientCommand.ClientLogin, ClientInfo.SessionId, out _);
            envelope.Data.Account = ClientInfo.UserName;
            envelope.Data.Password = CreatePasswordHash(ClientInfo.SessionId, ClientInfo.GetPassword());
            // The session id goes both in the envelope meta and in the payload.
            envelope.Data.SessionId = ClientInfo.SessionId;
            envelope.Meta.Language = "de";

            Logger.Trace("Sending [{0}] command.", envelope.Meta.Command);
            SendEnvelope(envelope, HandleReceivedClientLoginCommand);
        }

        private void SendGetInfoEnvelope()
        {
            var envelope = EnvelopeService.CreateEnvelope(WebSocketClientCommand.ClientGetInfo, ClientInfo.SessionId);
            envelope.Meta.Language = "de";

            Logger.Trace("Sending [{0}] command.", envelope.Meta.Command);
            // The reply goes to HandleReceivedClientGetInfoCommand, the last step before
            // Authentication.
            SendEnvelope(envelope, HandleReceivedClientGetInfoCommand);
        }

        #endregion Envelope Sender
    }
}
