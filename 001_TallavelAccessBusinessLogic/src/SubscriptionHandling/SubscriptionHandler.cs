/*
 * Keeps a reference-counted record of state-point subscriptions on top of the data layer's
 * subscription service, sending add and remove requests to that service and raising typed events
 * when tracked state points change. Callers subscribe and unsubscribe by address, singly or in
 * batches, and each call adjusts the Counter of the matching entry in currentSubscriptions before
 * deciding whether the service must be contacted. Change notifications from the service are
 * checked against the same dictionary. Known addresses raise DoNotDisturbSubscriptionChanged,
 * RedirectionStateChanged or CameraStatusChanged. Unknown ones are unsubscribed at the server for
 * the matching connected access user. When a system subscription reaches the Established state,
 * the access user's own addresses are added to the dictionary without contacting the service.
 */
namespace Tallavel.Access.BusinessLogic.SubscriptionHandling
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using Tallavel.Access.BusinessLogic.ContactHandling;
    using Tallavel.Access.BusinessLogic.VideoHandling;
    using Tallavel.Access.DataPlugin;
    using Tallavel.Access.DataPlugin.Entities;
    using Tallavel.Access.DataPlugin.Entities.StatePoint;
    using Tallavel.Access.DataPlugin.Entities.Video;
    using Tallavel.Access.DataPlugin.Services.ConnectionService;
    using Tallavel.Access.DataPlugin.Services.SubscriptionService;
    using Tallavel.Access.Logging;

    /// <inheritdoc />
    internal class SubscriptionHandler : ISubscriptionHandler
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Maps a subscription key to its Subscription, whose Counter records how many callers hold
        /// it. Every subscribe, unsubscribe and Reset path edits it, and the three state-point
        /// handlers consult it to decide whether a notification is still wanted.
        /// </summary>
        private readonly ConcurrentDictionary<string, Subscription> currentSubscriptions = new ConcurrentDictionary<string, Subscription>();

        private readonly ISubscriptionService subscriptionService;

        /// <summary>
        /// Takes the subscription service from the factory and wires its three state-point events
        /// to the handlers below. The table subscription service is created only to attach the
        /// system-subscription handler and is not kept in a field.
        /// </summary>
        public SubscriptionHandler(IDataServiceFactory dataServiceFactory)
        {
            logger.Debug("Creating ISubscriptionHandler instance.");
            subscriptionService = dataServiceFactory.CreateSubscriptionService();
            subscriptionService.DndStatePointChanged += SubscriptionService_DndStatePointChanged;
            subscriptionService.RedirectionStatePointChanged += SubscriptionService_RedirectionStatePointChanged;
            subscriptionService.CameraStatePointChanged += SubscriptionService_CameraStatePointChanged;
            dataServiceFactory.CreateTableSubscriptionService().SystemSubscriptionChanged += TableSubscriptionService_SystemSubscriptionChanged;
        }

        /// <inheritdoc />
        public event EventHandler<SubscriptionChangedEventArgs<bool>> DoNotDisturbSubscriptionChanged;

        /// <inheritdoc />
        public event EventHandler<SubscriptionChangedEventArgs<bool>> RedirectionStateChanged;

        /// <inheritdoc />
        public event EventHandler<SubscriptionChangedEventArgs<CameraStatus>> CameraStatusChanged;

        /// <inheritdoc />
        public void Reset()
        {
            // Only local bookkeeping is dropped and no remove request is sent to the service.
            // After this, the access user's own entries come back only when another Established
            // system subscription event arrives.
            currentSubscriptions.Clear();
        }

        /// <inheritdoc />
        public void RequestSystemSubscriptionUpdate()
        {
            logger.Debug("Requesting update of system subscriptions.");
            subscriptionService.AddSystemSubscriptions(false);
        }

        /// <inheritdoc />
        public void Subscribe(string address, SubscriptionType subscriptionType)
        {
            logger.Debug("Adding '{0}' subscription.", subscriptionType);
            // CreateSubscription picks the Subscription subclass by type, and its Key decides
            // which entry this call shares with earlier ones.
            var subscription = CreateSubscription(subscriptionType, address);
            var isNewSubscription = false;
            // A known key only gets its Counter raised. For every type except ContactList the
            // request is still re-sent to the service below, so a repeated CameraStatus subscribe
            // reaches the service each time while a repeated ContactList subscribe stays local.
            if (currentSubscriptions.ContainsKey(subscription.Key))
            {
                currentSubscriptions[subscription.Key].Counter += 1;
                logger.Trace("Increasing subscription key '{0}' counter '{1}'", subscription.Key, currentSubscriptions[subscription.Key].Counter);
                if (subscriptionType != SubscriptionType.ContactList)
                {
                    isNewSubscription = true;
                }
            }
            else
            {
                logger.Trace("Adding subscription key '{0}' counter '1'", subscription.Key);
                // First subscriber: the new entry is stored and the service request follows.
                currentSubscriptions.TryAdd(subscription.Key, subscription);
                isNewSubscription = true;
            }

            if (!isNewSubscription)
            {
                return;
            }

            // The request goes out for the primary AccessUser with the raw address, not the key.
            subscriptionService.AddStatePointSubscription(subscriptionService.AccessUser, address);
        }

        /// <inheritdoc />
        public void SubscribeDoorCamera(string entity)
        {
            // Builds the camera address from the primary access user's server name; server "srvA"
            // and entity "door1" give "srvA/door1/camera". UnsubscribeDoorCamera builds the same
            // string, so the two calls pair up.
            var address = subscriptionService.AccessUser.ServerName + "/" + entity + "/camera";
            Subscribe(address, SubscriptionType.CameraStatus);
        }

        /// <inheritdoc />
        public void Unsubscribe(string address, SubscriptionType subscriptionType)
        {
            // A null address is looked up under the empty string. ContactList and CallField
            // entries are looked up as "Type_address", for example "CallField_42", and the lookup
            // only succeeds if that matches the Key the entry was given.
            var key = address ?? "";
            if (subscriptionType.Equals(SubscriptionType.ContactList) || subscriptionType.Equals(SubscriptionType.CallField))
            {
                key = string.Format("{0}_{1}", subscriptionType, address);
            }

            if (currentSubscriptions.ContainsKey(key))
            {
                var subscription = currentSubscriptions[key];
                // Counter is decremented before the test. With a count of 2 it becomes 1 and the
                // method returns with nothing sent; with a count of 1 it reaches 0 and the entry
                // is removed.
                if (--subscription.Counter > 0)
                {
                    logger.Trace("Decreasing subscription key '{0}' counter '{1}'", key, currentSubscriptions[key].Counter);
                    return;
                }

                logger.Debug("Removing subscription '{0}'", key);
                currentSubscriptions.TryRemove(key, out _);
            }

            // Reached both when the last reference is removed and when the key was never tracked,
            // so an untracked address still produces a remove request.
            subscriptionService.RemoveStatePointSubscription(subscriptionService.AccessUser, address);
        }

        /// <inheritdoc />
        public void Unsubscribe(string address)
        {
            // Works like the typed overload but always uses the bare address as key. ContactList
            // and CallField entries, which the typed overload looks up under a prefixed key, are
            // therefore not matched here.
            var key = address ?? "";
            if (currentSubscriptions.ContainsKey(key))
            {
                var subscription = currentSubscriptions[key];
                if (--subscription.Counter > 0)
                {
                    logger.Trace("Decreasing subscription key '{0}' counter '{1}'", key, currentSubscriptions[key].Counter);
                    return;
                }

                currentSubscriptions.TryRemove(key, out _);
            }

            logger.Debug("Removing subscription '{0}'", key);
            subscriptionService.RemoveStatePointSubscription(subscriptionService.AccessUser, address);
        }

        /// <inheritdoc />
        public void UnsubscribeDoorCamera(string entity)
        {
            var address = subscriptionService.AccessUser.ServerName + "/" + entity + "/camera";
            Unsubscribe(address, SubscriptionType.CameraStatus);
        }

        /// <inheritdoc />
        public void Subscribe(IEnumerable<string> multiSubscriptionsToAdd)
        {
            // The input is materialised once and split against the dictionary before anything is
            // added, so the known/new split reflects the state at entry.
            var multiSubscriptions = multiSubscriptionsToAdd.ToList();
            var accessUser = subscriptionService.AccessUser;
            // A key repeated in the input but not yet stored lands twice in this array. The second
            // TryAdd below does nothing, and both copies are sent in the batch request. A repeated
            // key that is already stored gains two references.
            var newMultiSubscriptions = multiSubscriptions.Where(c => !currentSubscriptions.ContainsKey(c)).ToArray();
            // Keys already tracked only gain a reference and are not sent to the service again.
            foreach (var subscriptionKey in multiSubscriptions.Where(c => currentSubscriptions.ContainsKey(c)).ToArray())
            {
                currentSubscriptions[subscriptionKey].Counter++;
            }

            foreach (var multiSubscription in newMultiSubscriptions)
            {
                // The type for a new key is inferred from its suffix: ending in "dnd" gives
                // DotNotDisturb, ending in "redir" gives Redirection, and anything else gives
                // Presence. That choice decides whether a bool or a ContactStatus value
                // subscription is created.
                var subType = SubscriptionType.Presence;
                if (multiSubscription.EndsWith("dnd"))
                {
                    subType = SubscriptionType.DotNotDisturb;
                }
                else if (multiSubscription.EndsWith("redir"))
                {
                    subType = SubscriptionType.Redirection;
                }

                var subscription = CreateSubscription(subType, multiSubscription);
                currentSubscriptions.TryAdd(subscription.Key, subscription);
            }

            // One batch request carries every new key, and the keys themselves are sent as
            // addresses.
            if (newMultiSubscriptions.Any())
            {
                logger.Debug("Mass subscribe for '{0}' items", newMultiSubscriptions.Length);
                subscriptionService.AddStatePointSubscription(accessUser, newMultiSubscriptions);
            }
            else
            {
                logger.Debug("No items to subscribe to.", newMultiSubscriptions.Length);
            }
        }

        /// <inheritdoc />
        public void Unsubscribe(IEnumerable<string> multiSubscriptionsToDelete)
        {
            // Unlike the single-address overloads, this one drops keys that are not in the
            // dictionary, and they never produce a remove request.
            var multiSubscriptions = multiSubscriptionsToDelete.ToList();
            var accessUser = subscriptionService.AccessUser;
            var currentMultiSubscriptions = multiSubscriptions.Where(c => currentSubscriptions.ContainsKey(c)).ToArray();
            var subscriptionsToRemove = new List<string>();
            foreach (var subscriptionKey in currentMultiSubscriptions)
            {
                // Empty keys are skipped without touching any counter.
                if (string.IsNullOrEmpty(subscriptionKey))
                {
                    continue;
                }

                var subscription = currentSubscriptions[subscriptionKey];
                // Decrement then test, as in the single overload: only entries that reach zero are
                // removed and queued.
                if (--subscription.Counter > 0)
                {
                    continue;
                }

                currentSubscriptions.TryRemove(subscriptionKey, out var _);
                // The queued value is the stored SubscriptionAddress, not the key, so an entry
                // stored under a prefixed key still sends its plain address.
                subscriptionsToRemove.Add(subscription.SubscriptionAddress);
            }

            if (subscriptionsToRemove.Any())
            {
                logger.Debug("Mass unsubscribe '{0}' items", subscriptionsToRemove.Count);
                subscriptionService.RemoveStatePointSubscription(accessUser, subscriptionsToRemove.ToArray());
            }
            else
            {
                logger.Debug("No items to unsubscribe from.", subscriptionsToRemove.Count);
            }
        }

        /// <summary>
        /// Called when the camera status has changed.
        /// </summary>
        /// <param name="e">The <see cref="SubscriptionChangedEventArgs{T}"/> instance containing the event data.</param>
        protected virtual void OnCameraStatusChanged(SubscriptionChangedEventArgs<CameraStatus> e)
        {
            // The delegate is copied into a local before the null check, so a handler removed
            // between the check and the call cannot leave a null invocation.
            var eh = CameraStatusChanged;
            logger.Trace("Invoking {0} event, with key '{1}_{2}' and status '{3}'", nameof(CameraStatusChanged), e.SystemId, e.SubscriptionAddress, e.Value);

            eh?.Invoke(this, e);
        }

        /// <summary>
        /// Called when the do not disturb subscription has changed.
        /// </summary>
        /// <param name="e">The <see cref="SubscriptionChangedEventArgs{T}"/> instance containing the event data.</param>
        protected virtual void OnDoNotDisturbSubscriptionChanged(SubscriptionChangedEventArgs<bool> e)
        {
            var eh = DoNotDisturbSubscriptionChanged;
            logger.Trace("Invoking {0} event, with key '{1}_{2}' and status '{3}'", nameof(DoNotDisturbSubscriptionChanged), e.SystemId, e.SubscriptionAddress, e.Value);

            eh?.Invoke(this, e);
        }

        /// <summary>
        /// Called when the redirection state has changed.
        /// </summary>
        /// <param name="e">The <see cref="SubscriptionChangedEventArgs{T}"/> instance containing the event data.</param>
        protected virtual void OnRedirectionStateChanged(SubscriptionChangedEventArgs<bool> e)
        {
            var eh = RedirectionStateChanged;
            logger.Trace("Invoking {0} event, with key '{1}_{2}' and status '{3}'", nameof(RedirectionStateChanged), e.SystemId, e.SubscriptionAddress, e.Value);
            eh?.Invoke(this, e);
        }

        /// <summary>
        /// Presence gets a ContactStatus value holder. ContactList, CallField and CallDetails get a
        /// plain Subscription with no value. Any other type, such as DotNotDisturb, Redirection,
        /// Doormatic, Camera or CameraStatus, falls to the default and gets a bool value holder.
        /// </summary>
        private static Subscription CreateSubscription(SubscriptionType subscriptionType, string address)
        {
            switch (subscriptionType)
            {
                case SubscriptionType.Presence:
                    return new ValueSubscription<ContactStatus>(address, subscriptionType);
                case SubscriptionType.ContactList:
                case SubscriptionType.CallField:
                case SubscriptionType.CallDetails:
                    return new Subscription { SubscriptionType = subscriptionType, SubscriptionAddress = address };

                default:
                    return new ValueSubscription<bool>(address, subscriptionType);
            }
        }

        private void TableSubscriptionService_SystemSubscriptionChanged(object sender, SystemSubscriptionChangedEventArgs e)
        {
            // Only the Established state is handled; other states leave the dictionary untouched.
            if (e.State != SystemSubscriptionState.Established)
            {
                return;
            }

            // The access user's own seven addresses are recorded locally without a service
            // request. TryAdd keeps any existing entry and its Counter, so repeated Established
            // events don't reset counts.
            var subscription = CreateSubscription(SubscriptionType.Presence, subscriptionService.AccessUser.PresenceAddress);
            currentSubscriptions.TryAdd(subscription.Key, subscription);

            subscription = CreateSubscription(SubscriptionType.Redirection, subscriptionService.AccessUser.RedirAddress);
            currentSubscriptions.TryAdd(subscription.Key, subscription);

            subscription = CreateSubscription(SubscriptionType.DotNotDisturb, subscriptionService.AccessUser.DndAddress);
            currentSubscriptions.TryAdd(subscription.Key, subscription);

            subscription = CreateSubscription(SubscriptionType.Doormatic, subscriptionService.AccessUser.DoormaticAddress);
            currentSubscriptions.TryAdd(subscription.Key, subscription);

            subscription = CreateSubscription(SubscriptionType.CallField, subscriptionService.AccessUser.EntityId);
            currentSubscriptions.TryAdd(subscription.Key, subscription);

            subscription = CreateSubscription(SubscriptionType.ContactList, subscriptionService.AccessUser.EntityId);
            currentSubscriptions.TryAdd(subscription.Key, subscription);

            subscription = CreateSubscription(SubscriptionType.CallDetails, subscriptionService.AccessUser.EntityId);
            currentSubscriptions.TryAdd(subscription.Key, subscription);
        }

        private void SubscriptionService_CameraStatePointChanged(object sender, EventArgs<StatePointDto<ServerCameraStatus>> e)
        {
            // A notification is kept if either the plain address or its legacy form with "_DVS"
            // appended is tracked.
            var key = e.Content.Address;
            var legacyCameraKey = string.Format("{0}_DVS", key);
            if (!currentSubscriptions.ContainsKey(key) && !currentSubscriptions.ContainsKey(legacyCameraKey))
            {
                logger.Warn("Key '{0}' not contained in the subscription list, removing subscription.", key);
                // An unwanted notification is answered by removing the subscription at the server,
                // but only when the system id maps to a connected access user.
                if (TryGetAccessUser(e.Content.SystemId, out var accessUser))
                {
                    subscriptionService.RemoveStatePointSubscription(accessUser, e.Content.Address);
                }

                return;
            }

            // Any value other than ServerCameraStatus.On is reported as Blocked.
            var status = CameraStatus.Blocked;
            if (e.Content.Value == ServerCameraStatus.On)
            {
                status = CameraStatus.Unblocked;
            }

            // When the legacy key is tracked, the event is labelled Camera even if the plain key
            // is also tracked; otherwise it is labelled CameraStatus. The event always carries the
            // plain address.
            var subType = currentSubscriptions.ContainsKey(legacyCameraKey)
                ? SubscriptionType.Camera
                : SubscriptionType.CameraStatus;

            OnCameraStatusChanged(
                SubscriptionChangedEventArgs<CameraStatus>.Create(
                    e.Content.SystemId,
                    e.Content.Address,
                    subType,
                    status));
        }

        private void SubscriptionService_DndStatePointChanged(object sender, EventArgs<StatePointDto<bool>> e)
        {
            var key = e.Content.Address;
            // Unknown addresses are handled the same way as in the camera handler, but only the
            // plain address is checked.
            if (!currentSubscriptions.ContainsKey(key))
            {
                logger.Warn("Key '{0}' not contained in the subscription list, removing subscription.", key);
                if (TryGetAccessUser(e.Content.SystemId, out var accessUser))
                {
                    subscriptionService.RemoveStatePointSubscription(accessUser, e.Content.Address);
                }

                return;
            }

            OnDoNotDisturbSubscriptionChanged(
                SubscriptionChangedEventArgs<bool>.Create(
                    e.Content.SystemId,
                    e.Content.Address,
                    SubscriptionType.Presence,
                    e.Content.Value));
        }

        private void SubscriptionService_RedirectionStatePointChanged(object sender, EventArgs<StatePointDto<string>> e)
        {
            var key = e.Content.Address;
            if (!currentSubscriptions.ContainsKey(key))
            {
                logger.Warn("Key '{0}' not contained in the subscription list, removing subscription.", key);
                if (TryGetAccessUser(e.Content.SystemId, out var accessUser))
                {
                    subscriptionService.RemoveStatePointSubscription(accessUser, e.Content.Address);
                }

                return;
            }

            // The redirection value arrives as a string and is reduced to a bool: any non-empty
            // string gives true, while null or empty gives false.
            OnRedirectionStateChanged(
                SubscriptionChangedEventArgs<bool>.Create(
                    e.Content.SystemId,
                    e.Content.Address,
                    SubscriptionType.Redirection,
                    !string.IsNullOrEmpty(e.Content.Value)));
        }

        private bool TryGetAccessUser(int systemId, out AccessUser accessUser)
        {
            accessUser = null;
            // Both a matching Id and IsConnected are required. On failure accessUser stays null
            // and a warning is logged.
            if (subscriptionService.AccessUsers.Any(au => au.Id.Equals(systemId) && au.IsConnected))
            {
                accessUser = subscriptionService.AccessUsers.First(au => au.Id.Equals(systemId));
                return true;
            }

            logger.Warn("No AccessUser with Id '{0}' or user was not conncected.", systemId);
            return false;
        }
    }
}
