using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles;

namespace Tallavel.Access.BusinessLogic.SessionHandling
{
    /// <summary>
    /// Only disconnects carry event args; SessionDataLoading and SessionConnected are plain events.
    /// </summary>
    public interface ISessionHandler
    {
        event EventHandler SessionDataLoading;

        event EventHandler SessionConnected;

        event EventHandler<SessionDisconnectedEventArgs> SessionDisconnected;

        IReadOnlyCollection<ISession> AccessSessions { get; }

        /// <summary>
        /// Settings for voice-over-ip based telephony.
        /// </summary>
        TelephonySettings TelephonySettings { get; set; }

        ISession MasterSession { get; }

        bool IsConnected { get; }

        DisconnectType DisconnectType { get; }

        /// <summary>
        /// Connects to the system.
        /// </summary>
        /// <param name="accountName">Username of the account.</param>
        /// <param name="password">Users login password.</param>
        /// <param name="server">IP address of the server.</param>
        /// <param name="networkId">The network id of system you would like to connect to.</param>
        void Connect(string accountName, string password, IPAddress server, string networkId);

        void Disconnect();

        /// <summary>
        /// DisconnectType includes ClientShutdown, the case this variant relates to.
        /// </summary>
        void DisconnectAndShutdown();

        void SetSessionCulture(CultureInfo culture);

        /// <summary>
        /// Port bounds default to -1; PortRange is the option that concerns UDP port ranges.
        /// </summary>
        void SetTelephonyConfig(TelephonyConfig config, bool enable, int startPort = -1, int endPort = -1);
    }
}
