using JetBrains.Annotations;

using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Entities.Record;
using Tallavel.Access.DataPlugin.EventAggregator;
using Tallavel.Access.DataPlugin.EventAggregator.Messages;
using Tallavel.Access.DataPlugin.Infrastructure;

using System;
using System.Globalization;
using Ninject;

using Tallavel.Access.DataPlugin.Services.JsonService;
using Tallavel.Access.DataPlugin.Services.RecordService;
using SuperSocket.ClientEngine;
using WebSocket4Net;

namespace Tallavel.Access.DataPlugin.Services.ConnectionService
{
    /// <summary>
    /// Connect and Disconnect return nothing, so every outcome arrives through these three events,
    /// with a ConnectionFailedCause or a ConnectionCancelledCause as the reason.
    /// </summary>
    public interface IConnectionService
    {
        event EventHandler<ConnectionEventArgs> ConnectionSuccessful;
        event EventHandler<ConnectionFailedEventArgs> ConnectionFailed;
        event EventHandler<ConnectionCancelledEventArgs> ConnectionCancelled;

        /// <summary>
        /// Gets the list that contains the currently connected access users.
        /// </summary>
        /// <value>
        /// The list that contains the currently connected access users.
        /// </value>
        [NotNull, ItemNotNull]
        AccessUser[] AccessUsers { get; }

        /// <summary>
        /// Gets or sets the connect timeout.
        /// </summary>
        /// <value>
        /// The connect timeout.
        /// </value>
        int ConnectTimeout { get; set; }

        /// <summary>
        /// Gets or sets the server connect timeout.
        /// </summary>
        /// <value>
        /// The server connect timeout.
        /// </value>
        int ServerConnectTimeout { get; set; }

        /// <summary>
        /// Gets the current culture.
        /// </summary>
        /// <value>
        /// The current culture.
        /// </value>
        CultureInfo CurrentCulture { get; }

        /// <summary>
        /// Adds given <see cref="AccessUser"/> instance.
        /// </summary>
        /// <param name="accessUser">The access user that should be added.</param>
        void AddAccessUser([NotNull] AccessUser accessUser);

        /// <summary>
        /// Tries to connects a <see cref="AccessUser"/> to an access user server.
        /// </summary>
        /// <param name="accessUser">The access user that should be connected.</param>
        void Connect([NotNull] AccessUser accessUser);

        void Disconnect([NotNull] AccessUser accessUser);
        /// <summary>
        /// On this interface CurrentCulture has no setter, so this method is how callers change it.
        /// </summary>
        void SetCulture(CultureInfo cultureInfo);
    }

    /// <summary>
    /// Values start at 100 and are explicit, so reordering members keeps their numbers; a default
    /// value of 0 matches no member.
    /// </summary>
    public enum ConnectionFailedCause
    {
        InvalidCredentials = 100,
        ServerUnreachable = 101,
        NoProtocolResponse = 102,
        InvalidDeviceType = 103,
        // Names the business logic uses for the same members.
        IncorrectCredentials = InvalidCredentials,
        InvalidDevice = InvalidDeviceType
    }

    /// <summary>
    /// Values are implicit from 0, so a default cause is AccessUserDisconnected and reordering
    /// changes the numbers.
    /// </summary>
    public enum ConnectionCancelledCause
    {
        AccessUserDisconnected,
        ServerConnectionLost,
        DuplicateSession,
        // Names the business logic uses for the same members.
        ConnectionLost = ServerConnectionLost
    }
}
