/*
 * Keeps an observable list of call-rerouting view models in step with the redirection state points
 * served by the web socket redirection service. A load starts from
 * RetrieveCallReroutingViewModelItemList or from an initialization-request message. The
 * list-retrieved event then compares the received points with the current list on the dispatcher
 * thread: it removes, updates and adds view models, and subscribes or unsubscribes state points as
 * the subscription tracking service reports. Later value pushes arrive through the updates event
 * and change matching view models in place. Activate and Deactivate persist a routing value
 * locally before asking the service to set the state point. One static lock guards the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Basics;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.DomainLogic.Services;
using Tallavel.Access.DomainLogic.Services.CallReroutingStorageService;
using Tallavel.Access.DomainLogic.Services.FavoritesStorage;
using Tallavel.Access.DomainLogic.Services.SubscriptionTracking;
using Tallavel.Access.WebSocketModule;
using Tallavel.Access.WebSocketModule.Services.Common;
using Tallavel.Access.WebSocketModule.Services.RedirectionService;

namespace Tallavel.Access.DomainLogic.Handler.CallReroutingHandler
{
    /// <summary>
    ///     The implementation part of the <see cref="ICallReroutingHandler" />.
    /// </summary>
    /// <seealso cref="Tallavel.Access.DomainLogic.Handler.MessageEnabledBaseHandler" />
    /// <seealso cref="ICallReroutingHandler" />
    internal sealed class CallReroutingHandlerImplementation : MessageEnabledBaseHandler, ICallReroutingHandler
    {
        #region Private Fields

        /// <summary>
        /// Static, so every instance shares this one lock; every clear, diff and update pass over
        /// CallReroutingViewModelItemList runs inside it.
        /// </summary>
        private static readonly object callReroutingFunctionListBolt_ = new object();

        /// <summary>
        /// Taken from the web socket user agent; all state point reads, writes, subscriptions and
        /// unsubscriptions go through this service.
        /// </summary>
        private readonly IRedirectionService callReroutingService_;

        /// <summary>
        ///     The <see cref="IFavoritesStorageService" />
        /// </summary>
        private readonly IFavoritesStorageService favoritesStorageService_;

        /// <summary>
        ///     The <see cref="ISubscriptionTrackingService" />
        /// </summary>
        private readonly ISubscriptionTrackingService subscriptionTrackingService_;

        /// <summary>
        ///     The <see cref="ICallReroutingStorageService" />
        /// </summary>
        private readonly ICallReroutingStorageService callReroutingStorageService_;

        /// <summary>
        ///     Whether this object has been dispoed.
        /// </summary>
        private bool isDisposed_;

        #endregion
        /// <summary>
        ///     Initializes a new instance of the <see cref="CallReroutingHandlerImplementation" /> class.
        /// </summary>
        /// <param name="logger">The <see cref="ILogger" />-instance.</param>
        /// <param name="dispatcher">The <see cref="Dispatcher" />-instance.</param>
        /// <param name="sessionData">The <see cref="SessionData" />-instance.</param>
        /// <param name="sharedData">The <see cref="SharedData" />-instance.</param>
        /// <param name="appCommons">The <see cref="AppCommons" />-instance.</param>
        /// <param name="webSocketUserAgent">The <see cref="IWebSocketUserAgent" />.</param>
        /// <param name="businessLogicServiceFactory">The <see cref="IBusinessLogicServiceFactory" />-instance.</param>
        /// <param name="messageManager">The message manager <see cref="IMessageManager" />-instance.</param>
        public CallReroutingHandlerImplementation(
         ILogger logger,
            Dispatcher dispatcher,
         SessionData sessionData,
         SharedData sharedData,
         AppCommons appCommons,
         IBusinessLogicServiceFactory businessLogicServiceFactory,
         IWebSocketUserAgent webSocketUserAgent,
         IMessageManager messageManager)
            : base(
                logger,
                dispatcher,
                sessionData,
                sharedData,
                appCommons,
                messageManager)
        {
            // The services are created before the event wiring below because the handlers use the
            // storage, favorites and tracking services as soon as events arrive.
            callReroutingService_ = webSocketUserAgent.RedirectionService;
            favoritesStorageService_ = businessLogicServiceFactory.CreateFavoritesStorageService();
            subscriptionTrackingService_ = businessLogicServiceFactory.CreateSubscriptionTrackingService();
            callReroutingStorageService_ = businessLogicServiceFactory.CreateCallReroutingStorageService();

            // These four handlers stay attached until Dispose detaches them.
            callReroutingService_.StatePointListRetrieved += CallReroutingService_StatePointListRetrieved;
            callReroutingService_.StatePointSetResponseReceived += CallReroutingService_StatePointSetResponseReceived;
            callReroutingService_.StatePointUpdatesReceived += CallReroutingService_StatePointUpdatesReceived;
            callReroutingService_.SubscribeRequestResponseReceived += CallReroutingService_SubscribeRequestResponseReceived;

            // Every initialization request reaches this handler, but only one whose Target is
            // CallReroutingHandler starts a list load.
            messageManager.Subscribe<DomainLogicHandlerInitializationRequestedMessage>(
             this,
             DomainLogicHandlerInitializationRequestedMessageReceived);
        }

        #region Public Events

        /// <summary>
        ///     The call rerouting viewmodel item switched event, raised when
        ///     the response to a state point set request has been received.
        /// </summary>
        public event ItemEventHandler<Guid>? CallReroutingViewModelItemSwitched;

        /// <summary>
        ///     The call rerouting viewmodel item updated event,
        ///     e.g. the items value or gui label have been updated.
        /// </summary>
        public event ItemEventHandler<CallReroutingViewModel>? CallReroutingViewModelUpdated;

        #endregion

        #region Public Properties

        /// <summary> 
        ///     The collection of <see cref="CallReroutingViewModel" /> instances.
        /// </summary>
        public ObservableCollection<CallReroutingViewModel> CallReroutingViewModelItemList { get; } = [];

        /// <summary>
        ///     Returns the handler name.
        /// </summary>
        public override string DisplayName => nameof(CallReroutingHandlerImplementation);

        #endregion

        #region Public Methods

        /// <summary>
        ///     Deactivates the <see cref="CallReroutingViewModel" />.
        /// </summary>
        /// <param name="viewModel">The <see cref="CallReroutingViewModel" />.</param>
        /// <remarks>
        ///     The viewmodel will be updated via the state change message,
        ///     which is received by the
        ///     <see cref="CallReroutingService_StatePointUpdatesReceived" />-method.
        /// </remarks>
        public void DeactivateCallRerouting(CallReroutingViewModel viewModel)
        {
            // An empty Value means rerouting is already off, so no request is sent.
            if (viewModel.Value == string.Empty)
            {
                Logger.Warn("Unable to deactivate the CallRerouting it is already deactivated.");
                return;
            }

            Logger.Debug("Deactivating call rerouting for state point [{0}]", viewModel.Key);

            // IsTransitioning stays true until the updates event reports a different value for
            // this key and clears it.
            viewModel.IsTransitioning = true;
            // The value being switched off is kept and persisted. AddCallReroutingViewModels reads
            // it back into StoredValue when the view model is built again.
            viewModel.StoredValue = viewModel.Value;

            if (!string.IsNullOrEmpty(viewModel.StoredValue))
            {
                Result storeRedirectionResult = callReroutingStorageService_
                 .StoreCallReroutingValue(key: viewModel.Key, value: viewModel.StoredValue);

                // A storage failure is only logged; the state point is still switched off below.
                if (storeRedirectionResult.IsFailure)
                {
                    Logger.Warn(
                     "Unable to store call rerouting value for [{0}] in the database: {1}",
                     viewModel.Key,
                     storeRedirectionResult.Error);
                }
            }

            // Setting the state point to empty switches rerouting off on the server; Value itself
            // changes only when the updates event reports it.
            callReroutingService_.SetStatePoint(viewModel.WrappedStatePoint, string.Empty);
        }

        /// <summary>
        ///     Activates the <see cref="CallReroutingViewModel" />.
        /// </summary>
        /// <param name="viewModel">The <see cref="CallReroutingViewModel" />.</param>
        /// <param name="value">The value.</param>
        public void ActivateCallRerouting(CallReroutingViewModel viewModel, string value)
        {
            // An empty value is refused here; switching rerouting off goes through
            // DeactivateCallRerouting instead.
            if (value == string.Empty)
            {
                Logger.Warn("Unable to activate the CallRerouting, the give value was empty.");
                return;
            }

            // Re-sending the value the state point already has is refused, so no request goes out.
            if (viewModel.Value == value)
            {
                Logger.Warn("Unable to update the CallRerouting, the values are the same.");
                return;
            }

            Logger.Debug("Activating call rerouting for state point [{0}], setting [{1}]", viewModel.Key, value);

            viewModel.StoredValue = value;
            viewModel.IsTransitioning = true;

            if (!string.IsNullOrEmpty(value))
            {
                // The new value is persisted under the state point key before the request; a
                // failure is logged and the request is still sent.
                Result storeRedirectionResult = callReroutingStorageService_
                 .StoreCallReroutingValue(key: viewModel.Key, value: value);

                if (storeRedirectionResult.IsFailure)
                {
                    Logger.Warn(
                     "Unable to store call rerouting value for [{0}] in the database: {1}",
                     viewModel.Key,
                     storeRedirectionResult.Error);
                }
            }

            // As with deactivation, Value and IsTransitioning are updated later by
            // CallReroutingService_StatePointUpdatesReceived, not here.
            callReroutingService_.SetStatePoint(viewModel.WrappedStatePoint, value);
        }

        /// <inheritdoc />
        public override void Initialize()
        {
            base.Initialize();

            // Clearing under the shared lock means a started session has no items until a list
            // retrieval fills it again.
            lock (callReroutingFunctionListBolt_)
            {
                CallReroutingViewModelItemList.Clear();
            }
        }

        /// <inheritdoc />
        public override void CleanUp()
        {
            base.CleanUp();

            // Same clear as in Initialize, so items from a finished session do not stay visible.
            lock (callReroutingFunctionListBolt_)
            {
                CallReroutingViewModelItemList.Clear();
            }
        }

        /// <summary>
        ///     Starts the loading of the call rerouting state point list. The
        ///     <see cref="CallReroutingService_StatePointListRetrieved" />-method
        ///     will automatically be called when the request is completed.
        /// </summary>
        /// <returns>The <see cref="Result"/>-instance.</returns>
        public Result RetrieveCallReroutingViewModelItemList()
        {
            Guid requestId = callReroutingService_.RetrieveStatePointList();

            // An empty Guid from the service means the request was not sent. Otherwise Ok only
            // confirms that it was sent; the items arrive later in
            // CallReroutingService_StatePointListRetrieved.
            if (requestId.Equals(Guid.Empty))
            {
                return Result.Fail("Could not load the call rerouting function state points.");
            }

            return Result.Ok();
        }

        /// <inheritdoc />
        public Result AddToFavorites(CallReroutingViewModel item)
        {
            var storeResult = favoritesStorageService_
             .AddToFavorites(item.Key);

            // The flag changes only on success; the storage result is returned to the caller
            // either way.
            if (storeResult.IsSuccess)
            {
                item.IsFavorite = true;
            }

            return storeResult;
        }

        /// <inheritdoc />
        public Result RemoveFromFavorites(CallReroutingViewModel item)
        {
            var removeResult = favoritesStorageService_
             .RemoveFromFavorites(item.Key);

            if (removeResult.IsSuccess)
            {
                // As in AddToFavorites, IsFavorite is cleared only when the storage call succeeds.
                item.IsFavorite = false;
            }

            return removeResult;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IDisposable Members

        private void Dispose(bool dispose)
        {
            // After the first call, further calls return at once.
            if (isDisposed_)
            {
                return;
            }

            if (dispose)
            {
                // Detaches the four handlers attached in the constructor, so the service no longer
                // calls into this instance.
                if (callReroutingService_ is not null)
                {
                    callReroutingService_.StatePointListRetrieved -= CallReroutingService_StatePointListRetrieved;
                    callReroutingService_.StatePointSetResponseReceived -= CallReroutingService_StatePointSetResponseReceived;
                    callReroutingService_.StatePointUpdatesReceived -= CallReroutingService_StatePointUpdatesReceived;
                    callReroutingService_.SubscribeRequestResponseReceived -= CallReroutingService_SubscribeRequestResponseReceived;
                }
            }

            isDisposed_ = true;
        }

        #endregion

        #region Private Methods

        private void OnCallReroutingViewModelItemSwitched(ItemEventArgs<Guid> e)
        {
            // Raised with the request id of a set request, whether that request succeeded or
            // failed.
            CallReroutingViewModelItemSwitched?.Invoke(this, e);
        }

        private void OnCallReroutingViewModelUpdated(ItemEventArgs<CallReroutingViewModel> e)
        {
            // Raised inside the list lock from the updates handler, so subscribers run while the
            // lock is held.
            CallReroutingViewModelUpdated?.Invoke(this, e);
        }

        private void CallReroutingService_SubscribeRequestResponseReceived(
         object? sender,
         RequestResponseEventArgs e)
        {
            // Only logs the outcome; view models are not changed by subscribe responses.
            Logger.Debug("Subscribe/unsubscribe response for request [{0}] received, request [{1}]", e.RequestId, e.HasFailed ? "failed" : "succeeded");
        }

        /// <summary>
        ///     Handles the state point updates send by call rerouting service,
        ///     when automation state point values have changed.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The arguments.</param>
        private void CallReroutingService_StatePointUpdatesReceived(
         object? sender,
         ListUpdateReceivedEventArgs<StatePointUpdate<string>> e)
        {
            // Even with no list, initialization is still verified, so a missing update does not
            // hold back handler initialization.
            if (e.List == null)
            {
                Logger.Warn("StatePoint update was empty.");
                VerifyHandlerInitialization(InitializedHandler.CallReroutingHandler);
                return;
            }

            lock (callReroutingFunctionListBolt_)
            {
                Logger.Trace("[{0}] updates received", e.List.Count);

                // Snapshot keyed by state point key. Unlike RetrievedItems, this uses plain
                // ToDictionary, which throws if two view models share a Key.
                var currentItems = CallReroutingViewModelItemList
                 .ToDictionary(x => x.Key, x => x);

                foreach (StatePointUpdate<string> item in e.List)
                {
                    // Updates for addresses with no view model in the list are ignored.
                    if (currentItems.ContainsKey(item.Address))
                    {
                        CallReroutingViewModel viewModel = currentItems[item.Address];

                        // Only a changed value triggers Update, the event and clearing
                        // IsTransitioning. Example: a view model at "x" that is being deactivated
                        // gets an update of "", so "x" != "" and it is updated and leaves
                        // transition. An update repeating the current value leaves IsTransitioning
                        // as it is.
                        if (viewModel.Value != item.Value)
                        {
                            Logger.Trace("Updating [{0}] redirection state point", item.Address);
                            viewModel.Update(item.Value);
                            OnCallReroutingViewModelUpdated(viewModel);
                            // Cleared only after the event, so subscribers of
                            // CallReroutingViewModelUpdated still see IsTransitioning as true.
                            viewModel.IsTransitioning = false;

                            // Only the state point matching the session's own call rerouting
                            // address drives the shortcut bar message.
                            if (item.Address == SessionData.CallReroutingAddress)
                            {
                                UpdateShortCutBarDisplay(viewModel);
                            }
                        }
                    }
                }

                // Runs after every update batch, whether or not any view model changed.
                VerifyHandlerInitialization(InitializedHandler.CallReroutingHandler);
            }
        }

        /// <summary>
        ///     Handles the state point set request response. 
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The arguments.</param>
        private void CallReroutingService_StatePointSetResponseReceived(
         object? sender,
         RequestResponseEventArgs e)
        {
            if (e.HasFailed)
            {
                Logger.Warn("Request [{0}] has failed!", e.RequestId);
            }
            else
            {
                Logger.Trace("Request [{0}] has been executed.", e.RequestId);
            }

            // Raised for both outcomes; subscribers get only the request id and cannot tell
            // failure from success.
            OnCallReroutingViewModelItemSwitched(e.RequestId);
        }

        /// <summary>
        ///     Handles all received call rerouting items.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void CallReroutingService_StatePointListRetrieved(
         object? sender,
         ItemListRetrievedEventArgs<RedirectionStatePoint> e)
        {
            // On failure the current list is left unchanged, but initialization is still verified.
            if (e.HasFailed)
            {
                Logger.Warn("Retrieval of automation state points has failed!");
                VerifyHandlerInitialization(InitializedHandler.CallReroutingHandler);
                return;
            }

            var receivedItemsDictionary = e.RetrievedItems
             .SafeToDictionary(x => x.Address, x => x);

            // The ObservableCollection is changed only on the dispatcher's thread. When called
            // from another thread, the work is queued with InvokeAsync and this handler returns
            // before it runs.
            if (Dispatcher.CheckAccess())
            {
                RetrievedItems(receivedItemsDictionary);
            }
            else
            {
                Dispatcher.InvokeAsync(() =>
                {
                    RetrievedItems(receivedItemsDictionary);
                });
            }
        }

        /// <summary>
        /// Compares current and received keys. Example: current {A, B} and received {B, C} give
        /// deleted [A], existing [B] and added [C]. Removals run first, then updates, then
        /// additions, all under the list lock.
        /// </summary>
        private void RetrievedItems(IReadOnlyDictionary<string, RedirectionStatePoint> retrievedItemsDictionary)
        {
            lock (callReroutingFunctionListBolt_)
            {
                var currentItems = CallReroutingViewModelItemList
                 .SafeToDictionary(x => x.Key, x => x);

                var deletedCallReroutingKeyList = currentItems.Keys.Except(retrievedItemsDictionary.Keys).ToArray();
                var addedCallReroutingKeyList = retrievedItemsDictionary.Keys.Except(currentItems.Keys).ToArray();
                var existingCallReroutingKeyList = retrievedItemsDictionary.Keys.Intersect(currentItems.Keys).ToArray();

                Logger.Debug("Removing [{0}] call rerouting viewmodels.", deletedCallReroutingKeyList.Length);
                RemoveCallReroutingViewModels(deletedCallReroutingKeyList, currentItems);

                UpdateCallReroutingViewModels(existingCallReroutingKeyList, currentItems, retrievedItemsDictionary);

                Logger.Debug("Adding [{0}] call rerouting.", addedCallReroutingKeyList.Length);
                AddCallReroutingViewModels(addedCallReroutingKeyList, retrievedItemsDictionary);
            }
        }

        private void RemoveCallReroutingViewModels(string[] deletedKeyList, IReadOnlyDictionary<string, CallReroutingViewModel> currentItems)
        {
            // Only keys that the tracking service returns are unsubscribed on the server; the
            // other deleted keys are just dropped from the list.
            var removedKeysWithSubscription = subscriptionTrackingService_.RemoveSubscriptions(deletedKeyList);
            List<RedirectionStatePoint> unsubscribeList = new();

            foreach (var removedKey in deletedKeyList)
            {
                // The lookup cannot miss, because deleted keys come from currentItems itself.
                CallReroutingViewModel? toBeRemoved = currentItems[removedKey];
                CallReroutingViewModelItemList.Remove(toBeRemoved);

                if (removedKeysWithSubscription.Contains(removedKey))
                {
                    unsubscribeList.Add(toBeRemoved.WrappedStatePoint);
                }
            }

            // No unsubscribe request is sent when none of the removed keys is returned by the
            // tracking service.
            if (!unsubscribeList.Any())
            {
                return;
            }

            Guid requestId = callReroutingService_.UnsubscribeStatePoints(unsubscribeList);
            Logger.Debug("Trying to unsubscribe from [{0}] statepoints, request id [{1}]", unsubscribeList.Count, requestId);
        }

        private void AddCallReroutingViewModels(
         string[] addedKeyList,
         IReadOnlyDictionary<string, RedirectionStatePoint> receivedDictionary)
        {
            // Only keys returned by AddSubscriptions are sent to SubscribeStatePoints below; the
            // others are added to the list without a subscribe request.
            var addedKeysWithoutSubscription = subscriptionTrackingService_
             .AddSubscriptions(addedKeyList);

            List<RedirectionStatePoint> subscribeList = new();

            foreach (var addedKey in addedKeyList)
            {
                CallReroutingViewModel toBeAdded = new(receivedDictionary[addedKey]);
                // Favorite state and the last persisted routing value are restored from local
                // storage; a failed lookup leaves the defaults in place.
                var isFavoriteResult = favoritesStorageService_.CheckIsFavorite(addedKey);
                if (isFavoriteResult.IsSuccess)
                {
                    toBeAdded.IsFavorite = isFavoriteResult.Value;
                }

                var currentValueResult = callReroutingStorageService_.RetrieveCallReroutingValue(addedKey);

                if (currentValueResult.IsSuccess)
                {
                    toBeAdded.StoredValue = currentValueResult.Value;
                }

                Logger.Trace("Adding [{0}] to CallReroutingViewModelItemList", addedKey);
                CallReroutingViewModelItemList.Add(toBeAdded);

                if (addedKeysWithoutSubscription.Contains(addedKey))
                {
                    subscribeList.Add(toBeAdded.WrappedStatePoint);
                }

                // A newly added state point at the session's call rerouting address refreshes the
                // shortcut bar immediately, without waiting for an update.
                if (addedKey == SessionData.CallReroutingAddress)
                {
                    UpdateShortCutBarDisplay(toBeAdded);
                }
            }

            // With nothing to subscribe, initialization is verified here. Otherwise this method
            // only sends the subscribe request and does not verify initialization.
            if (!subscribeList.Any())
            {
                VerifyHandlerInitialization(InitializedHandler.CallReroutingHandler);
                return;
            }

            Guid requestId = callReroutingService_.SubscribeStatePoints(subscribeList);
            Logger.Debug("Trying to subscribe to [{0}] state points, request id [{1}]", subscribeList.Count, requestId);
        }

        private void UpdateCallReroutingViewModels(
         IEnumerable<string> existingKeyList,
         IReadOnlyDictionary<string, CallReroutingViewModel> currentItems,
         IReadOnlyDictionary<string, RedirectionStatePoint> receivedDictionary)
        {
            foreach (var key in existingKeyList)
            {
                RedirectionStatePoint statePointModel = receivedDictionary[key];
                CallReroutingViewModel callReroutingViewModel = currentItems[key];

                // An existing view model is touched only when permission, label or value differ
                // from the received state point.
                if (statePointModel.Permission != callReroutingViewModel.WrappedStatePoint.Permission ||
                 statePointModel.Label != callReroutingViewModel.DisplayName ||
                 statePointModel.Value != callReroutingViewModel.Value)
                {
                    Logger.Debug("Updating viewmodel [{0}]", key);
                    // IsTransitioning is set around Update, so listeners notified during Update
                    // see the item as transitioning.
                    callReroutingViewModel.IsTransitioning = true;
                    callReroutingViewModel.Update(statePointModel);
                    callReroutingViewModel.IsTransitioning = false;
                }
            }
        }

        private void DomainLogicHandlerInitializationRequestedMessageReceived(
         DomainLogicHandlerInitializationRequestedMessage message)
        {
            if (message.Target != InitializedHandler.CallReroutingHandler)
            {
                return;
            }

            // Unlike RetrieveCallReroutingViewModelItemList, an empty request id is only logged
            // here, not reported as a failure.
            var requestId = callReroutingService_.RetrieveStatePointList();
            Logger.Debug("Loading 'RedirectionStatePointList', request [{0}]", requestId);
        }

        private void UpdateShortCutBarDisplay(CallReroutingViewModel? viewModel)
        {
            if (viewModel == null)
            {
                return;
            }

            bool isEnabled = false;
            bool isFollowCallEnabled = false;

            // An empty or null Value sends a message with both flags false.
            if (!string.IsNullOrEmpty(viewModel.Value))
            {
                // The value is read as comma-separated fields. Example: "a,2,b" gives enabled and
                // follow-call; "a,0,b" gives enabled only.
                var split = viewModel.Value.Split(',');

                // With fewer than three fields, no message is sent at all, so the shortcut bar
                // keeps its previous state.
                if (split.Length < 3)
                {
                    return;
                }

                isEnabled = true;

                // Field 1 must parse as an integer greater than zero; a non-numeric field counts
                // as follow-call off.
                if (int.TryParse(split[1], out int intValue)
                 && intValue > 0)
                {
                    isFollowCallEnabled = true;
                }
            }

            SendMessage(UserCallReroutingUpdatedMessage.Create(this, isEnabled, isFollowCallEnabled));
        }

        #endregion
    }
}
