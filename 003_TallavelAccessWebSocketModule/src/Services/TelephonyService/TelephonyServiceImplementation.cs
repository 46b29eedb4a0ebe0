/*
 * Manages the session's telephony call field: it subscribes and unsubscribes to call field
 * updates, starts assistant calls, and reports replies and pushed updates through three events.
 * Each request is built as an envelope and sent with its own reply handler. Pushed ClientUpdated
 * messages for the call field arrive instead through a permanent callback, registered once in the
 * constructor. Incoming call lists are filtered before they are raised through CallFieldUpdated,
 * and request replies are reported as RequestResponseEventArgs that carry the request id and a
 * failure flag.
 */
using System;
using System.Linq;
using Ninject.Extensions.Logging;
using Tallavel.Access.WebSocketModule.Protocol;
using Tallavel.Access.WebSocketModule.Protocol.Payload;
using Tallavel.Access.WebSocketModule.Scaffolding;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.EnvelopeService;
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Services.TelephonyService
{
  internal sealed class TelephonyServiceImplementation : BaseServiceImplementation, ITelephonyService
  {
    #region Events

    public event EventHandler<CallFieldUpdatedEventArgs> CallFieldUpdated;

    public event EventHandler<RequestResponseEventArgs> SubscribeRequestResponseReceived;

    public event EventHandler<RequestResponseEventArgs> AssistantRequestStatus;

    #endregion

    #region Constructors

    public TelephonyServiceImplementation(ILogger loggerParam, ClientInfo clientInfo, WebSocketConnection webSocketConnection,
      IEnvelopeService envelopeServiceParam) : base(loggerParam, clientInfo, webSocketConnection, envelopeServiceParam)
    {
      // The callback is tagged with the call field target and handles ClientUpdated messages
      // outside any single request.
      PermanentCallback permanentCallback = new PermanentCallback(WebSocketClientCommand.ClientUpdated,
        HandleReceivedClientUpdatedCommand)
      {
        CallbackDetails = { Target = SubscriptionTargets.CallField }
      };

      WebSocketConnection.RegisterCallback(permanentCallback);
    }

    #endregion

    #region ITelephonyService

    public Guid StartAssistantCall(string numberToCall)
    {
      Envelope<AssistantCallPayload> envelope = EnvelopeService.CreateEnvelope<AssistantCallPayload>(
        WebSocketClientCommand.ClientAssistantCall, ClientInfo.SessionId, out Guid newId);

      // The call is placed from the client's CTI device; numberToCall is sent as given.
      envelope.Data.DeviceEntityId = ClientInfo.CtiEntityId;
      envelope.Data.Target = numberToCall;

      Logger.Trace("Sending [{0}] command.", envelope.Meta.Command);

      SendEnvelope(envelope, HandleReceivedClientAssistantCallCommand);

      return newId;
    }

    public Guid SubscribeCallField()
    {
      return ExecuteCallFieldOperation(WebSocketClientCommand.ClientSubscribe);
    }

    public Guid UnsubscribeCallField()
    {
      return ExecuteCallFieldOperation(WebSocketClientCommand.ClientUnsubscribe);
    }

    #endregion

    #region Event handling

    private void OnCallFieldUpdated(CallFieldUpdatedEventArgs e)
    {
      CallFieldUpdated?.Invoke(this, e);
    }

    private void OnSubscribeRequestResponseReceived(RequestResponseEventArgs e)
    {
      SubscribeRequestResponseReceived?.Invoke(this, e);
    }

    private void OnAssistantRequestStatus(RequestResponseEventArgs e)
    {
      AssistantRequestStatus?.Invoke(this, e);
    }

    #endregion

    #region Command response handling

    private void HandleReceivedClientSubscribeCommand(Envelope envelope, bool hasFailed)
    {
      Logger.Trace("[{0}] envelope received.", envelope.Meta.Command);

      // A transport failure or an unexpected payload is reported as a failed subscription, and no
      // call field event is raised.
      if (hasFailed || !envelope.CastToEnvelope<ClientSubscribeTablePayload<CallFieldEntry>>(out Envelope<ClientSubscribeTablePayload<CallFieldEntry>> castedEnvelope))
      {
        OnSubscribeRequestResponseReceived(RequestResponseEventArgs.Create(envelope.Meta.Guid, true));
        return;
      }

      OnSubscribeRequestResponseReceived(RequestResponseEventArgs.Create(envelope.Meta.Guid, false));
      // On success the initial call list from the reply is raised, with a null list turned into an
      // empty array, so handlers never receive null.
      OnCallFieldUpdated(castedEnvelope.Data.Value == null
        ? CallFieldUpdatedEventArgs.Create(Array.Empty<CallFieldEntry>())
        : CallFieldUpdatedEventArgs.Create(castedEnvelope.Data.Value));
    }

    private void HandleReceivedClientUnsubscribeCommand(Envelope envelope, bool hasFailed)
    {
      Logger.Trace("[{0}] envelope received.", envelope.Meta.Command);

      // On failure, the failure is reported when the envelope has metadata, and the cast below
      // still runs afterwards. A successful cast reports the server's Result value as the flag.
      if (hasFailed)
      {
        if (envelope?.Meta != null)
        {
          OnSubscribeRequestResponseReceived(RequestResponseEventArgs.Create(envelope.Meta.Guid, true));
        }
      }

      if (envelope.CastToEnvelope<ClientSubscribeTableResponsePayload>(out Envelope<ClientSubscribeTableResponsePayload> castedEnvelope))
      {
        OnSubscribeRequestResponseReceived(RequestResponseEventArgs.Create(castedEnvelope.Meta.Guid, castedEnvelope.Data.Result));
      }
    }

    private void HandleReceivedClientUpdatedCommand(Envelope envelope, bool hasFailed)
    {
      // Pushed updates that cannot be cast to a call field list are logged and dropped.
      if (!envelope.CastToEnvelope<ClientUpdatedListPayload<CallFieldEntry>>(out Envelope<ClientUpdatedListPayload<CallFieldEntry>> castedEnvelope))
      {
        Logger.Warn("[{0}] envelope received, cast to call field update envelope failed.", envelope.Meta.Command);
        return;
      }

      // A null list is raised as an empty array, meaning no calls.
      if (castedEnvelope.Data.Value == null)
      {
        Logger.Trace("[{0}] envelope received, no calls in list.", envelope.Meta.Command);
        OnCallFieldUpdated(CallFieldUpdatedEventArgs.Create(Array.Empty<CallFieldEntry>()));

        return;
      }

      // Keeps storey calls that have a remote name and other calls that have a remote phone
      // number. Because && binds tighter than ||, each side of the || is one call type's rule.
      CallFieldEntry[] finalList = castedEnvelope.Data.Value.Where(
        x => x.CallType != CallFieldCallType.StoreyCall && !string.IsNullOrEmpty(x.RemotePhoneNumber) ||
             x.CallType == CallFieldCallType.StoreyCall && !string.IsNullOrEmpty(x.RemoteName)).ToArray();

      // Then drops incoming unanswered calls, while outgoing calls stay whatever their status. For
      // example, an incoming unanswered call with a number is removed, but an outgoing unanswered
      // one is kept.
      finalList = finalList
        .Where(x => !x.Incoming || x.Status != CallFieldStatus.Unanswered)
        .ToArray();

      // If filtering leaves no calls, no event is raised at all, unlike the null list case above,
      // which raises an empty array.
      if (finalList.Any())
      {
        Logger.Trace("[{0}] envelope received, [{1}] calls in list.", envelope.Meta.Command, finalList.Length);
        OnCallFieldUpdated(CallFieldUpdatedEventArgs.Create(finalList));
      }
    }

    private void HandleReceivedClientAssistantCallCommand(Envelope envelope, bool hasFailed)
    {
      Logger.Trace("[{0}] envelope received.", envelope.Meta.Command);

      if (hasFailed)
      {
        if (envelope?.Meta != null)
        {
          OnAssistantRequestStatus(RequestResponseEventArgs.Create(envelope.Meta.Guid, true));
        }
      }

      if (envelope.CastToEnvelope<bool>(out Envelope<bool> castedEnvelope))
      {
        // The flag is the negated boolean reply: Data true means the call request succeeded and
        // reports false.
        OnAssistantRequestStatus(RequestResponseEventArgs.Create(castedEnvelope.Meta.Guid, !castedEnvelope.Data));
      }
    }

    #endregion

    private Guid ExecuteCallFieldOperation(WebSocketClientCommand command)
    {
      Envelope<ClientSubscribePayload<string>> envelope = EnvelopeService.CreateEnvelope<ClientSubscribePayload<string>>(
        command, ClientInfo.SessionId, out Guid newId);

      envelope.Data.Target = SubscriptionTargets.CallField;
      // CTI clients subscribe with their CTI entity id, and other clients with their own entity
      // id.
      envelope.Data.Address = ClientInfo.IsCtiClient ? ClientInfo.CtiEntityId : ClientInfo.EntityId;

      // Only subscribe and unsubscribe are sent, each with its own reply handler. For any other
      // command nothing is sent, but the new id is still returned.
      if (command == WebSocketClientCommand.ClientSubscribe)
      {
        Logger.Trace("Sending [{0}] command.", envelope.Meta.Command);
        SendEnvelope(envelope, HandleReceivedClientSubscribeCommand);
      }
      else if (command == WebSocketClientCommand.ClientUnsubscribe)
      {
        Logger.Trace("Sending [{0}] command.", envelope.Meta.Command);
        SendEnvelope(envelope, HandleReceivedClientUnsubscribeCommand);
      }

      return newId;
    }
  }
}
