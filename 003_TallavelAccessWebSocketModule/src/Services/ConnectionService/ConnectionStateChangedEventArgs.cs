/*
 * Carries the new connection state and its reason as event data. The constructor is private, so
 * instances come only from Create. The properties have private setters and do not change after
 * creation.
 */
using System;
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Services.ConnectionService
{
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        private ConnectionStateChangedEventArgs(ConnectionState connectionState, ChangeReason changeReason)
        {
            ConnectionState = connectionState;
            ChangeReason = changeReason;
        }

        /// <summary>
        /// Factory used by the connection service each time a real state change is raised.
        /// </summary>
        public static ConnectionStateChangedEventArgs Create(ConnectionState connectionState, ChangeReason changeReason)
        {
            return new ConnectionStateChangedEventArgs(connectionState, changeReason);
        }

        public ConnectionState ConnectionState { get; private set; }
        public ChangeReason ChangeReason { get; private set; }
    }
}
