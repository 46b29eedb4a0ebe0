/*
 * Keeps an observable list of automation view models in step with the state points of a web-socket
 * I/O service, and sends switch requests for them. Loading starts when a
 * DomainLogicHandlerInitializationRequestedMessage targets this handler. The retrieved list is
 * then merged into AutomationItemList on the dispatcher thread, subscribing added keys and
 * unsubscribing removed ones through the subscription tracking service. Update notifications then
 * change values in place. Switch requests mark an item as transitioning and record it by request
 * id, so a failed response can release it. Every change to the list happens under one shared lock.
 */
namespace Tallavel.Access.DomainLogic.Handler.AutomationHandler
{
    using Ninject.Extensions.Logging;

    using Tallavel.Access.DomainLogic.Miscellaneous;
    using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
    using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
    using Tallavel.Access.DomainLogic.Services;
    using Tallavel.Access.DomainLogic.Services.FavoritesStorage;
    using Tallavel.Access.DomainLogic.Services.SubscriptionTracking;
    using Tallavel.Access.WebSocketModule;
    using Tallavel.Access.WebSocketModule.Services.Common;
    using Tallavel.Access.WebSocketModule.Services.IoService;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Threading;

    internal sealed class AutomationHandlerImplementation : MessageEnabledBaseHandler, IAutomationHandler
    {
        #region Fields

        /// <summary>
        /// Static, so every instance of this handler shares this one lock; it guards
        /// AutomationItemList in Initialize, CleanUp, the update handler and the list merge.
        /// </summary>
        private static readonly object automationListBolt_ = new object();

        private readonly IIoService automationService_;

        private readonly IFavoritesStorageService favoritesStorageService_;

        private readonly ISubscriptionTrackingService subscriptionTrackingService_;

        /// <summary>
        /// Matches a key ending in "/door" plus at most one digit, ignoring case: "hall/Door2"
        /// matches, but "hall/door12" does not and falls through to the light check.
        /// </summary>
        private static readonly Regex doorMatcher_ = new Regex(@"/door[\d]?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Same shape as the door pattern; GetAutomationType tests it only after the door pattern
        /// fails.
        /// </summary>
        private static readonly Regex lightMatcher_ = new Regex(@"/light[\d]?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private bool isDisposed_;

        /// <summary>
        /// Maps the request id returned by SetStatePoint to the item it switches, so the response
        /// handler can find that item; it has its own lock because the switch methods and the
        /// response handler both use it.
        /// </summary>
        private readonly Dictionary<Guid, AutomationViewModel> pendingSetRequests_ = new Dictionary<Guid, AutomationViewModel>();

        #endregion

        #region Constructors and Deconstructors

        public AutomationHandlerImplementation(
            ILogger logger,
            Dispatcher dispatcher,
            SessionData sessionData,
            SharedData sharedData,
            AppCommons appCommons,
            IBusinessLogicServiceFactory businessLogicServiceFactory,
            IWebSocketUserAgent webSocketUserAgent,
            IMessageManager messageManager)
            : base(logger, dispatcher, sessionData, sharedData, appCommons, messageManager)
        {
            // The I/O service of the web-socket agent carries every request and event this handler
            // uses.
            automationService_ = webSocketUserAgent.IoService;
            favoritesStorageService_ = businessLogicServiceFactory.CreateFavoritesStorageService();
            subscriptionTrackingService_ = businessLogicServiceFactory.CreateSubscriptionTrackingService();

            // These four handlers stay attached until Dispose(true) detaches them.
            automationService_.StatePointListRetrieved +=
                AutomationService_StatePointListRetrieved;
            automationService_.StatePointSetResponseReceived +=
                AutomationService_StatePointSetResponseReceived;
            automationService_.StatePointUpdatesReceived +=
                AutomationService_StatePointUpdatesReceived;
            automationService_.SubscribeRequestResponseReceived +=
                AutomationService_SubscribeRequestResponseReceived;

            // Loading is not started here; it waits for this message, and the handler ignores
            // messages aimed at other handlers.
            messageManager.Subscribe<DomainLogicHandlerInitializationRequestedMessage>(
                this,
                DomainLogicHandlerInitializationRequestedMessageReceived);
        }

        #endregion

        public override string DisplayName => "IAutomationHandler";

        public ObservableCollection<AutomationViewModel> AutomationItemList { get; } = new ObservableCollection<AutomationViewModel>();

        public override void Initialize()
        {
            base.Initialize();

            // Clearing under the shared lock keeps it from interleaving with a running merge or
            // value update.
            lock (automationListBolt_)
            {
                AutomationItemList.Clear();
            }
        }

        public override void CleanUp()
        {
            base.CleanUp();

            lock (automationListBolt_)
            {
                AutomationItemList.Clear();
            }
        }

        public Result AddToFavorites(AutomationViewModel item)
        {
            // The item is marked only when storage succeeds, so a failed call leaves IsFavorite as
            // it was; the service result is returned unchanged.
            var result = favoritesStorageService_.AddToFavorites(item.Key);

            if (result.IsSuccess)
            {
                item.IsFavorite = true;
            }

            return result;
        }

        public Result RemoveFromFavorites(AutomationViewModel item)
        {
            var result = favoritesStorageService_.RemoveFromFavorites(item.Key);

            if (result.IsSuccess)
            {
                item.IsFavorite = false;
            }

            return result;
        }

        public Result RetrieveAutomationItemList()
        {
            // An empty Guid means no request was sent; a sent request only returns Ok here, and
            // its items arrive later through StatePointListRetrieved.
            if (Guid.Empty.Equals(automationService_.RetrieveStatePointList()))
            {
                return Result.Fail("Could not load the automation devices.");
            }

            return Result.Ok();
        }

        public Result<Guid> SwitchAutomationItem(AutomationViewModel item, bool targetState)
        {
            // Refuses a second request while one is pending for the item, so at most one switch
            // per item is in flight.
            if (item.IsTransitioning)
            {
                return Result.Fail<Guid>("ViewModel is still transitioning.");
            }

            // Set before sending so the item reports IsReadOnly as true at once.
            item.IsTransitioning = true;

            Logger.Info("Setting automation item [{0}] to [{1}]", item.Key, targetState);

            item.IsTransitioning = true;

            var requestId = automationService_.SetStatePoint(item.WrappedStatePoint, targetState);

            // No request went out, so the flag is rolled back and no pending entry is made.
            if (Guid.Empty.Equals(requestId))
            {
                item.IsTransitioning = false;
                return Result.Fail<Guid>("Unable to send the request.");
            }

            // The item is recorded only after a real request id exists; the response handler
            // removes it again.
            lock (pendingSetRequests_)
            {
                pendingSetRequests_[requestId] = item;
            }

            Logger.Trace("Request [{0}] sent.", requestId);

            return Result.Ok(requestId);
        }

        /// <summary>
        /// Same flow as the overload above, except SetStatePoint is called without a target state.
        /// </summary>
        public Result<Guid> SwitchAutomationItem(AutomationViewModel item)
        {
            if (item.IsTransitioning)
            {
                return Result.Fail<Guid>("ViewModel is still transitioning.");
            }

            item.IsTransitioning = true;

            Logger.Info("Toggling automation item [{0}]", item.Key);

            var requestId = automationService_.SetStatePoint(item.WrappedStatePoint);

            if (Guid.Empty.Equals(requestId))
            {
                item.IsTransitioning = false;
                return Result.Fail<Guid>("Unable to send the request.");
            }

            lock (pendingSetRequests_)
            {
                pendingSetRequests_[requestId] = item;
            }

            Logger.Trace("Request [{0}] sent.", requestId);

            return Result.Ok(requestId);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        private void Dispose(bool dispose)
        {
            // Makes repeated Dispose calls do nothing after the first.
            if (isDisposed_)
            {
                return;
            }

            // Only the four service events are detached here; the flag is set even when dispose is
            // false.
            if (dispose && automationService_ != null)
            {
                automationService_.StatePointListRetrieved -=
                    AutomationService_StatePointListRetrieved;
                automationService_.StatePointSetResponseReceived -=
                    AutomationService_StatePointSetResponseReceived;
                automationService_.StatePointUpdatesReceived -=
                    AutomationService_StatePointUpdatesReceived;
                automationService_.SubscribeRequestResponseReceived -=
                    AutomationService_SubscribeRequestResponseReceived;
            }

            isDisposed_ = true;
        }

        #endregion

        private void AutomationService_SubscribeRequestResponseReceived(
            object sender,
            RequestResponseEventArgs e)
        {
            Logger.Debug(
                "Subscribe/unsubscribe response for request [{0}] received, request [{1}]",
                e.RequestId,
                e.HasFailed ? "failed" : "succeeded");
        }

        private void AutomationService_StatePointUpdatesReceived(
            object sender,
            ListUpdateReceivedEventArgs<StatePointUpdate<bool>> e)
        {
            // A null list still counts toward initialization, so a missing update does not stall
            // it.
            if (e.List == null)
            {
                Logger.Warn("StatePoint update was empty.");

                VerifyHandlerInitialization(
                    InitializedHandler.AutomationHandler);

                return;
            }

            lock (automationListBolt_)
            {
                // Indexes current items by key so each update is found without scanning the list.
                var currentItemsDictionary = AutomationItemList.ToDictionary(x => x.Key, x => x);
                foreach (var updateItem in e.List)
                {
                    if (currentItemsDictionary.ContainsKey(updateItem.Address))
                    {
                        var viewModel = currentItemsDictionary[updateItem.Address];
                        // Only changed values are passed on; an equal value leaves the item
                        // untouched.
                        if (viewModel.Value != updateItem.Value)
                        {
                            Logger.Trace("Updating [{0}] automation state point", updateItem.Address);
                            // Update(bool) also clears IsTransitioning, and this is how a
                            // successful switch releases its item, because the success branch of
                            // the set response leaves the flag set.
                            viewModel.Update(updateItem.Value);
                        }
                    }
                }

                VerifyHandlerInitialization(
                    InitializedHandler.AutomationHandler);
            }
        }

        private void AutomationService_StatePointSetResponseReceived(
            object sender,
            RequestResponseEventArgs e)
        {
            AutomationViewModel requestItem;
            lock (pendingSetRequests_)
            {
                // An unknown request id leaves requestItem null; the entry is removed on both
                // success and failure.
                if (pendingSetRequests_.TryGetValue(e.RequestId, out requestItem))
                {
                    _ = pendingSetRequests_.Remove(e.RequestId);
                }
            }

            if (e.HasFailed)
            {
                Logger.Warn("Request [{0}] has failed!", e.RequestId);

                // Only a failed request releases the item here; on success it stays transitioning
                // until a value update arrives for its key.
                if (requestItem != null)
                {
                    requestItem.IsTransitioning = false;
                }
            }
            else
            {
                Logger.Trace("Request [{0}] has been executed.", e.RequestId);
            }
        }

        private void AutomationService_StatePointListRetrieved(
            object sender,
            ItemListRetrievedEventArgs<IoStatePoint> e)
        {
            // A failed retrieval still reports initialization, just as an empty update does.
            if (e.HasFailed)
            {
                Logger.Warn("Retrieval of automation state points has failed!");

                VerifyHandlerInitialization(
                    InitializedHandler.AutomationHandler);

                return;
            }

            // Keys the received points by address so they can be compared with the current keys.
            var receivedItemsDictionary = e.RetrievedItems.SafeToDictionary(x => x.Address, x => x);

            // The merge changes AutomationItemList, so it runs on the dispatcher thread; from
            // another thread it is queued and this handler returns before the list changes.
            if (Dispatcher.CheckAccess())
            {
                UpdateAutomationItemList(receivedItemsDictionary);
            }
            else
            {
                Dispatcher.InvokeAsync(() => UpdateAutomationItemList(receivedItemsDictionary));
            }
        }

        private void UpdateAutomationItemList(
            IReadOnlyDictionary<string, IoStatePoint> retrievedItemsDictionary)
        {
            lock (automationListBolt_)
            {
                var currentItemsDictionary = AutomationItemList.SafeToDictionary(x => x.Key, x => x);

                // Example: current keys {a, b} and received keys {b, c} give deleted {a}, added
                // {c} and existing {b}.
                var deletedKeyList = currentItemsDictionary.Keys.Except(retrievedItemsDictionary.Keys).ToArray();
                var addedKeyList = retrievedItemsDictionary.Keys.Except(currentItemsDictionary.Keys).ToArray();
                var existingKeyList = retrievedItemsDictionary.Keys.Intersect(currentItemsDictionary.Keys).ToArray();

                Logger.Debug("Removing [{0}] automation viewmodels.", deletedKeyList.Length);
                // Removal, in-place update and addition each take a separate key set, so no key is
                // handled twice.
                RemoveAutomationViewModels(deletedKeyList, currentItemsDictionary);

                UpdateAutomationViewModels(existingKeyList, currentItemsDictionary, retrievedItemsDictionary);

                Logger.Debug("Adding [{0}] automation viewmodels.", addedKeyList.Length);
                AddAutomationViewModels(addedKeyList, retrievedItemsDictionary);
            }
        }

        private void RemoveAutomationViewModels(
            string[] deletedKeyList,
            IDictionary<string, AutomationViewModel> currentItemsDictionary)
        {
            // Only keys that appear in the collection the tracking service returns are
            // unsubscribed; other removed items just leave the list.
            var removedSubscriptions = subscriptionTrackingService_.RemoveSubscriptions(deletedKeyList);
            var unsubscribeList = new List<IoStatePoint>();

            foreach (var deletedKey in deletedKeyList)
            {
                var currentItem = currentItemsDictionary[deletedKey];
                _ = AutomationItemList.Remove(currentItem);

                if (removedSubscriptions.Contains(deletedKey))
                {
                    unsubscribeList.Add(currentItem.WrappedStatePoint);
                }
            }

            // Sends no unsubscribe request when nothing needs one.
            if (!unsubscribeList.Any())
            {
                return;
            }

            var requestId = automationService_.UnsubscribeStatePoints(unsubscribeList);

            Logger.Debug(
                "Trying to unsubscribe from [{0}] statepoints, request id [{1}]",
                unsubscribeList.Count,
                requestId);
        }

        private void AddAutomationViewModels(
            string[] addedKeyList,
            IReadOnlyDictionary<string, IoStatePoint> receivedDictionary)
        {
            // Door takes precedence over light; a key matching neither is a plain Bool.
            AutomationType GetAutomationType(string key)
            {
                if (doorMatcher_.IsMatch(key))
                {
                    return AutomationType.Door;
                }

                if (lightMatcher_.IsMatch(key))
                {
                    return AutomationType.Light;
                }

                return AutomationType.Bool;
            }

            // As with removal, the tracking service decides which added keys lead to a subscribe
            // request.
            var addedSubscriptions = subscriptionTrackingService_.AddSubscriptions(addedKeyList);
            var subscribeList = new List<IoStatePoint>();

            foreach (var addedKey in addedKeyList)
            {
                var model = new AutomationViewModel(receivedDictionary[addedKey]);

                // The favorite flag comes from storage for each new item, so a newly listed key
                // shows its stored favorite state.
                var checkIsFavoriteResult = favoritesStorageService_.CheckIsFavorite(addedKey);
                model.IsFavorite = checkIsFavoriteResult.Value;
                model.AutomationType = GetAutomationType(addedKey);

                Logger.Trace("Adding [{0}] to AutomationItemList", addedKey);
                AutomationItemList.Add(model);

                if (addedSubscriptions.Contains(addedKey))
                {
                    subscribeList.Add(model.WrappedStatePoint);
                }
            }

            // With nothing to subscribe, initialization is reported here; when a subscribe request
            // is sent, this method leaves that report to the update and failure handlers.
            if (!subscribeList.Any())
            {
                VerifyHandlerInitialization(
                    InitializedHandler.AutomationHandler);

                return;
            }

            var requestId = automationService_.SubscribeStatePoints(subscribeList);

            Logger.Debug(
                "Trying to subscribe to [{0}] statepoints, request id [{1}]",
                subscribeList.Count,
                requestId);
        }

        private void UpdateAutomationViewModels(
            string[] existingKeyList,
            IReadOnlyDictionary<string, AutomationViewModel> currentItemsDictionary,
            IReadOnlyDictionary<string, IoStatePoint> receivedDictionary)
        {
            foreach (var existingKey in existingKeyList)
            {
                var ioStatePoint = receivedDictionary[existingKey];
                var viewModel = currentItemsDictionary[existingKey];

                // An existing item is refreshed only if its permission, label or value differs
                // from the received point.
                if (ioStatePoint.Permission != viewModel.WrappedStatePoint.Permission
                    || ioStatePoint.Label != viewModel.DisplayName || ioStatePoint.Value != viewModel.Value)
                {
                    Logger.Debug(
                        "Updating viewmodel [{0}]",
                        existingKey);

                    viewModel.Update(ioStatePoint);
                }
            }
        }

        private void DomainLogicHandlerInitializationRequestedMessageReceived(
            DomainLogicHandlerInitializationRequestedMessage message)
        {
            // The message is broadcast, so each handler checks that it is the target.
            if (message.Target != InitializedHandler.AutomationHandler)
            {
                return;
            }

            // The request id is only logged; the result arrives through StatePointListRetrieved.
            var statePointRequestId = automationService_.RetrieveStatePointList();
            Logger.Debug(
                "Loading 'AutomationStatePointList', request [{0}]",
                statePointRequestId);
        }
    }
}
