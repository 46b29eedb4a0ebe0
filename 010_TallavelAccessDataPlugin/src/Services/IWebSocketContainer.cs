/*
 * Holds the mapping from each AccessUser to its socket wrapper, together with a shared culture. A
 * wrapper can be looked up by user, by user id, or with no argument.
 */
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Infrastructure;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.FileService;
using Tallavel.Access.DataPlugin.Services.RecordService;
using System.Globalization;
using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.Services
{
    internal interface IWebSocketContainer
    {
        CultureInfo CurrentCulture { get; set; }
        /// <summary>
        /// An immutable dictionary, so a reference read here is a snapshot that later adds or
        /// removals do not change; read the property again to get a current view.
        /// </summary>
        System.Collections.Immutable.ImmutableDictionary<AccessUser, IWebSocketWrapper> WebSocketDictionary { get; }

        void AddAccessUser([NotNull] AccessUser accessUser);
        AccessUser GetAccessUser(int id);
        IWebSocketWrapper GetWebSocketWrapper();
        IWebSocketWrapper GetWebSocketWrapper(AccessUser accessUser);
        IWebSocketWrapper GetWebSocketWrapper(int accessUserId);
        void RemoveAccessUser([NotNull] AccessUser accessUser);
    }
}
