using System;
using System.Linq;
using JetBrains.Annotations;
using Tallavel.Access.DataPlugin.EventAggregator;
using Tallavel.Access.DataPlugin.EventAggregator.Messages;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.JsonService;
using Tallavel.Access.Logging;

namespace Tallavel.Access.DataPlugin.Services
{
    /// <summary>
    /// Base of every service: holds the shared socket container and the JSON service, names the
    /// users the services work for, and receives the aggregator's messages through HandleMessage.
    /// Each service subscribes itself to the message type it handles.
    /// </summary>
    internal abstract class ServiceBase : IHandle<BaseServiceMessage>, IDisposable
    {
        protected ServiceBase([NotNull] IWebSocketContainer webSocketContainer, [NotNull] IJsonService jsonService)
        {
            WebSocketContainer = webSocketContainer;
            JsonService = jsonService;
            // Named after the concrete service, so the log shows which service wrote a line.
            Logger = LogProvider.GetLogger(GetType().FullName);
        }

        /// <summary>
        /// The users added to the socket container, in no particular order. Each read takes a new
        /// snapshot.
        /// </summary>
        [NotNull, ItemNotNull]
        public AccessUser[] AccessUsers => WebSocketContainer.WebSocketDictionary.Keys.ToArray();

        /// <summary>
        /// The master user if one is marked, otherwise the only (or first) user; null while no user
        /// has been added.
        /// </summary>
        public AccessUser AccessUser
        {
            get
            {
                var accessUsers = AccessUsers;
                return accessUsers.FirstOrDefault(au => au.IsMaster) ?? accessUsers.FirstOrDefault();
            }
        }

        [NotNull]
        protected ILog Logger { get; }

        [NotNull]
        protected IWebSocketContainer WebSocketContainer { get; }

        [NotNull]
        protected IJsonService JsonService { get; }

        public abstract void HandleMessage(BaseServiceMessage message);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposing is true for an explicit Dispose; each service releases what it holds.
        /// </summary>
        protected abstract void Dispose(bool disposing);
    }
}
