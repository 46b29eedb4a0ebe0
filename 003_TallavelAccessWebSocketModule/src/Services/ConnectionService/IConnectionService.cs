/*
 * Describes connecting a user agent to a server by user name, password and IP address, optionally
 * over TLS, and disconnecting again. The current ConnectionState can be read at any time, and
 * ConnectionStateChanged announces changes; SetLanguage takes a culture.
 */
namespace Tallavel.Access.WebSocketModule.Services.ConnectionService
{
    using System;
    using System.Globalization;
    using System.Net;

    using Common;

    public enum ChangeReason
    {
        UserRequested,
        ServerNotFound,
        InvalidCredentials,
        ConnectionLost,
        NormalTransition,
        DuplicateSession,
        ProtocolError,
        WebSocketAuthError,
        WebSocketError,
        Requested,
        Unspecified
    }

    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
        Authentication,
        ConnectionError
    }

    public interface IConnectionService : ICommonService
    {
        event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        ConnectionState ConnectionState {
            get;
        }

        bool IsConnected {
            get;
        }

        /// <summary>
        /// TLS stays off unless useTls is passed as true.
        /// </summary>
        bool TryConnect(string userName,
            string password,
            IPAddress serverAddress,
            bool useTls = false);

        bool TryDisconnect();

        void SetLanguage(CultureInfo cultureInfo);
    }
}
