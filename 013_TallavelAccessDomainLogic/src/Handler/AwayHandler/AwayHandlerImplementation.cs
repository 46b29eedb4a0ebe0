/*
 * Keeps an observable list of away (do-not-disturb) state point view models in line with the web
 * socket service, and passes on switch, favorite and subscription requests. A handler
 * initialization message aimed at the away function handler starts a list retrieval. The
 * list-retrieved event then compares the reply with the current list, removes, updates and adds
 * view models, and subscribes or unsubscribes through the subscription tracking service. Later
 * state point updates change the values of listed models, and set responses close the pending
 * switches that SwitchAwayStatePoint recorded. List changes happen under one static lock, and
 * pending switches sit in a dictionary keyed by request id that has its own lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Messages = Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.DomainLogic.Services;
using Tallavel.Access.DomainLogic.Services.FavoritesStorage;
using Tallavel.Access.DomainLogic.Services.SubscriptionTracking;
using Tallavel.Access.WebSocketModule;
using Tallavel.Access.WebSocketModule.Services.Common;
using Tallavel.Access.WebSocketModule.Services.DoNotDisturbService;
using Tallavel.Basics;

namespace Tallavel.Access.DomainLogic.Handler.AwayHandler
{
    internal sealed class AwayHandlerImplementation : MessageEnabledBaseHandler, IAwayHandler
    {
        /// <summary>
        /// Because this lock is static, every instance shares it. It guards AwayStatePointList in
        /// Initialize, CleanUp, the update handler and the list comparison.
        /// </summary>
        private static readonly object awayStatePointListBolt_ = new object();

        private readonly IDoNotDisturbService awayStatePointService_;
        private readonly IFavoritesStorageService favoritesStorageService_;
        private readonly ISubscriptionTrackingService subscriptionTrackingService_;

        private bool isDisposed_;

        /// <summary>
        /// Maps the request id returned by SetStatePoint to the view model being switched. The set
        /// response uses it to find the item and clear IsTransitioning on failure. An entry is
        /// removed when its response arrives.
        /// </summary>
        private readonly Dictionary<Guid, AwayViewModel> pendingSetRequests_ = new Dictionary<Guid, AwayViewModel>();

        public AwayHandlerImplementation(
            ILogger logger,
            Dispatcher dispatcher,
            SessionData sessionData,
            SharedData sharedData,
            AppCommons appCommons,
            IBusinessLogicServiceFactory businessLogicServiceFactory,
            IWebSocketUserAgent webSocketUserAgent,
            IMessageManager messageManager) : base(
            logger,
            dispatcher,
            sessionData,
            sharedData,
            appCommons,
            messageManager)
        {
            // The handlers attached below stay on the service until Dispose detaches them.
            awayStatePointService_ = webSocketUserAgent.DoNotDisturbService;

            favoritesStorageService_ = businessLogicServiceFactory.CreateFavoritesStorageService();
            subscriptionTrackingService_ = businessLogicServiceFactory.CreateSubscriptionTrackingService();

            awayStatePointService_.StatePointListRetrieved += AwayStatePointServiceStatePointListRetrieved;
            awayStatePointService_.StatePointSetResponseReceived += AwayStatePointService_StatePointSetResponseReceived;
            awayStatePointService_.StatePointUpdatesReceived += AwayStatePointService_StatePointUpdatesReceived;
            awayStatePointService_.SubscribeRequestResponseReceived += AwayStatePointService_SubscribeRequestResponseReceived;

            // Only messages whose Target is the away function handler lead to a list retrieval;
            // the receiver is at the end of the class.
            messageManager.Subscribe<DomainLogicHandlerInitializationRequestedMessage>(this, DomainLogicHandlerInitializationRequestedMessageReceived);
        }

        /// <summary>
        /// Raised for every set response, failed or not, with its request id, so callers can match
        /// it to the id that SwitchAwayStatePoint returned.
        /// </summary>
        public event ItemEventHandler<Guid> AwayStatePointSwitched;

        public override string DisplayName => "IAwayHandler";

        public override void Initialize()
        {
            base.Initialize();

            lock (awayStatePointListBolt_)
            {
                // Clearing the list means the next retrieval treats every received state point as
                // added.
                AwayStatePointList.Clear();
            }
        }

        public override void CleanUp()
        {
            base.CleanUp();

            lock (awayStatePointListBolt_)
            {
                AwayStatePointList.Clear();
            }
        }

        public ObservableCollection<AwayViewModel> AwayStatePointList { get; } = new ObservableCollection<AwayViewModel>();

        public Result RetrieveAwayStatePointList()
        {
            // Guid.Empty means no request was sent. Otherwise the list arrives later through
            // StatePointListRetrieved, so Ok only means the request went out.
            if (awayStatePointService_.RetrieveStatePointList() == Guid.Empty)
            {
                return Result.Fail("Could not load the automation devices.");
            }

            return Result.Ok();
        }

        public Result<Guid> SwitchAwayStatePoint(AwayViewModel item, bool targetState)
        {
            // The flag guards each item, so a second switch on the same item is refused until the
            // first one is settled.
            if (item.IsTransitioning)
            {
                return Result.Fail<Guid>("ViewModel is still transitioning.");
            }

            // Set before sending so that IsReadOnly turns true at once. It is cleared if sending
            // fails, by a failed set response, or when a state point update changes the model's
            // value.
            item.IsTransitioning = true;

            Logger.Info("Setting away state point [{0}] to [{1}]", item.Key, targetState);

            var requestId = awayStatePointService_.SetStatePoint(item.WrappedStatePoint, targetState);
            if (requestId == Guid.Empty)
            {
                item.IsTransitioning = false;
                return Result.Fail<Guid>("Unable to send the request.");
            }

            // Recorded only after a request id exists. The set response and AwayStatePointSwitched
            // carry this same id.
            lock (pendingSetRequests_)
            {
                pendingSetRequests_[requestId] = item;
            }

            Logger.Trace("Request [{0}] sent.", requestId);

            return Result.Ok(requestId);
        }

        public Result AddToFavorites(AwayViewModel item)
        {
            // IsFavorite changes only when the storage call succeeds, and the storage result is
            // returned unchanged.
            var result = favoritesStorageService_.AddToFavorites(item.Key);

            if (result.IsSuccess)
            {
                item.IsFavorite = true;
            }

            return result;
        }

        public Result RemoveFromFavorites(AwayViewModel item)
        {
            var result = favoritesStorageService_.RemoveFromFavorites(item.Key);

            if (result.IsSuccess)
            {
                item.IsFavorite = false;
            }

            return result;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The body runs once, and later calls return at once. Only the four service event handlers
        /// are detached here.
        /// </summary>
        private void Dispose(bool dispose)
        {
            if (isDisposed_)
            {
                return;
            }

            if (dispose)
            {
                if (awayStatePointService_ != null)
                {
                    awayStatePointService_.StatePointListRetrieved -= AwayStatePointServiceStatePointListRetrieved;
                    awayStatePointService_.StatePointSetResponseReceived -= AwayStatePointService_StatePointSetResponseReceived;
                    awayStatePointService_.StatePointUpdatesReceived -= AwayStatePointService_StatePointUpdatesReceived;
                    awayStatePointService_.SubscribeRequestResponseReceived -= AwayStatePointService_SubscribeRequestResponseReceived;
                }
            }

            isDisposed_ = true;
        }

        private void OnAwayStatePointSwitched(ItemEventArgs<Guid> e)
        {
            AwayStatePointSwitched?.Invoke(this, e);
        }

        private void AwayStatePointService_SubscribeRequestResponseReceived(object sender, RequestResponseEventArgs e)
        {
            Logger.Debug("Subscribe/unsubscribe response for request [{0}] received, request [{1}]", e.RequestId, e.HasFailed ? "failed" : "succeeded");
        }

        /// <summary>
        /// Updates come from the subscriptions made in AddAwayFunctionViewModels. A null list still
        /// leads to the initialization check, so that check runs on both paths.
        /// </summary>
        private void AwayStatePointService_StatePointUpdatesReceived(object sender, ListUpdateReceivedEventArgs<StatePointUpdate<bool>> e)
        {
            if (e.List == null)
            {
                Logger.Warn("StatePoint update was empty.");
                VerifyHandlerInitialization(Messages.InitializedHandler.AwayFunctionHandler);
                return;
            }

            lock (awayStatePointListBolt_)
            {
                // A snapshot keyed by address. Updates for addresses not in the list are skipped,
                // and only models whose value differs are touched. Example: the list holds A=false
                // and the update says A=true and B=true; A goes through Update(true) and B is
                // ignored.
                var currentStatePoints = this.AwayStatePointList.ToDictionary(x => x.Key, x => x);

                foreach (var statePointUpdate in e.List)
                {
                    if (currentStatePoints.ContainsKey(statePointUpdate.Address))
                    {
                        var model = currentStatePoints[statePointUpdate.Address];
                        if (model.Value != statePointUpdate.Value)
                        {
                            Logger.Trace("Updating [{0}] away state point", statePointUpdate.Address);
                            model.Update(statePointUpdate.Value);
                        }
                    }
                }

                // This is where initialization is verified after AddAwayFunctionViewModels has
                // sent a subscribe request instead of verifying it itself.
                VerifyHandlerInitialization(Messages.InitializedHandler.AwayFunctionHandler);
            }
        }

        private void AwayStatePointService_StatePointSetResponseReceived(object sender, RequestResponseEventArgs e)
        {
            AwayViewModel requestItem;
            // For an id that SwitchAwayStatePoint did not record, TryGetValue leaves requestItem
            // null, which is why the failure branch checks for null.
            lock (pendingSetRequests_)
            {
                if (pendingSetRequests_.TryGetValue(e.RequestId, out requestItem))
                {
                    _ = pendingSetRequests_.Remove(e.RequestId);
                }
            }

            if (e.HasFailed)
            {
                Logger.Warn("Request [{0}] has failed!", e.RequestId);

                // A refused switch gets no state point update, so the pending flag is cleared here.
                if (requestItem != null)
                {
                    requestItem.IsTransitioning = false;
                }
            }
            else
            {
                Logger.Trace("Request [{0}] has been executed.", e.RequestId);
            }

            // Raised on both success and failure; the event itself does not carry the outcome.
            OnAwayStatePointSwitched(e.RequestId);
        }

        private void AwayStatePointServiceStatePointListRetrieved(object sender, ItemListRetrievedEventArgs<DoNotDisturbStatePoint> e)
        {
            // A failed retrieval leaves the current list as it is, but it still reports toward
            // initialization.
            if (e.HasFailed)
            {
                Logger.Warn("Retrieval of automation state points has failed!");
                VerifyHandlerInitialization(Messages.InitializedHandler.AwayFunctionHandler);
                return;
            }

            var receivedItemsDictionary = e.RetrievedItems.SafeToDictionary(x => x.Address, x => x);

            // The comparison changes the observable list, so it runs on the dispatcher thread. It
            // runs directly if already there; otherwise it is queued with InvokeAsync and this
            // handler returns before the list changes.
            if (Dispatcher.CheckAccess())
            {
                Execute(receivedItemsDictionary);
            }
            else
            {
                Dispatcher.InvokeAsync(() => Execute(receivedItemsDictionary));
            }

            void Execute(IReadOnlyDictionary<string, DoNotDisturbStatePoint> retrievedItemsDictionary)
            {
                lock (awayStatePointListBolt_)
                {
                    // Builds three separate key sets from the snapshot: keys only in the list are
                    // removed, keys only in the reply are added, and keys in both are compared.
                    // Example: list {A, B} and reply {B, C} give A removed, B checked for changes
                    // and C added.
                    var currentItems = AwayStatePointList.SafeToDictionary(x => x.Key, x => x);

                    var deletedKeyList = currentItems.Keys
                        .Except(retrievedItemsDictionary.Keys)
                        .ToArray();

                    var addedKeyList = retrievedItemsDictionary.Keys
                        .Except(currentItems.Keys)
                        .ToArray();

                    var existingKeyList = retrievedItemsDictionary.Keys
                        .Intersect(currentItems.Keys)
                        .ToArray();

                    Logger.Debug("Removing [{0}] away viewmodels.", deletedKeyList.Length);
                    // Each helper works from the snapshot dictionaries, not the live list, so
                    // removals here do not change the added and existing key sets.
                    RemoveAwayFunctionViewModels(deletedKeyList, currentItems);

                    UpdateAwayFunctionViewModels(existingKeyList, currentItems, retrievedItemsDictionary);

                    Logger.Debug("Adding [{0}] away viewmodels.", addedKeyList.Length);
                    AddAwayFunctionViewModels(addedKeyList, retrievedItemsDictionary);
                }
            }
        }

        private void RemoveAwayFunctionViewModels(string[] deletedKeyList, IDictionary<string, AwayViewModel> currentItems)
        {
            // The tracking service returns which of these keys need an actual unsubscribe. Only
            // those state points go out, in one request, and no request is sent if there are none.
            var statePointsToUnsubscribeList = subscriptionTrackingService_.RemoveSubscriptions(deletedKeyList);

            var statePointsToUnsubscribe = new List<DoNotDisturbStatePoint>();
            foreach (var deletedKey in deletedKeyList)
            {
                var removeItem = currentItems[deletedKey];
                AwayStatePointList.Remove(removeItem);

                if (statePointsToUnsubscribeList.Contains(deletedKey))
                {
                    statePointsToUnsubscribe.Add(removeItem.WrappedStatePoint);
                }
            }

            if (statePointsToUnsubscribe.Any())
            {
                var requestId = awayStatePointService_.UnsubscribeStatePoints(statePointsToUnsubscribe);
                Logger.Debug("Trying to unsubscribe from [{0}] statepoints, request id [{1}]", statePointsToUnsubscribe.Count, requestId);
            }
        }

        private void AddAwayFunctionViewModels(string[] addedKeyList, IReadOnlyDictionary<string, DoNotDisturbStatePoint> receivedDictionary)
        {
            // In the same way, only keys returned by the tracking service are subscribed, in one
            // request. Each new model reads its favorite state from storage.
            var statePointsToSubscribeList = subscriptionTrackingService_.AddSubscriptions(addedKeyList);

            var statePointsToSubscribe = new List<DoNotDisturbStatePoint>();
            foreach (var addedKey in addedKeyList)
            {
                var newModel = new AwayViewModel(receivedDictionary[addedKey]);
                var favResult = favoritesStorageService_.CheckIsFavorite(addedKey);
                newModel.IsFavorite = favResult.Value;

                Logger.Trace("Adding [{0}] to AwayStatePointList", addedKey);
                AwayStatePointList.Add(newModel);

                if (statePointsToSubscribeList.Contains(addedKey))
                {
                    statePointsToSubscribe.Add(newModel.WrappedStatePoint);
                }
            }

            // If there is nothing to subscribe, initialization is checked right away. After a
            // subscribe request, the check is left to the state point update handler.
            if (!statePointsToSubscribe.Any())
            {
                VerifyHandlerInitialization(Messages.InitializedHandler.AwayFunctionHandler);
                return;
            }

            var requestId = awayStatePointService_.SubscribeStatePoints(statePointsToSubscribe);

            Logger.Debug("Trying to subscribe to [{0}] statepoints, request id [{1}]", statePointsToSubscribe.Count, requestId);
        }

        private void UpdateAwayFunctionViewModels(string[] existingKeyList, IDictionary<string, AwayViewModel> currentItems, IReadOnlyDictionary<string, DoNotDisturbStatePoint> receivedDictionary)
        {
            foreach (var existingKey in existingKeyList)
            {
                var newItem = receivedDictionary[existingKey];
                var currentItem = currentItems[existingKey];
                // The wrapped state point is replaced only when permission, label or value
                // changed. Other differences in the received state point are not checked.
                if ((newItem.Permission != currentItem.WrappedStatePoint.Permission) ||
                    (newItem.Label != currentItem.DisplayName) ||
                    (newItem.Value != currentItem.Value))
                {
                    Logger.Debug("Updating viewmodel [{0}]", existingKey);
                    currentItem.Update(newItem);
                }
            }
        }

        private void DomainLogicHandlerInitializationRequestedMessageReceived(DomainLogicHandlerInitializationRequestedMessage message)
        {
            // Messages meant for other handlers are ignored. The retrieval reply is handled by
            // AwayStatePointServiceStatePointListRetrieved.
            if (message.Target != Messages.InitializedHandler.AwayFunctionHandler)
            {
                return;
            }

            var requestId = awayStatePointService_.RetrieveStatePointList();

            Logger.Debug("Loading 'AwayFunctionStatePointList', request [{0}]", requestId);
        }
    }
}
