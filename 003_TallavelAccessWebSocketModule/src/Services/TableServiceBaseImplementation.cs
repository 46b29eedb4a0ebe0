/*
 * Acts as the shared client for one record table over the WebSocket connection. Get, delete,
 * subscribe and unsubscribe requests are each built as an envelope stamped with the session id,
 * sent with a one-shot reply handler, and the public method returns a Guid. Each reply handler
 * turns the response into an event carrying the reply's Meta.Guid and a failure flag. Separately,
 * the constructor registers a permanent callback, so pushed ClientUpdated messages for this table
 * become add, remove or update events for the whole life of the instance.
 */
namespace Tallavel.Access.WebSocketModule.Services
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Common;
  using JetBrains.Annotations;
  using Ninject.Extensions.Logging;
  using Protocol;
  using Protocol.Payload;
  using Scaffolding;
  using Scaffolding.Services.EnvelopeService;

  internal abstract class TableServiceBaseImplementation<T> : BaseServiceImplementation where T : BaseRecord
  {
    /// <summary>
    /// Registering the update callback here means that subclasses and callers need no separate
    /// start step: table pushes are handled as soon as the object exists.
    /// </summary>
    protected TableServiceBaseImplementation
    (
      [NotNull]
      ILogger        loggerParam,
      [NotNull]
      ClientInfo     clientInfo,
      [NotNull]
      WebSocketConnection webSocketConnection,
      [NotNull]
      IEnvelopeService    envelopeServiceParam,
      [NotNull]
      RecordTableType     recordTableType
    ) : base(loggerParam, clientInfo, webSocketConnection, envelopeServiceParam)
    {
      SupportedTableType = recordTableType;

      // The callback details narrow the permanent callback to table-target messages for this table
      // type, with no state point.
      var onTableUpdatesReceivedHandler = new PermanentCallback(
        WebSocketClientCommand.ClientUpdated, HandleReceivedClientUpdatedCommand )
      {
        CallbackDetails =
        {
          Target    = SubscriptionTargets.Table,
          Table     = recordTableType,
          StatePointType = StatePointType.None
        }
      };

      WebSocketConnection.RegisterCallback( new[] { onTableUpdatesReceivedHandler } );
    }

    /// <summary>
    /// Raised once per get reply, including failed ones; on failure the args carry only the reply
    /// Guid.
    /// </summary>
    public event EventHandler<ItemListRetrievedEventArgs<T>>?    TableRecordsRetrieved;
    public event EventHandler<TableRecordUpdateReceivedEventArgs<T>>? TableUpdateReceived;

    /// <summary>
    /// Both the subscribe and the unsubscribe reply handlers raise this event, so a listener cannot
    /// tell them apart by event alone.
    /// </summary>
    public event EventHandler<RequestResponseEventArgs>? SubscribeRequestResponseReceived;
    public event EventHandler<RequestResponseEventArgs>? RecordDeleteResponseReceived;

    protected RecordTableType SupportedTableType { get; }

    /// <summary>
    /// Sends only each record's Id, so every other field of the passed records is ignored. An empty
    /// collection still sends a request, with an empty Record array.
    /// </summary>
    public Guid DeleteRecords([NotNull] in IReadOnlyCollection<T> records)
    {
      var envelope = EnvelopeService.CreateEnvelope<TableDeleteRecordPayload>(
        WebSocketClientCommand.TableDeleteRecord, ClientInfo.SessionId, out var guid );

      // CTI clients act under their CTI entity id, and all other clients use EntityId. The same
      // choice is repeated in every request below.
      envelope.Data.EntityId = ClientInfo.IsCtiClient ? ClientInfo.CtiEntityId : ClientInfo.EntityId;
      envelope.Data.TableId  = SupportedTableType;

      envelope.Data.Record = records.Select( r => new RecordGuidItem( r.Id )).ToArray();

      Logger.Info( "Deleting [{0}] table records.", SupportedTableType );

      SendEnvelope( envelope, HandleReceivedTableDeleteRecordCommand );

      return guid;
    }

    /// <summary>
    /// Same request as the record overload, for callers that hold only the ids.
    /// </summary>
    public Guid DeleteRecords([NotNull] in IReadOnlyCollection<Guid> records)
    {
      var envelope = EnvelopeService.CreateEnvelope<TableDeleteRecordPayload>(
        WebSocketClientCommand.TableDeleteRecord, ClientInfo.SessionId, out var guid );

      envelope.Data.EntityId = ClientInfo.IsCtiClient ? ClientInfo.CtiEntityId : ClientInfo.EntityId;
      envelope.Data.TableId  = SupportedTableType;

      envelope.Data.Record = records.Select( r => new RecordGuidItem( r )).ToArray();

      Logger.Info( "Deleting [{0}] table records.", SupportedTableType );

      SendEnvelope( envelope, HandleReceivedTableDeleteRecordCommand );

      return guid;
    }

    public Guid RetrieveTableRecords()
    {
      var envelope = EnvelopeService.CreateEnvelope<TableGetPayload>(
        WebSocketClientCommand.TableGet, ClientInfo.SessionId, out var guid );

      // The returned value is taken from the envelope's Meta.Guid rather than from the out value
      // of CreateEnvelope.
      guid = envelope.Meta.Guid;

      envelope.Data.EntityId = ClientInfo.IsCtiClient ? ClientInfo.CtiEntityId : ClientInfo.EntityId;
      envelope.Data.TableId  = SupportedTableType;

      Logger.Info( "Retrieving [{0}] table records.", SupportedTableType );

      SendEnvelope( envelope, HandleReceivedTableGetCommand );

      return guid;
    }

    /// <summary>
    /// Unlike UnsubscribeTable, this request also sets Target to Table.
    /// </summary>
    public Guid SubscribeTable()
    {
      var envelope = EnvelopeService.CreateEnvelope<ClientSubscribePayload<RecordTableType>>( 
        WebSocketClientCommand.ClientSubscribe, ClientInfo.SessionId, out var guid );

      envelope.Data.EntityId = ClientInfo.IsCtiClient ? ClientInfo.CtiEntityId : ClientInfo.EntityId;
      envelope.Data.Address  = SupportedTableType;
      envelope.Data.Target   = SubscriptionTargets.Table;
      
      Logger.Info( "Subscribing [{0}] table records.", SupportedTableType );

      SendEnvelope( envelope, HandleReceivedClientSubscribeCommand );

      return guid;
    }

    public Guid UnsubscribeTable()
    {
      var envelope = EnvelopeService.CreateEnvelope<ClientSubscribePayload<RecordTableType>>( 
        WebSocketClientCommand.ClientUnsubscribe, ClientInfo.SessionId, out var guid );

      envelope.Data.EntityId = ClientInfo.IsCtiClient ? ClientInfo.CtiEntityId : ClientInfo.EntityId;
      envelope.Data.Address  = SupportedTableType;
      
      Logger.Info( "Unsubscribing [{0}] table records.", SupportedTableType );

      SendEnvelope( envelope, HandleReceivedClientUnsubscribeCommand );

      return guid;
    }

    protected virtual void OnTableRecordsRetrieved([NotNull] ItemListRetrievedEventArgs<T> e)
      => TableRecordsRetrieved?.Invoke( this, e );

    protected virtual void OnTableUpdateReceived([NotNull] TableRecordUpdateReceivedEventArgs<T> e)
      => TableUpdateReceived?.Invoke( this, e );

    protected virtual void OnSubscribeRequestResponseReceived([NotNull] RequestResponseEventArgs e)
      => SubscribeRequestResponseReceived?.Invoke( this, e );

    protected virtual void OnRecordDeleteResponseReceived([NotNull] RequestResponseEventArgs e)
      => RecordDeleteResponseReceived?.Invoke( this, e );

    /// <summary>
    /// On failure, or when the reply does not cast to a list of T, the event is raised with only
    /// the Guid, so listeners must handle the no-list form.
    /// </summary>
    private void HandleReceivedTableGetCommand([NotNull] Envelope envelope, bool hasFailed)
    {
      Logger.Trace( "TableGet for [{0}] received.", SupportedTableType );

      if ( hasFailed )
      {
        OnTableRecordsRetrieved( ItemListRetrievedEventArgs<T>.Create( envelope.Meta.Guid ));
        return;
      }

      if ( envelope.CastToEnvelope<List<T>>( out var refEnvelope ))
      {
        // A reply with null data is turned into an empty list, so successful events always carry a
        // non-null list. For example, a table with no rows yields a count of zero.
        if ( refEnvelope!.Data == null! )
          refEnvelope.Data = new List<T>();

        OnTableRecordsRetrieved( ItemListRetrievedEventArgs<T>.Create( envelope.Meta.Guid, refEnvelope.Data ));
      }
      else
        OnTableRecordsRetrieved( ItemListRetrievedEventArgs<T>.Create( envelope.Meta.Guid ));
    }

    /// <summary>
    /// The failure flag is true on the failure path. Otherwise it is the negation of the boolean
    /// reply, so a reply of true becomes false.
    /// </summary>
    private void HandleReceivedTableDeleteRecordCommand([NotNull] Envelope envelope, bool hasFailed)
    {
      Logger.Trace( "TableDeleteRecord for [{0}] received.", SupportedTableType );

      // A failed reply with Meta raises the event here, then execution continues to the cast
      // below.
      if ( hasFailed )
      {
        if ( envelope?.Meta != null )
          OnRecordDeleteResponseReceived( RequestResponseEventArgs.Create( envelope.Meta.Guid, true ));
      }

      if ( !envelope.CastToEnvelope<bool>( out var refEnvelope ))
        return;

      OnRecordDeleteResponseReceived( RequestResponseEventArgs.Create( refEnvelope!.Meta.Guid, refEnvelope.Data == false ));
    }

    private void HandleReceivedClientSubscribeCommand([NotNull] Envelope envelope, bool hasFailed)
    {
      Logger.Trace( "ClientSubscribe for [{0}] received.", SupportedTableType );

      // One event is raised either way. It reports failure when the reply failed with Meta present
      // or did not cast to the subscribe payload, and otherwise reports failure when Result is
      // false.
      if (( hasFailed && envelope?.Meta != null ) ||
          !envelope.CastToEnvelope<ClientSubscribeTableResponsePayload>( out var refEnvelope ))
        OnSubscribeRequestResponseReceived( RequestResponseEventArgs.Create( envelope!.Meta.Guid, true ));
      else
        OnSubscribeRequestResponseReceived( RequestResponseEventArgs.Create( refEnvelope!.Meta.Guid, refEnvelope.Data.Result == false ));
    }

    private void HandleReceivedClientUnsubscribeCommand([NotNull] Envelope envelope, bool hasFailed)
    {
      Logger.Trace( "ClientUnsubscribe for [{0}] received.", SupportedTableType );

      // As in the delete handler, a failed reply with Meta raises the event and then execution
      // still continues to the cast.
      if ( hasFailed && envelope?.Meta != null )
        OnSubscribeRequestResponseReceived( RequestResponseEventArgs.Create( envelope.Meta.Guid, true ));

      if ( !envelope.CastToEnvelope<ClientSubscribeTableResponsePayload>( out var refEnvelope ))
        return;

      // Like the subscribe handler, this handler negates Result before raising the event.
      OnSubscribeRequestResponseReceived( RequestResponseEventArgs.Create( refEnvelope!.Meta.Guid, refEnvelope.Data.Result == false ));
    }

    /// <summary>
    /// Failed messages, payloads that do not cast, and messages for other tables are dropped
    /// silently with no event.
    /// </summary>
    private void HandleReceivedClientUpdatedCommand([NotNull] Envelope envelope, bool hasFailed)
    {
      Logger.Trace( "ClientUpdated for [{0}] received.", SupportedTableType );

      if ( hasFailed )  return;
      if ( !envelope.CastToEnvelope<ClientUpdatedTablePayload<T>>( out var refEnvelope ))
        return;

      // The payload's own TableId is checked as well as the table named when the callback was
      // registered.
      if ( refEnvelope!.Data.TableDetails.TableId != SupportedTableType )
        return;

      // Update types outside the three mapped cases leave None, and no event is raised for them.
      var updateType = RecordUpdateType.None;

      switch( refEnvelope.Data.Value.UpdateType )
      {
        case TableUpdateType.TableRecordAdded:
            updateType = RecordUpdateType.Added;
            break;

        case TableUpdateType.TableRecordDeleted:
            updateType = RecordUpdateType.Removed;
            break;

        case TableUpdateType.TableRecordUpdated:
            updateType = RecordUpdateType.Updated;
            break;
      }

      if ( updateType != RecordUpdateType.None )
        OnTableUpdateReceived( TableRecordUpdateReceivedEventArgs<T>.Create( updateType, refEnvelope.Data.Value.Record ));
    }
  }
}
