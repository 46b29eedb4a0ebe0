/*
 * Creates the socket objects the plugin uses. Raw web sockets are built from a connection string
 * and sub-protocol, optionally with chosen SSL protocols and a receive buffer size modifier.
 * Wrappers are each bound to one AccessUser.
 */
using System.Security.Authentication;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using JetBrains.Annotations;
using Tallavel.Access.DataPlugin.Services;

namespace Tallavel.Access.DataPlugin.Infrastructure
{
    internal interface IEntitiesFactory
    {
        [NotNull]
        IWebSocket CreateWebSocket([NotNull] string connectionString, [NotNull] string subProtocol);

        [NotNull]
        IWebSocket CreateWebSocket([NotNull] string connectionString, [NotNull] string subProtocol,
            SslProtocols sslProtocols, int receiveBufferSizeModifier);

        [NotNull]
        IWebSocketWrapper CreateWebSocketWrapper([NotNull] AccessUser accessUser);
    }
}
