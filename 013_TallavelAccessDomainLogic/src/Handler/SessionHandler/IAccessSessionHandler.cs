using System;
using System.Globalization;
using System.Net;

namespace Tallavel.Access.DomainLogic.Handler.SessionHandler
{
    /// <summary>
    /// Logs the user on to the server (web socket, SIP register, handler initialisation) and off
    /// again; state changes are reported through AccessSessionStateChanged.
    /// </summary>
    public interface IAccessSessionHandler
    {
        event EventHandler<AccessSessionStateChangedEventArgs> AccessSessionStateChanged;

        /// <summary>
        /// Raised once the web socket and SIP are up, before the handler chain runs.
        /// </summary>
        event EventHandler ConnectionEstablished;

        SessionState State { get; }

        SessionData SessionData { get; }

        void Connect(string authenticationName, string password, IPAddress serverAddress);

        void Disconnect();

        void SetSessionCulture(CultureInfo culture);
    }
}
