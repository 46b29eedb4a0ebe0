/*
 * Keeps a thread-safe collection of do-not-disturb state point view models, keyed per system, and
 * keeps it in line with what the server reports. LoadDoNotDisturbStatePoints requests a list. When
 * the list arrives, the handler runs under a static lock and compares the server keys with the
 * keys held for that system. It removes missing items, updates changed ones and adds new ones with
 * their favorite flag and contact type, then raises CurrentViewModelsUpdated. Switching first
 * resolves and caches the access user for the systemId, then checks that the user is connected and
 * has write permission before sending the value. Change events from the subscription service are
 * applied only to keys already held, and only on the UI dispatcher thread.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using AutoMapper;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.FavoriteHandling;
using Tallavel.Access.DataPlugin;
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Entities.StatePoint;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.StatePointService;
using Tallavel.Access.Logging;

namespace Tallavel.Access.BusinessLogic.DoNotDisturbHandling
{
    internal class DoNotDisturbHandler : IDoNotDisturbHandler
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Static, so it is shared by every instance; only the list-received handler takes it, and
        /// the subscription handler does not.
        /// </summary>
        private static readonly object collectionUpdateLock = new object();

        private readonly IMapper mapper;
        private readonly IStatePointService statePointService;
        private readonly IConnectionService connectionService;
        private readonly IContactHandler contactHandler;
        private readonly IFavoriteHandler favoriteHandler;

        /// <summary>
        /// The user is cached after the first successful lookup and reused for the same systemId until
        /// Reset clears it.
        /// </summary>
        private AccessUser currentAccessUser;

        /// <summary>
        /// Keyed by the view model Key, which is "systemId_address"; for example, system 7 with
        /// address "x/y" gives "7_x/y". The prefix filter in the list handler relies on this form.
        /// </summary>
        private readonly ConcurrentDictionary<string, DoNotDisturbViewModel> currentStatePoints = new ConcurrentDictionary<string, DoNotDisturbViewModel>();
        /// <summary>
        /// Taken from Application.Current when the handler is constructed, so an application must
        /// already exist at that point. It is used to move subscription updates onto the UI thread.
        /// </summary>
        private readonly Dispatcher dispatcher = Application.Current.Dispatcher;

        /// <summary>
        /// Initializes a new instance of the <see cref="DoNotDisturbHandler"/> class.
        /// </summary>
        /// <param name="mapper"></param>
        /// <param name="dataServiceFactory"></param>
        /// <param name="businessHandlerFactory"></param>
        public DoNotDisturbHandler(IMapper mapper, IDataServiceFactory dataServiceFactory, IBusinessHandlerFactory businessHandlerFactory)
        {
            this.mapper = mapper;
            this.statePointService = dataServiceFactory.CreateStatePointService();
            this.connectionService = dataServiceFactory.CreateConnectionService();
            this.contactHandler = businessHandlerFactory.CreateContactHandler();
            this.favoriteHandler = businessHandlerFactory.CreateFavoriteHandler();


            // subscribe
            this.statePointService.DoNotDisturbListReceived += this.StatePointService_DoNotDisturbListReceived;
            // The subscription service is not stored; only this event subscription refers to it.
            dataServiceFactory.CreateSubscriptionService().DndStatePointChanged += this.SubscriptionService_DndStatePointChanged;
        }

        /// <inheritdoc />
        public event EventHandler<ListUpdatedEventArgs<DoNotDisturbViewModel>> CurrentViewModelsUpdated;

        /// <inheritdoc />
        public IReadOnlyCollection<DoNotDisturbViewModel> CurrentViewModels => this.currentStatePoints.Values.ToArray();

        /// <inheritdoc />
        public void LoadDoNotDisturbStatePoints()
        {
            // This local hides the cached field and reads the service's own AccessUser, so it does
            // not depend on GetPrimaryAccessUser or on Reset.
            var currentAccessUser = this.statePointService.AccessUser;
            logger.Debug("Loading DoNotDisturb statepoint list for AccessUser '{0}'", currentAccessUser);
            this.statePointService.LoadList(currentAccessUser, StatePointTypeList.DayAndNight);
        }

        /// <inheritdoc />
        public void Reset()
        {
            // Raises no CurrentViewModelsUpdated event, and the next switch call looks the user up
            // again.
            this.currentAccessUser = null;
            this.currentStatePoints.Clear();
        }

        /// <inheritdoc />
        public Task<bool> CanSwitchDoNotDisturb(int systemId, string address)
            => Task.Run(async () =>
            {
                // Runs on the thread pool. It resolves and caches the user and returns false when
                // no user has this systemId.
                if (!this.GetPrimaryAccessUser(systemId))
                {
                    return false;
                }

                // Permission is queried from the server on every call rather than taken from the
                // cached view model.
                var sp = await this.statePointService.GetStatePoint(
                     this.currentAccessUser, address).ConfigureAwait(false);
                logger.Trace("User has has '{0}' permission on statepoint '{1}'.", sp.Permission, sp.Key);

                // Only Write or WriteAck allows switching; any other permission yields false.
                return sp.Permission.Equals(ServerPermission.Write) ||
                       sp.Permission.Equals(ServerPermission.WriteAck);
            });

        /// <inheritdoc />
        public async Task<bool> SwitchDoNotDisturb(int systemId, string address, bool value)
        {
            if (!this.GetPrimaryAccessUser(systemId))
            {
                logger.Debug(nameof(AccessUser) + " with '" + systemId + "' does not exist.");
                return false;
            }

            if (!this.currentAccessUser.IsConnected)
            {
                logger.Debug("User '{0}' is invalid or not connected", systemId);
                return false;
            }

            // This resolves the user a second time, but the cache check in GetPrimaryAccessUser
            // returns at once because the systemId is the same.
            if (!await this.CanSwitchDoNotDisturb(systemId, address)
                .ConfigureAwait(false))
            {
                logger.Debug("Logged in user does not have permission to to toggle StatePoint '{1}_{0}'", address, systemId);

                return false;
            }

            // The local view model is not changed here; its value changes only when a subscription
            // event or a new list arrives.
            var sp = new StatePointDto<bool>
            {
                Address = address,
                SystemId = systemId,
                Value = value
            };

            logger.Debug("Changing DoNotDisturb '{0}' to '{1}'", address, value);
            // Not awaited, so true means the request was sent, not that the server applied it.
            this.statePointService.SetStatePoint(this.currentAccessUser, sp);
            return true;
        }

        /// <summary>
        /// Invokes the <see cref="CurrentViewModelsUpdated"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnCurrentViewModelsUpdated(ListUpdatedEventArgs<DoNotDisturbViewModel> e)
        {
            // Copying to a local keeps a concurrent unsubscribe from making the delegate null
            // between the null check and the call.
            var handler = this.CurrentViewModelsUpdated;
            logger.Trace("Invoking '{0}' event", nameof(this.CurrentViewModelsUpdated));
            handler?.Invoke(this, e);
        }

        private bool GetPrimaryAccessUser(int systemId)
        {
            // The cache is reused only for the same systemId; a different id replaces the cached
            // user, or clears it when no match is found.
            if (this.currentAccessUser != null && this.currentAccessUser.Id.Equals(systemId))
            {
                return true;
            }

            // On a miss the field becomes null, so a later call tries the lookup again.
            this.currentAccessUser = this.statePointService.AccessUsers.FirstOrDefault(id => id.Id.Equals(systemId));
            return this.currentAccessUser != null;
        }

        private void SubscriptionService_DndStatePointChanged(object sender, EventArgs<StatePointDto<bool>> e)
        {
            // Events for state points that were never in a received list are dropped.
            if (!this.currentStatePoints.ContainsKey(e.Content.Key))
            {
                // do not update since we did not query ourself
                return;
            }

            // On the UI thread the update is applied directly. Otherwise the same handler is
            // queued with BeginInvoke and passes this check when it runs.
            if (this.dispatcher.CheckAccess())
            {
                logger.Trace("Setting DND of '{0}' to '{1}'", e.Content.Key, e.Content.Value);
                var statePoint = this.currentStatePoints[e.Content.Key];
                statePoint.Update(e.Content.Value);
                // A confirmed change ends a pending transition. It sets IsReadOnly to false
                // whatever its earlier state was.
                if (statePoint.IsTransitioning)
                {
                    statePoint.IsReadOnly = false;
                    statePoint.IsTransitioning = false;
                }
            }
            else
            {
                this.dispatcher.BeginInvoke(
                    new Action<object, EventArgs<StatePointDto<bool>>>(this.SubscriptionService_DndStatePointChanged),
                    new object[] { sender, e });
            }
        }

        private void StatePointService_DoNotDisturbListReceived(object sender, GenericListQueriedEventArgs<StatePointDto<bool>> e)
        {
            lock (collectionUpdateLock)
            {
                // These are new instances; existing models are updated from them and are not
                // replaced.
                var converted = this.mapper.Map<DoNotDisturbViewModel[]>(e.Content);

                // The case-insensitive prefix "7_" keeps "7_x/y" but not "17_x/y", so other
                // systems' entries are left untouched.
                var currentSystemKeys = this.currentStatePoints.Keys.Where(
                    x => x.StartsWith($"{e.SystemId}_", StringComparison.CurrentCultureIgnoreCase)).ToArray();
                // Keys in the received list must be unique, because ToDictionary throws on a
                // duplicate.
                var currentList = e.Content.ToDictionary(x => x.Key, x => x);

                // For example, if current keys are {7_a, 7_b} and the server sends {7_b, 7_c},
                // then 7_a is removed, 7_c is added, and 7_b is checked for changes below.
                var keysToRemove = currentSystemKeys.Except(currentList.Keys);
                var onlyServerKeys = currentList.Keys.Except(currentSystemKeys);

                var removedViewModels = new List<DoNotDisturbViewModel>();


                // remove all since we are online and and the change was not present anymore
                foreach (var id in keysToRemove)
                {
                    // Removed instances are collected so the event can report them.
                    if (this.currentStatePoints.TryRemove(id, out var removed))
                    {
                        removedViewModels.Add(removed);
                    }
                }

                // check for values and display names
                foreach (var pd in this.currentStatePoints.Values.Join(converted,
                    model => model.Key, dto => dto.Key, (model, dto) => new { ViewModel = model, Dto = dto }
                ).Where(pd =>
                    pd.ViewModel.Key.Equals(pd.Dto.Key, StringComparison.CurrentCultureIgnoreCase) &&
                    (!pd.ViewModel.Value.Equals(pd.Dto.Value) || // changed value
                     !pd.ViewModel.DisplayName.Equals(pd.Dto.DisplayName, StringComparison.CurrentCulture) || //changed displayname
                     !pd.ViewModel.IsReadOnly.Equals(pd.Dto.IsReadOnly)) // changed permission
                ).ToArray())
                {
                    // update
                    pd.ViewModel.DisplayName = pd.Dto.DisplayName;
                    // IsReadOnly is set before Update because Update restores the read-only state
                    // it found, which keeps the new permission.
                    pd.ViewModel.IsReadOnly = pd.Dto.IsReadOnly;
                    pd.ViewModel.Update(pd.Dto.Value);
                }

                // The new models are the converted instances whose key was not held before.
                var toAdd = converted.Where(x => onlyServerKeys.Contains(x.Key)).ToArray();

                // check for new
                foreach (var model in toAdd)
                {
                    if (model == null)
                    {
                        continue;
                    }

                    // The model is added before it is enriched, so CurrentViewModels can expose it
                    // while its favorite flag and contact type are still being set.
                    this.currentStatePoints.TryAdd(model.Key, model);
                    model.IsFavorite = this.favoriteHandler.IsFavorite(model.Key);

                    // EntityId is the second '/'-separated part of the address, so the address
                    // must contain a '/'.
                    var contactViewModel = this.contactHandler.ResolveContactViewModel(model.SystemId, model.EntityId);
                    if (contactViewModel == null)
                    {
                        // it may be the concierge or service sp
                        var user = this.connectionService.AccessUsers.FirstOrDefault();
                        // If there is no contact, the address is compared with the DndAddress of
                        // the first connection user; if it does not match, ContactType keeps its
                        // mapped value.
                        if (user != null && model.Address.Equals(user.DndAddress, StringComparison.CurrentCultureIgnoreCase))
                        {
                            model.ContactType = user.IsConciergeAccount ? ContactType.Concierge : ContactType.Service;
                        }
                    }
                    else
                    {
                        model.ContactType = contactViewModel.ContactType;
                    }
                }

                // Raised inside the lock. The event lists only added and removed items; items
                // updated in place are not reported, and the third list is always empty.
                this.OnCurrentViewModelsUpdated(ListUpdatedEventArgs<DoNotDisturbViewModel>.Create(toAdd, removedViewModels.ToArray(), System.Array.Empty<DoNotDisturbViewModel>()));
            }
        }
    }
}
