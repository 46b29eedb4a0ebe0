/*
 * Keeps an observable list of door function view models in step with the state points of the
 * Doormatic web socket service, and lets callers switch them and mark them as favorites. A
 * retrieval is started by RetrieveDoorFunctionList or by an initialization message aimed at this
 * handler, and its result comes back through StatePointListRetrieved. There the list is diffed
 * against the current view models, which are removed, updated or added, and subscriptions are
 * requested or dropped as the subscription tracking service decides. Live value changes arrive
 * through StatePointUpdatesReceived, and switch requests are tracked by request id until their
 * response arrives.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.AutomationHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.DomainLogic.Services;
using Tallavel.Access.DomainLogic.Services.FavoritesStorage;
using Tallavel.Access.DomainLogic.Services.SubscriptionTracking;
using Tallavel.Access.WebSocketModule;
using Tallavel.Access.WebSocketModule.Services.Common;
using Tallavel.Access.WebSocketModule.Services.DoormaticService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;

namespace Tallavel.Access.DomainLogic.Handler.DoorFunctionHandler
{
  internal sealed class DoorFunctionHandlerImplementation : MessageEnabledBaseHandler, IDoorFunctionHandler
  {
    /// <summary>
    /// Holds one view model per state point, keyed by address; every change to it outside the
    /// constructor is made under doorFunctionListBolt_.
    /// </summary>
    public ObservableCollection<DoorFunctionViewModel> DoorFunctionList { get; } =
      new ObservableCollection<DoorFunctionViewModel>();

    /// <summary>
    /// Hooks the four Doormatic service events and the initialization message, so the handler
    /// starts reacting as soon as it is built; Dispose detaches the service events again.
    /// </summary>
    public DoorFunctionHandlerImplementation(
      ILogger logger,
      Dispatcher dispatcher,
      SessionData sessionData,
      SharedData sharedData,
      AppCommons appCommons,
      IBusinessLogicServiceFactory businessLogicServiceFactory,
      IWebSocketUserAgent webSocketUserAgent,
      IMessageManager messageManager )
      : base( logger, dispatcher, sessionData, sharedData, appCommons, messageManager )
    {
      this.doorFunctionService_ = webSocketUserAgent.DoormaticService;
      this.favoritesStorageService_ = businessLogicServiceFactory.CreateFavoritesStorageService();
      this.subscriptionTrackingService_ = businessLogicServiceFactory.CreateSubscriptionTrackingService();
      this.doorFunctionService_.StatePointListRetrieved += this.DoorFunctionService_StatePointListRetrieved;
      this.doorFunctionService_.StatePointSetResponseReceived += this.DoorFunctionService_StatePointSetResponseReceived;
      this.doorFunctionService_.StatePointUpdatesReceived += this.DoorFunctionService_StatePointUpdatesReceived;
      this.doorFunctionService_.SubscribeRequestResponseReceived += this.DoorFunctionService_SubscribeRequestResponseReceived;
      messageManager.Subscribe<DomainLogicHandlerInitializationRequestedMessage>( this,
        this.DomainLogicHandlerInitializationRequestedMessageReceived );
    }

    public event Basics.ItemEventHandler<Guid> DoorFunctionSwitched;

    private void OnDoorFunctionSwitched( Basics.ItemEventArgs<Guid> e )
    {
      // The delegate is copied to a local first, so a subscriber removed between the null check
      // and the call cannot make the call fail.
      var doorFunctionSwitched = this.DoorFunctionSwitched;
      if ( doorFunctionSwitched == null )
        return;
      doorFunctionSwitched( this, e );
    }

    private void DoorFunctionService_SubscribeRequestResponseReceived(
      object sender,
      RequestResponseEventArgs e )
    {
      this.Logger.Debug( "Subscribe/unsubscribe response for request [{0}] received, request [{1}]", e.RequestId,
        e.HasFailed ? "failed" : "succeeded" );
    }

    /// <summary>
    /// Applies pushed value changes to the matching view models; addresses with no view model are
    /// ignored, and Update is called only when the value really differs.
    /// </summary>
    private void DoorFunctionService_StatePointUpdatesReceived(
      object sender,
      ListUpdateReceivedEventArgs<StatePointUpdate<bool>> e )
    {
      // A null list is logged but still reports initialization, the same as a list that was
      // applied.
      if ( e.List == null )
      {
        this.Logger.Warn( "StatePoint update was empty." );
        this.VerifyHandlerInitialization( InitializedHandler.DoorFunctionHandler );
      }
      else
      {
        lock ( DoorFunctionHandlerImplementation.doorFunctionListBolt_ )
        {
          // ToDictionary throws if two view models share a key, so keys in the list are expected
          // to be unique.
          var viewModelDictionary = this.DoorFunctionList.ToDictionary( x => x.Key, x => x );
          foreach ( StatePointUpdate<bool> statePointUpdate in e.List )
          {
            if ( viewModelDictionary.ContainsKey( statePointUpdate.Address ) )
            {
              DoorFunctionViewModel viewModel = viewModelDictionary[ statePointUpdate.Address ];
              if ( viewModel.Value != statePointUpdate.Value )
              {
                this.Logger.Trace( "Updating [{0}] door function state point", statePointUpdate.Address );
                viewModel.Update( statePointUpdate.Value );
              }
            }
          }
          this.VerifyHandlerInitialization( InitializedHandler.DoorFunctionHandler );
        }
      }
    }

    /// <summary>
    /// Ends a switch request: the pending entry is taken out under its own lock, and
    /// DoorFunctionSwitched is raised with the request id whether the request succeeded or failed.
    /// </summary>
    private void DoorFunctionService_StatePointSetResponseReceived(
      object sender,
      RequestResponseEventArgs e )
    {
      DoorFunctionViewModel requestItem;
      lock ( this.pendingSetRequests_ )
      {
        // requestItem stays null for an id that SwitchDoorFunction never stored, and the failure
        // branch then has nothing to clear.
        if ( this.pendingSetRequests_.TryGetValue( e.RequestId, out requestItem ) )
          this.pendingSetRequests_.Remove( e.RequestId );
      }
      if ( e.HasFailed )
      {
        this.Logger.Warn( "Request [{0}] has failed!", e.RequestId );
        // A refused switch gets no state point update, so the pending flag is cleared here.
        if ( requestItem != null )
          requestItem.IsTransitioning = false;
      }
      else
        this.Logger.Trace( "Request [{0}] has been executed.", e.RequestId );
      this.OnDoorFunctionSwitched( e.RequestId );
    }

    private void DoorFunctionService_StatePointListRetrieved(
      object sender,
      ItemListRetrievedEventArgs<DoormaticStatePoint> e )
    {
      // The failure path also calls VerifyHandlerInitialization, as the success paths do.
      if ( e.HasFailed )
      {
        this.Logger.Warn( "Retrieval of automation state points has failed!" );
        this.VerifyHandlerInitialization( InitializedHandler.DoorFunctionHandler );
      }
      else
      {
        Dictionary<string, DoormaticStatePoint> receivedItemsDictionary = e.RetrievedItems.
          SafeToDictionary<DoormaticStatePoint, string, DoormaticStatePoint>( x => x.Address, x => x );
        // The list is changed on the dispatcher's thread: inline when already there, otherwise
        // queued with InvokeAsync, so the event handler can return before the list has changed.
        if ( Dispatcher.CheckAccess() )
        {
          HandleStatePointListRetrieval( receivedItemsDictionary );
        }
        else
        {
          Dispatcher
            .InvokeAsync( ()
              => HandleStatePointListRetrieval( receivedItemsDictionary ) );
        }
      }

      // Diffs current view models against the retrieved state points by key; for current {A, B}
      // and retrieved {B, C} it removes A, updates B and adds C, in that order, all under the list
      // lock.
      void HandleStatePointListRetrieval( IReadOnlyDictionary<string, DoormaticStatePoint> retrievedItemsDictionary )
      {
        lock ( DoorFunctionHandlerImplementation.doorFunctionListBolt_ )
        {
          Dictionary<string, DoorFunctionViewModel> currentDoorFunctionViewModels
            = this.DoorFunctionList.SafeToDictionary( x => x.Key, x => x );

          string[] deletedKeyList = currentDoorFunctionViewModels.Keys.Except( retrievedItemsDictionary.Keys ).ToArray();
          string[] addedKeyList = retrievedItemsDictionary.Keys.Except( currentDoorFunctionViewModels.Keys ).ToArray();
          string[] existingKeyList = retrievedItemsDictionary.Keys.Intersect( currentDoorFunctionViewModels.Keys ).ToArray();

          this.Logger.Debug( "Removing [{0}] automation viewmodels.", deletedKeyList.Length );
          this.RemoveDoorFunctionViewModels( deletedKeyList, currentDoorFunctionViewModels );
          this.UpdateDoorFunctionViewModels( existingKeyList, currentDoorFunctionViewModels, retrievedItemsDictionary );
          this.Logger.Debug( "Adding [{0}] automation viewmodels.", addedKeyList.Length );
          this.AddDoorFunctionViewModels( addedKeyList, retrievedItemsDictionary );
        }
      }
    }

    /// <summary>
    /// Every key in deletedKeyList comes from currentItems, so the indexer cannot miss. Only keys
    /// the tracking service hands back are unsubscribed, and no request is sent when there are
    /// none.
    /// </summary>
    private void RemoveDoorFunctionViewModels(
      string[] deletedKeyList,
      IReadOnlyDictionary<string, DoorFunctionViewModel> currentItems )
    {
      string[] statePointKeysToUnsubscribe = this.subscriptionTrackingService_.RemoveSubscriptions( deletedKeyList );

      List<DoormaticStatePoint> statePointsToUnsubscribe = new List<DoormaticStatePoint>();
      foreach ( string deletedKey in deletedKeyList )
      {
        DoorFunctionViewModel viewModel = currentItems[ deletedKey ];
        this.DoorFunctionList.Remove( viewModel );
        if ( statePointKeysToUnsubscribe.Contains( deletedKey ) )
          statePointsToUnsubscribe.Add( viewModel.WrappedStatePoint );
      }

      if ( !statePointsToUnsubscribe.Any() )
        return;
      Guid unsubscribeRequestId = this.doorFunctionService_.UnsubscribeStatePoints( statePointsToUnsubscribe );
      this.Logger.Debug( "Trying to unsubscribe from [{0}] statepoints, request id [{1}]", statePointsToUnsubscribe.Count,
        unsubscribeRequestId );
    }

    /// <summary>
    /// Builds a view model per new key, sets its favorite flag from the Value of the favorites
    /// lookup, and subscribes only the keys the tracking service returns.
    /// </summary>
    private void AddDoorFunctionViewModels(
      string[] addedKeyList,
      IReadOnlyDictionary<string, DoormaticStatePoint> receivedDictionary )
    {
      string[] statePointKeysToSubscribe = this.subscriptionTrackingService_.AddSubscriptions( addedKeyList );

      List<DoormaticStatePoint> statePointsToSubscribe = new List<DoormaticStatePoint>();
      foreach ( string newKey in addedKeyList )
      {
        DoorFunctionViewModel viewModelToAdd = new DoorFunctionViewModel( receivedDictionary[ newKey ] );

        Result<bool> idResult = this.favoritesStorageService_.CheckIsFavorite( newKey );

        viewModelToAdd.IsFavorite = idResult.Value;

        this.Logger.Trace( "Adding [{0}] to AutomationItemList", newKey );
        this.DoorFunctionList.Add( viewModelToAdd );

        if ( statePointKeysToSubscribe.Contains( newKey ) )
          statePointsToSubscribe.Add( viewModelToAdd.WrappedStatePoint );
      }

      // With nothing to subscribe, initialization is reported here; otherwise it is left to the
      // update handler, which reports it when a state point update arrives.
      if ( !statePointsToSubscribe.Any() )
      {
        this.VerifyHandlerInitialization( InitializedHandler.DoorFunctionHandler );
        return;
      }

      Guid subscribeRequestId = this.doorFunctionService_.SubscribeStatePoints( statePointsToSubscribe );
      this.Logger.Debug( "Trying to subscribe to [{0}] statepoints, request id [{1}]", statePointsToSubscribe.Count,
        subscribeRequestId );
    }

    /// <summary>
    /// A current view model is refreshed only when the permission, the label or the value differs
    /// from the retrieved state point.
    /// </summary>
    private void UpdateDoorFunctionViewModels(
      string[] existingKeyList,
      IReadOnlyDictionary<string, DoorFunctionViewModel> currentItems,
      IReadOnlyDictionary<string, DoormaticStatePoint> receivedItem )
    {
      foreach ( string key in existingKeyList )
      {
        DoormaticStatePoint newItem = receivedItem[ key ];
        DoorFunctionViewModel currentItem = currentItems[ key ];

        if ( newItem.Permission != currentItem.WrappedStatePoint.Permission ||
             !string.Equals( newItem.Label, currentItem.DisplayName ) ||
             newItem.Value != currentItem.Value )
        {
          this.Logger.Debug( "Updating viewmodel [{0}]", key );
          currentItem.Update( newItem );
        }
      }
    }

    private void DomainLogicHandlerInitializationRequestedMessageReceived(
      DomainLogicHandlerInitializationRequestedMessage message )
    {
      // Messages for other handlers are ignored; the retrieval's answer comes back through
      // StatePointListRetrieved.
      if ( message.Target != InitializedHandler.DoorFunctionHandler )
        return;
      Guid requestId = this.doorFunctionService_.RetrieveStatePointList();
      this.Logger.Debug( "Loading 'DoorFunctionStatePointList', request [{0}]", requestId );
    }

    public override void Initialize()
    {
      base.Initialize();
      // The list is emptied after the base initialization, under the same lock the event handlers
      // use.
      lock ( DoorFunctionHandlerImplementation.doorFunctionListBolt_ )
        this.DoorFunctionList.Clear();
    }

    public override void CleanUp()
    {
      base.CleanUp();
      lock ( DoorFunctionHandlerImplementation.doorFunctionListBolt_ )
        this.DoorFunctionList.Clear();
    }

    public Result RetrieveDoorFunctionList()
    {
      Guid requestId = this.doorFunctionService_.RetrieveStatePointList();
      // Guid.Empty from the service is treated as a request that was not sent.
      if ( Equals( requestId, Guid.Empty ) )
        return Result.Fail( "Could not load the door function state points." );
      else
        return Result.Ok();
    }

    /// <summary>
    /// Sends a switch for one view model and returns its request id. While a request is open the
    /// view model is marked transitioning, which makes it read as read-only and blocks a second
    /// switch.
    /// </summary>
    public Result<Guid> SwitchDoorFunction( DoorFunctionViewModel item, bool targetState )
    {
      this.Logger.Info( "Setting door function state point [{0}] to [{1}]", item.Key, targetState );
      if ( item.IsTransitioning )
      {
        return Result.Fail<Guid>( "Unable to send the request, the state point is already transitioning." );
      }
      else
      {
        // The flag is set before sending and set back if sending fails. A failed response clears
        // it in the response handler; otherwise Update(bool) clears it when a differing value
        // arrives.
        item.IsTransitioning = true;
        Guid requestId = this.doorFunctionService_.SetStatePoint( item.WrappedStatePoint, targetState );
        if ( Equals( requestId, Guid.Empty ) )
        {
          item.IsTransitioning = false;
          return Result.Fail<Guid>( "Unable to send the request." );
        }
        else
        {
          lock ( this.pendingSetRequests_ )
            this.pendingSetRequests_[ requestId ] = item;
          this.Logger.Trace( "Request [{0}] sent.", requestId );
          return Result.Ok<Guid>( requestId );
        }
      }
    }

    public Result AddToFavorites( DoorFunctionViewModel item )
    {
      Result favoriteResult = this.favoritesStorageService_.AddToFavorites( item.Key );
      // The view model's flag is changed only when storage succeeded; the storage result is
      // returned as is.
      if (favoriteResult.IsSuccess)
        item.IsFavorite = true;
      return favoriteResult;
    }

    public Result RemoveFromFavorites( DoorFunctionViewModel item )
    {
      Result favoriteResult = this.favoritesStorageService_.RemoveFromFavorites( item.Key );
      if (favoriteResult.IsSuccess) 
        item.IsFavorite = false;
      return favoriteResult;
    }

    #region Disposable handling
    public void Dispose()
    {
      this.Dispose( true );
      GC.SuppressFinalize( this );
    }

    /// <summary>
    /// Guarded by isDisposed_, so a second call does nothing; with dispose true it detaches the
    /// four service event handlers.
    /// </summary>
    private void Dispose( bool dispose )
    {
      if ( this.isDisposed_ )
        return;
      if ( dispose && this.doorFunctionService_ != null)
      {
        this.doorFunctionService_.StatePointListRetrieved -= this.DoorFunctionService_StatePointListRetrieved;
        this.doorFunctionService_.StatePointSetResponseReceived -= this.DoorFunctionService_StatePointSetResponseReceived;
        this.doorFunctionService_.StatePointUpdatesReceived -= this.DoorFunctionService_StatePointUpdatesReceived;
        this.doorFunctionService_.SubscribeRequestResponseReceived -= this.DoorFunctionService_SubscribeRequestResponseReceived;
      }

      this.isDisposed_ = true;
    }
    #endregion

    public override string DisplayName { get; } = "IDoorFunctionHandler";

    private readonly IDoormaticService doorFunctionService_;
    private readonly IFavoritesStorageService favoritesStorageService_;
    private readonly ISubscriptionTrackingService subscriptionTrackingService_;
    private bool isDisposed_;
    /// <summary>
    /// Maps the id of each sent switch request to its view model until the response arrives; it is
    /// locked on itself.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<Guid, DoorFunctionViewModel> pendingSetRequests_ = new System.Collections.Generic.Dictionary<Guid, DoorFunctionViewModel>();
    /// <summary>
    /// Static, so one lock is shared by every instance of this handler.
    /// </summary>
    private static readonly object doorFunctionListBolt_ = new object();
  }
}
