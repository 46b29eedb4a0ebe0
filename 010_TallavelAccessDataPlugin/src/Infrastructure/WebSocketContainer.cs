/*
 * Holds one web socket wrapper per AccessUser in a concurrent dictionary keyed by the user object,
 * so AccessUser equality decides what counts as the same user. AddAccessUser has the entities
 * factory build a wrapper and skips users that are already present. RemoveAccessUser drops the
 * entry and throws AccessUserNotFoundException if the user is absent. Lookups work by user object
 * or by numeric id, and every lookup throws that same exception when nothing matches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using JetBrains.Annotations;
using Tallavel.Access.DataPlugin.Services;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.Logging;

namespace Tallavel.Access.DataPlugin.Infrastructure
{
    internal class WebSocketContainer : IWebSocketContainer
    {
        [NotNull]
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();
        private readonly IEntitiesFactory entitiesFactory;

        [NotNull]
        private readonly ConcurrentDictionary<AccessUser, IWebSocketWrapper> webSocketWrappers =
            new ConcurrentDictionary<AccessUser, IWebSocketWrapper>();

        public WebSocketContainer([NotNull] IEntitiesFactory entitiesFactory)
        {
            this.entitiesFactory = entitiesFactory;
            // Defaults to the neutral "de" culture. The property stays settable afterwards.
            CurrentCulture = new CultureInfo("de");
        }

        /// <summary>
        /// Each read builds a new immutable snapshot, so callers can enumerate it while users are
        /// being added or removed.
        /// </summary>
        public ImmutableDictionary<AccessUser, IWebSocketWrapper> WebSocketDictionary => webSocketWrappers.ToImmutableDictionary();
        public CultureInfo CurrentCulture { get; set; }

        public void AddAccessUser(AccessUser accessUser)
        {
            if (webSocketWrappers.ContainsKey(accessUser))
            {
                logger.Info($"Dictionary already contains AccessUser '{accessUser.Id}', skipping.");
                return;
            }

            // The wrapper is created before TryAdd. If another thread added the same user in
            // between, TryAdd fails, the error is logged and this new wrapper is not stored.
            var wrapper = entitiesFactory.CreateWebSocketWrapper(accessUser);

            if (!webSocketWrappers.TryAdd(accessUser, wrapper))
                logger.Error(
                    $"Unable to add the AccessUser '{accessUser.Id}' and its corresponding wrapper to the dictionary.");
        }

        public void RemoveAccessUser(AccessUser accessUser)
        {
            
            if (!webSocketWrappers.ContainsKey(accessUser))
            {
                logger.Error($"AccessUser '{accessUser.Id}' is not in the dictionary.");
                // Id is set on the exception so the caller can tell which user was missing. The
                // lookup methods below throw it without an Id.
                throw new AccessUserNotFoundException {Id = accessUser.Id};
            }

            if (!webSocketWrappers.TryRemove(accessUser, out var wrapper))
                logger.Error($"AccessUser '{accessUser.Id}' could not be removed from internal listing.");
        }

        public AccessUser GetAccessUser(int id)
        {
            // Matches on Id alone. If several keys share an id, First returns whichever one the
            // dictionary enumerates first.
            if (webSocketWrappers.Keys.Any(au => au.Id.Equals(id)))
                return webSocketWrappers.Keys.First(au => au.Id.Equals(id));
            throw new AccessUserNotFoundException();
        }

        /// <summary>
        /// Returns the first wrapper in dictionary enumeration order. That order is not tied to
        /// insertion order, so with several users the one returned is not defined by when it was
        /// added.
        /// </summary>
        public IWebSocketWrapper GetWebSocketWrapper()
        {
            if (webSocketWrappers.IsEmpty)
                throw new AccessUserNotFoundException();
            return webSocketWrappers.Values.First();
        }

        public IWebSocketWrapper GetWebSocketWrapper(AccessUser accessUser)
        {
            if (webSocketWrappers.ContainsKey(accessUser))
                return webSocketWrappers[accessUser];
            throw new AccessUserNotFoundException();
        }

        /// <summary>
        /// Works in two steps, id to user and then user to wrapper. A miss at either step throws
        /// AccessUserNotFoundException.
        /// </summary>
        public IWebSocketWrapper GetWebSocketWrapper(int accessUserId)
        {
            var accessUser = GetAccessUser(accessUserId);
            return GetWebSocketWrapper(accessUser);
        }
    }
}
