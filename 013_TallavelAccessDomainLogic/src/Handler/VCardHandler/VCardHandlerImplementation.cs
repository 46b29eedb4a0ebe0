/*
 * Keeps an observable list of VCard view models in step with VCard lists pushed by a web socket
 * VCard service. It also merges presence status and redirection state into that list and forwards
 * create, update and delete requests together with favorite changes. The constructor only wires
 * service events and an initialization message; that message starts the list subscription. Each
 * received list is diffed against the current collection under a static lock on the dispatcher
 * thread, and added or removed non-external entries drive presence subscribe and unsubscribe
 * requests through the subscription tracking service. Requests for external entries go to the
 * service and are remembered in one field, which the completion handler matches by request id; for
 * other entries a completion event is raised locally on a task. Favorite status lives in a
 * separate storage service and is reapplied to the view models on every list update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.DomainLogic.Services;
using Tallavel.Access.DomainLogic.Services.FavoritesStorage;
using Tallavel.Access.DomainLogic.Services.SubscriptionTracking;
using Tallavel.Access.WebSocketModule;
using Tallavel.Access.WebSocketModule.Services;
using Tallavel.Access.WebSocketModule.Services.Common;
using Tallavel.Access.WebSocketModule.Services.RedirectionService;
using Tallavel.Access.WebSocketModule.Services.VCardService;

namespace Tallavel.Access.DomainLogic.Handler.VCardHandler
{
    /// <summary>
    /// Relies on members inherited from the base handler, such as Logger, Dispatcher, SessionData,
    /// AppCommons and VerifyHandlerInitialization, and reports its own readiness as
    /// InitializedHandler.VCardHandler.
    /// </summary>
    internal sealed class VCardHandlerImplementation : MessageEnabledBaseHandler, IVCardHandler
    {
        /// <summary>
        /// Changed by the list diff, which runs on the dispatcher thread while holding
        /// vCardListBolt_. Entries are identified by VCardViewModel.Key, which the diff compares
        /// against the received VCard addresses.
        /// </summary>
        public ObservableCollection<VCardViewModel> VCards { get; } = new ObservableCollection<VCardViewModel>();

        /// <summary>
        /// Static, so one lock is shared by every instance of this handler. It guards VCards and
        /// userVCard_ during the diff, the status updates, the redirection updates, Initialize and
        /// CleanUp.
        /// </summary>
        private static readonly object vCardListBolt_ = new object();

        private readonly IVCardService vCardService_;

        private readonly IRedirectionService callReroutingService_;

        private readonly IFavoritesStorageService favoritesStorageService_;

        private readonly ISubscriptionTrackingService subscriptionTrackingService_;

        /// <summary>
        /// Holds the most recently sent create, update or delete request. A new request replaces
        /// it, and only a completion whose RequestId equals its RequestId is acted on.
        /// </summary>
        private VCardCrudOperationExecutedEventArgs crudOperationEventArgs_;

        /// <summary>
        /// The user's own VCard. It is chosen or built once by GetReceivedVCardDictionary and then
        /// merged into every received list until Initialize or CleanUp resets it to null.
        /// </summary>
        private VCard userVCard_;

        /// <summary>
        /// Makes repeated Dispose calls return early after the first one has detached the handlers.
        /// </summary>
        private bool isDisposed_;

        #region IVCardHandler

        /// <inheritdoc />
        public override string DisplayName => nameof(IVCardHandler);

        /// <inheritdoc />
        public event EventHandler<VCardCrudOperationExecutedEventArgs> VCardCrudOperationExecuted;

        /// <inheritdoc />
        public Result RemoveFromFavorites(VCardViewModel viewModel)
        {
            // Storage is keyed by viewModel.Key. The view model flag changes only when storage
            // succeeds, so the UI never shows a favorite state that storage did not accept.
            Result result = favoritesStorageService_.RemoveFromFavorites(viewModel.Key);

            if (result.IsSuccess)
            {
                viewModel.IsFavorite = false;
            }

            return result;
        }

        /// <inheritdoc />
        public Result AddToFavorites(VCardViewModel viewModel)
        {
            Result result = favoritesStorageService_.AddToFavorites(viewModel.Key);

            if (result.IsSuccess)
            {
                viewModel.IsFavorite = true;
            }

            return result;
        }

        /// <inheritdoc />
        public Result CreateVCard(VCardViewModel viewModel)
        {
            // The favorite is stored before the request is sent and its result is ignored. If the
            // service later reports failure, VCardService_VCardOperationCompleted removes the
            // favorite again, but only for view models with HasAddOns.
            if (viewModel.IsFavorite)
                favoritesStorageService_.AddToFavorites(viewModel.Key);

            Guid requestId = vCardService_.CreateVCard(viewModel.WrappedVCard);
            // The pending record is stored before the Guid.Empty check, so it replaces the
            // previous record even when sending fails.
            crudOperationEventArgs_ = VCardCrudOperationExecutedEventArgs.Create(
                    requestId,
                    viewModel,
                    VCardCrudOperation.Create);

            Logger.Debug("Create VCard request [{0}] with [{1}] sent.", requestId, viewModel.WrappedVCard);

            if (requestId == Guid.Empty)
                return Result.Fail("Unable to send the create command.");

            return Result.Ok();
        }

        /// <inheritdoc />
        public Result UpdateVCard(VCardViewModel viewModel)
        {
            // check if favorite status changed
            Result<bool> isFavoriteResult = favoritesStorageService_.CheckIsFavorite(viewModel.Key);
            // Storage is written only when the stored state differs from the view model. For
            // example, if IsFavorite is true and storage reports false, the key is added. If the
            // check itself fails, the favorite state is left as it is.
            if (isFavoriteResult.IsSuccess)
            {
                if (viewModel.IsFavorite && !isFavoriteResult.Value)
                {
                    favoritesStorageService_.AddToFavorites(viewModel.Key);
                }
                else if (!viewModel.IsFavorite && isFavoriteResult.Value)
                {
                    favoritesStorageService_.RemoveFromFavorites(viewModel.Key);
                }
            }

            // generate the response imitation for the UI
            if (viewModel.EntityType != VCardViewModelType.Extern)
            {
                // Non-external entries are not sent to the VCard service. A new random Guid serves
                // as the request id, and this record is never placed in crudOperationEventArgs_.
                VCardCrudOperationExecutedEventArgs eventArgs = VCardCrudOperationExecutedEventArgs.Create(
                    Guid.NewGuid(),
                    viewModel,
                    VCardCrudOperation.Update
                );

                // The caller receives Result.Ok at once. About 10 ms later the task raises
                // VCardCrudOperationExecuted, so subscribers get the event on the task's thread
                // and not on the caller's thread.
                Task.Factory.StartNew(
                    () =>
                    {
                        Thread.Sleep(10);
                        OnVCardCrudOperationExecuted(eventArgs);
                    });

                return Result.Ok();
            }

            // Only external entries reach the service. The completion arrives later through
            // VCardService_VCardOperationCompleted and is matched against the record stored on the
            // next line.
            Guid requestId = vCardService_.ModifyVCard(viewModel.WrappedVCard);
            crudOperationEventArgs_ = VCardCrudOperationExecutedEventArgs.Create(requestId, viewModel, VCardCrudOperation.Update);

            Logger.Debug("Update VCard request [{0}] with [{1}] sent.", requestId, viewModel.WrappedVCard);

            if (requestId == Guid.Empty)
                return Result.Fail("Unable to send the remove command.");

            return Result.Ok();
        }

        /// <inheritdoc />
        public Result RemoveVCard(VCardViewModel viewModel)
        {
            // The favorite is removed before the request, and IsFavorite on the view model is left
            // true. If a delete for an external entry fails, the completion handler can then use
            // that flag to add the favorite back.
            if (viewModel.IsFavorite)
            {
                favoritesStorageService_.RemoveFromFavorites(viewModel.Key);
            }

            // generate the response imitation for the UI
            if (viewModel.EntityType != VCardViewModelType.Extern)
            {
                VCardCrudOperationExecutedEventArgs eventArgs = VCardCrudOperationExecutedEventArgs.Create(
                    Guid.NewGuid(),
                    viewModel,
                    VCardCrudOperation.Delete
                );

                Task.Factory.StartNew(
                    () =>
                    {
                        Thread.Sleep(10);
                        OnVCardCrudOperationExecuted(eventArgs);
                    });

                return Result.Ok();
            }

            Guid requestId = vCardService_.DeleteVCard(viewModel.WrappedVCard);
            crudOperationEventArgs_ = VCardCrudOperationExecutedEventArgs.Create(requestId, viewModel, VCardCrudOperation.Delete);

            Logger.Debug("Remove VCard request [{0}] with id [{1}] sent.", requestId, viewModel.WrappedVCard);

            if (requestId == Guid.Empty)
                return Result.Fail("Unable to send the remove command.");

            return Result.Ok();
        }

        /// <inheritdoc />
        public Result ResolveNumber(string number, out bool isPortersDeskSupported, out byte[] image)
        {
            // Both out values are set first so they are defined on every failure return.
            isPortersDeskSupported = false;
            image = default;

            if (string.IsNullOrEmpty(number))
                return Result.Fail("Number was empty, nothing to resolve");

            // The CallNumber search runs only when no entry matched CleanPhoneNumber. The result
            // comes back through the out variable, which is why the if body is empty. For example,
            // if number "123" matches an external entry's CleanPhoneNumber, that entry is used and
            // CallNumber is never checked.
            if (!(FindVCardWithCallNumber(x => x.CleanPhoneNumber == number, out VCardViewModel vCardViewModel) ||
                  FindVCardWithCallNumber(x => x.CallNumber == number, out vCardViewModel)))
            { }

            // The value reaches null only when both searches found nothing.
            if (vCardViewModel == null)
                return Result.Fail("VCard with call number not found");

            isPortersDeskSupported = vCardViewModel.CanPortersDesk;
            image = vCardViewModel.CustomImage.ToArray();
            return Result.Ok();

            // Goes through the matches in collection order and stops at the first non-external
            // one; if every match is external, the last one is kept. For example, [extern E1,
            // intern I, extern E2] yields I, and [extern E1, extern E2] yields E2. The local
            // function reads VCards without taking vCardListBolt_.
            bool FindVCardWithCallNumber(Func<VCardViewModel, bool> predicate, out VCardViewModel matchedVCardViewModel)
            {
                // prefer an entry that is not external, else take the last match of any kind
                IEnumerable<VCardViewModel> matchesInList = VCards.Where(predicate);
                matchedVCardViewModel = null;

                foreach (VCardViewModel vcard in matchesInList)
                {
                    matchedVCardViewModel = vcard;
                    if (matchedVCardViewModel.EntityType != VCardViewModelType.Extern)
                        break;
                }

                return matchedVCardViewModel != null;
            }
        }

        #endregion // IVCardHandler

        #region Constructor

        /// <summary>
        /// Nothing is requested here. The VCard list is subscribed only when a
        /// DomainLogicHandlerInitializationRequestedMessage targeting this handler arrives.
        /// </summary>
        public VCardHandlerImplementation(
            ILogger logger,
            IBusinessLogicServiceFactory businessLogicServiceFactory,
            Dispatcher dispatcher,
            SessionData sessionData,
            SharedData sharedData,
            AppCommons appCommons,
            IWebSocketUserAgent webSocketUserAgent,
            IMessageManager messageManager)
            : base(logger, dispatcher, sessionData, sharedData, appCommons, messageManager)
        {
            favoritesStorageService_ = businessLogicServiceFactory.CreateFavoritesStorageService();
            subscriptionTrackingService_ = businessLogicServiceFactory.CreateSubscriptionTrackingService();

            vCardService_ = webSocketUserAgent.VCardService;
            callReroutingService_ = webSocketUserAgent.RedirectionService;

            vCardService_.VCardListUpdatedReceived += VCardService_VCardListUpdatedReceived;
            vCardService_.SubscribeRequestResponseReceived += VCardService_SubscribeRequestResponseReceived;
            vCardService_.StatePointUpdatesReceived += VCardService_StatePointUpdatesReceived;
            vCardService_.VCardOperationCompleted += VCardService_VCardOperationCompleted;

            callReroutingService_.StatePointListRetrieved += CallReroutingService__StatePointListRetrieved;
            callReroutingService_.StatePointUpdatesReceived += CallReroutingService__StatePointUpdatesReceived;

            // The handler method filters on message.Target, because any initialization message
            // reaches it.
            messageManager.Subscribe<DomainLogicHandlerInitializationRequestedMessage>(
                this,
                DomainLogicHandlerInitializationRequestedMessageReceived);
        }

        #endregion // Constructor

        #region Miscellaneous functions

        /// <inheritdoc />
        public override void Initialize()
        {
            base.Initialize();

            // Clearing userVCard_ makes the next list update choose or rebuild the user VCard from
            // the current SessionData.
            lock (vCardListBolt_)
            {
                VCards.Clear();
                userVCard_ = null;
            }
        }

        /// <inheritdoc />
        public override void CleanUp()
        {
            base.CleanUp();

            // Same reset as Initialize, so stale entries and the previous user VCard do not
            // survive into a later session.
            lock (vCardListBolt_)
            {
                VCards.Clear();
                userVCard_ = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches the six service event handlers on the managed path only. isDisposed_ is set on
        /// both paths.
        /// </summary>
        private void Dispose(bool dispose)
        {
            if (isDisposed_)
                return;

            if (dispose)
            {
                if (vCardService_ != null)
                {
                    vCardService_.VCardListUpdatedReceived -= VCardService_VCardListUpdatedReceived;
                    vCardService_.SubscribeRequestResponseReceived -= VCardService_SubscribeRequestResponseReceived;
                    vCardService_.StatePointUpdatesReceived -= VCardService_StatePointUpdatesReceived;
                    vCardService_.VCardOperationCompleted -= VCardService_VCardOperationCompleted;
                }

                if (callReroutingService_ != null)
                {
                    callReroutingService_.StatePointListRetrieved -= CallReroutingService__StatePointListRetrieved;
                    callReroutingService_.StatePointUpdatesReceived -= CallReroutingService__StatePointUpdatesReceived;
                }
            }

            isDisposed_ = true;
        }

        /// <summary>
        /// Runs the subscribers on whatever thread raised the event: the local task for simulated
        /// updates and deletes, or the service's event thread for real completions.
        /// </summary>
        private void OnVCardCrudOperationExecuted(VCardCrudOperationExecutedEventArgs e)
        {
            VCardCrudOperationExecuted?.Invoke(this, e);
        }

        private void VCardService_VCardListUpdatedReceived(object sender, ItemListRetrievedEventArgs<VCard> e)
        {
            // A failed list still calls VerifyHandlerInitialization, just like the other exit
            // paths, and leaves VCards untouched.
            if (e.HasFailed)
            {
                VerifyHandlerInitialization(InitializedHandler.VCardHandler);
                return;
            }

            // The dictionary, including the user VCard, is built on the calling thread before the
            // view model work is marshaled to the dispatcher.
            Dictionary<string, VCard> receivedItemsDictionary = GetReceivedVCardDictionary(e.RetrievedItems);

            // If this is not the dispatcher thread, InvokeAsync queues the diff and returns at
            // once, so this handler may return before VCards has changed.
            if (Dispatcher.CheckAccess())
                AddUpdateOrRemoveVCardViewModels(receivedItemsDictionary);
            else
                Dispatcher.InvokeAsync(() => AddUpdateOrRemoveVCardViewModels(receivedItemsDictionary));

            // Splits keys into three sets. For example, current {a, b} and received {b, c} give
            // deleted {a}, added {c} and existing {b}. It then removes, adds and updates in that
            // order while holding the lock.
            void AddUpdateOrRemoveVCardViewModels(IReadOnlyDictionary<string, VCard> retrievedItemsDictionary)
            {
                lock (vCardListBolt_)
                {
                    Dictionary<string, VCardViewModel> currentItems =
                        VCards.SafeToDictionary(
                            x => x.Key,
                            x => x);

                    string[] deletedKeys = currentItems.Keys.Except(retrievedItemsDictionary.Keys).ToArray();
                    string[] addedKeys = retrievedItemsDictionary.Keys.Except(currentItems.Keys).ToArray();
                    string[] existingKeyList = retrievedItemsDictionary.Keys.Intersect(currentItems.Keys).ToArray();

                    Logger.Debug("Removing [{0}] automation viewmodels.", deletedKeys.Length);
                    RemoveVCardViewModels(deletedKeys, currentItems);

                    Logger.Debug("Adding [{0}] automation viewmodels.", addedKeys.Length);
                    AddVCardViewModels(addedKeys, currentItems, retrievedItemsDictionary);

                    UpdateVCardViewModels(existingKeyList, currentItems, retrievedItemsDictionary);
                }
            }

            // The two dictionaries are passed with in, so they cannot be reassigned inside.
            void RemoveVCardViewModels(in IReadOnlyCollection<string> deletedKeys, in IReadOnlyDictionary<string, VCardViewModel> currentItems)
            {
                Logger.Debug(
                    "Removing [{0}] items from VCard list",
                    deletedKeys.Count);

                Collection<string> unsubscribeIds = new Collection<string>();

                foreach (string key in deletedKeys)
                {
                    Logger.Trace(
                        "Removing VCard [{0}]",
                        key);

                    if (!currentItems.ContainsKey(key))
                        continue;

                    VCardViewModel vCardItem = currentItems[key];
                    VCards.Remove(vCardItem);

                    // External entries are never subscribed in AddVCardViewModels, so only
                    // non-external keys are collected for unsubscribing.
                    if (vCardItem.EntityType != VCardViewModelType.Extern)
                        unsubscribeIds.Add(key);
                }

                if (!unsubscribeIds.Any())
                    return;

                // remove required presence subscriptions
                string[] subscribedTrackingKeys = subscriptionTrackingService_.RemoveSubscriptions(unsubscribeIds.ToArray());
                // An unsubscribe request is sent only for the keys that the tracking service
                // returns; if it returns none, no request goes out.
                if (!subscribedTrackingKeys.Any())
                    return;

                Guid requestId = vCardService_.UnsubscribePresenceStatus(subscribedTrackingKeys);

                Logger.Debug("Unsubscribing [{0}] VCard presence state points request [{1}]", subscribedTrackingKeys.Length, requestId);
            }

            void AddVCardViewModels(
                in IReadOnlyCollection<string> addedKeys,
                IReadOnlyDictionary<string, VCardViewModel> currentItems,
                in IReadOnlyDictionary<string, VCard> receivedDictionary)
            {
                Logger.Debug(
                    "Adding [{0}] items to VCard list",
                    addedKeys.Count);

                Collection<string> subscribeIds = new Collection<string>();

                // The ContainsKey check skips any key that is already shown, so an entry is never
                // added twice.
                foreach (string key in addedKeys)
                {
                    if (currentItems.ContainsKey(key))
                        continue;

                    Logger.Trace("Adding VCard [{0}]", key);

                    VCardViewModel vCardViewModel = new VCardViewModel(receivedDictionary[key]);

                    // The entry whose key equals the session's presence address is the user's own
                    // VCard.
                    if (key == SessionData.PresenceAddress)
                    {
                        vCardViewModel.IsUserVCard = true;
                    }

                    // apply the stored favorite status
                    Result<bool> isFavoriteResult = favoritesStorageService_.CheckIsFavorite(vCardViewModel.Key);
                    // The favorite state comes from storage. If the check fails, IsFavorite keeps
                    // whatever value the new view model started with.
                    if (isFavoriteResult.IsSuccess)
                    {
                        vCardViewModel.IsFavorite = isFavoriteResult.Value;
                    }

                    VCards.Add(vCardViewModel);

                    if (vCardViewModel.EntityType != VCardViewModelType.Extern)
                        subscribeIds.Add(key);
                }

                // With nothing to subscribe, initialization is verified here. Otherwise
                // verification happens later, when VCardService_StatePointUpdatesReceived runs. If
                // the tracking service reports no missing ids, this returns without either a
                // request or a verification.
                if (!subscribeIds.Any())
                {
                    VerifyHandlerInitialization(InitializedHandler.VCardHandler);
                    return;
                }

                // request the missing presence subscriptions
                string[] missingTrackingIds = subscriptionTrackingService_.AddSubscriptions(subscribeIds.ToArray());
                if (!missingTrackingIds.Any())
                    return;

                Guid requestId = vCardService_.SubscribePresenceStatus(missingTrackingIds);

                Logger.Debug("Subscribing [{0}] VCard presence state points request [{1}]", missingTrackingIds.Length, requestId);
            }

            void UpdateVCardViewModels(
                IReadOnlyCollection<string> existingKeyList,
                IReadOnlyDictionary<string, VCardViewModel> currentItems,
                IReadOnlyDictionary<string, VCard> receivedItem)
            {
                Logger.Debug(
                    "Updating [{0}] items in VCard list",
                    existingKeyList.Count);

                foreach (string key in existingKeyList)
                {
                    // The keys come from the intersection of both dictionaries, so this guard only
                    // skips keys that are missing from either one.
                    if (!currentItems.ContainsKey(key) || !receivedItem.ContainsKey(key))
                        continue;

                    Logger.Trace("Updating VCard [{0}]", key);

                    VCardViewModel vCardViewModel = currentItems[key];
                    VCard item = receivedItem[key];
                    // Update runs before the favorite is reapplied, so the stored favorite state
                    // wins over anything that Update sets.
                    vCardViewModel.Update(item);

                    // apply the stored favorite status
                    Result<bool> isFavoriteResult = favoritesStorageService_.CheckIsFavorite(vCardViewModel.Key);
                    if (isFavoriteResult.IsSuccess)
                    {
                        vCardViewModel.IsFavorite = isFavoriteResult.Value;
                    }
                }
            }
        }

        private void VCardService_StatePointUpdatesReceived(object sender, ListUpdateReceivedEventArgs<StatePointUpdate<VCardStatus>> e)
        {
            // A null list is logged and still counts toward handler initialization, so startup
            // verification is not skipped.
            if (e.List == null)
            {
                Logger.Warn("StatePoint update was empty.");
                VerifyHandlerInitialization(InitializedHandler.VCardHandler);
                return;
            }

            lock (vCardListBolt_)
            {
                Dictionary<string, VCardViewModel> currentDictionary =
                    VCards.ToDictionary(
                        x => x.Key,
                        x => x);

                // Updates for addresses that are not in VCards are ignored. An entry changes only
                // when the received status differs from its current status, which avoids needless
                // change notifications.
                foreach (StatePointUpdate<VCardStatus> update in e.List)
                {
                    if (currentDictionary.ContainsKey(update.Address))
                    {
                        VCardViewModel currentStateItem = currentDictionary[update.Address];
                        if (currentStateItem.WrappedVCard.Status != update.Value)
                        {
                            Logger.Trace("Updating [{0}] VCard status", update.Address);
                            currentStateItem.Update(update.Value);
                        }
                    }
                }

                // Initialization is verified after every status batch, not only the first one.
                VerifyHandlerInitialization(InitializedHandler.VCardHandler);
            }
        }

        private void VCardService_SubscribeRequestResponseReceived(object sender, RequestResponseEventArgs e)
        {
            Logger.Debug(
                "Subscribe/unsubscribe response for request [{0}] received, request [{1}]",
                e.RequestId,
                e.HasFailed ? "failed" : "succeeded");
        }

        private void VCardService_VCardOperationCompleted(object sender, RequestResponseEventArgs e)
        {
            // Completions for other requests are ignored, including those for requests that were
            // replaced by a later one.
            if (crudOperationEventArgs_ == null || crudOperationEventArgs_.RequestId != e.RequestId)
                return;

            // On failure this undoes the favorite change made before the request was sent. Create
            // and update remove the favorite that was added, and delete adds back the one that was
            // removed.
            if (e.HasFailed)
            {
                VCardViewModel viewModel = crudOperationEventArgs_.ViewModel;
                if (viewModel.HasAddOns)
                {
                    // create and update share the same logic, with viewmodel from view with favorite property set
                    if (crudOperationEventArgs_.CrudOperation == VCardCrudOperation.Create ||
                        crudOperationEventArgs_.CrudOperation == VCardCrudOperation.Update)
                    {
                        if (viewModel.IsFavorite && favoritesStorageService_.RemoveFromFavorites(viewModel.Key).IsFailure)
                        {
                            Logger.Warn("Unable to remove [{0}] to the favorites", viewModel.Key);
                        }
                    }
                    // remove must do the opposite
                    else if (viewModel.HasAddOns && viewModel.IsFavorite && favoritesStorageService_.AddToFavorites(viewModel.Key).IsFailure)
                    {
                        Logger.Warn("Unable to add [{0}] to the favorites", viewModel.Key);
                    }
                }
            }

            // The record's HasFailed is overwritten with the service's outcome before subscribers
            // see it.
            crudOperationEventArgs_.HasFailed = e.HasFailed;
            OnVCardCrudOperationExecuted(crudOperationEventArgs_);

            // The record stays tracked after a successful create or after any failure. It is
            // cleared only after a successful update or delete.
            if (!crudOperationEventArgs_.HasFailed && crudOperationEventArgs_.CrudOperation != VCardCrudOperation.Create)
                crudOperationEventArgs_ = null;
        }

        private void CallReroutingService__StatePointUpdatesReceived(object sender, ListUpdateReceivedEventArgs<StatePointUpdate<string>> e)
        {
            // A failed redirection update is ignored and, unlike the VCard service paths, does not
            // verify initialization.
            if (e.HasFailed)
                return;

            lock (vCardListBolt_)
            {
                foreach (StatePointUpdate<string> update in e.List)
                {
                    // A non-empty value marks the entry as redirected, and an empty or null value
                    // clears the mark.
                    UpdateVCardIsRedirected(update.Address, !string.IsNullOrEmpty(update.Value));
                }
            }
        }

        private void CallReroutingService__StatePointListRetrieved(object sender, ItemListRetrievedEventArgs<RedirectionStatePoint> e)
        {
            if (e.HasFailed)
                return;

            lock (vCardListBolt_)
            {
                // The initial list can only set entries to redirected. Entries whose value is
                // empty are left unchanged, not set to false.
                foreach (string item in e.RetrievedItems
                    .Where(x => !string.IsNullOrEmpty(x.Value))
                    .Select(x => x.Address)
                    .ToArray())
                {
                    UpdateVCardIsRedirected(item, true);
                }
            }
        }

        /// <summary>
        /// Only the first VCard whose RedirectionAddress matches is updated. Addresses that match
        /// no VCard are ignored.
        /// </summary>
        private void UpdateVCardIsRedirected(string redirectionAddress, bool isRedirected)
        {
            if (string.IsNullOrEmpty(redirectionAddress))
            {
                Logger.Warn("Param [{0}] was empty.", nameof(redirectionAddress));
                return;
            }

            VCardViewModel vCard = VCards.FirstOrDefault(x => x.RedirectionAddress == redirectionAddress);
            if (vCard != null)
            {
                vCard.IsRedirected = isRedirected;
            }
        }

        private void DomainLogicHandlerInitializationRequestedMessageReceived(DomainLogicHandlerInitializationRequestedMessage message)
        {
            if (message.Target != InitializedHandler.VCardHandler)
                return;

            // The list arrives later through VCardService_VCardListUpdatedReceived, and its diff
            // starts the presence subscriptions.
            Guid requestId = vCardService_.SubscribeVCardList();
            Logger.Debug("Subscribing to 'VCardList', request [{0}]", requestId);
        }

        private Dictionary<string, VCard> GetReceivedVCardDictionary(IReadOnlyCollection<VCard> receivedVCards)
        {
            // Keys by VCard Address, the same key that the diff compares with VCardViewModel.Key.
            Dictionary<string, VCard> receivedItemsDictionary =
                       receivedVCards.SafeToDictionary(
                           x => x.Address,
                           x => x);

            if (userVCard_ == null)
            {
                // use the users presence vcard if is ok already, and has neccessary data present
                if (SessionData.IsCtiClient &&
                    !string.IsNullOrEmpty(SessionData.PresenceAddress) &&
                    receivedItemsDictionary.TryGetValue(SessionData.PresenceAddress, out VCard ownPresence))
                {
                    Logger.Trace("User presence statepoint found in dictionary, using the provided VCard.");
                    userVCard_ = ownPresence;
                }
                // otherwise create a new presence from data stored in session
                else
                {
                    // Touchpanel apps get an Access VCard and every other app type gets a Mobile
                    // one.
                    VCardType vCardType = (AppCommons.AppType == AppType.Touchpanel ? VCardType.Access : VCardType.Mobile);
                    Logger.Trace("User presence statepoint not found in dictionary, creating new VCard.");
                    userVCard_ = new VCard
                    {
                        Address = SessionData.PresenceAddress,
                        CallNumber = SessionData.CallNumber,
                        DisplayName = SessionData.DisplayName,
                        Type = vCardType,
                        Capabilities = { RedirectionAddress = SessionData.CallReroutingAddress }
                    };
                }
            }

            // if the user vcard is in list, skip this step
            if (!receivedItemsDictionary.ContainsKey(userVCard_.Address))
                receivedItemsDictionary.Add(userVCard_.Address, userVCard_);
            // The user VCard is added when it is absent, so the diff always keeps a user entry in
            // VCards, even when the service's list leaves it out.
            return receivedItemsDictionary;
        }
        #endregion // Miscellaneous functions
    }
}
