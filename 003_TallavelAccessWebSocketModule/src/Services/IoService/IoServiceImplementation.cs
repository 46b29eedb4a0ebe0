/*
 * Handles boolean automation state points: it subscribes and unsubscribes them by address, sets
 * one, requests the list of boolean points, and turns subscription replies into update events.
 * Every request method returns Guid.Empty when there is nothing to send, and otherwise the id of
 * the request it sent. The record overloads reduce their points to addresses and pass them to the
 * string overloads, which call the base class subscription operation with the Automation type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Extensions.Logging;
using Tallavel.Access.WebSocketModule.Protocol;
using Tallavel.Access.WebSocketModule.Protocol.Payload;
using Tallavel.Access.WebSocketModule.Scaffolding;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.EnvelopeService;
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Services.IoService
{
  internal sealed class IoServiceImplementation : StatePointBaseServiceImplementation<IoStatePoint, bool>, IIoService
  {
    #region Constructors

    public IoServiceImplementation(ILogger loggerParam, ClientInfo clientInfo, WebSocketConnection webSocketConnection,
      IEnvelopeService envelopeServiceParam) : base(loggerParam, clientInfo, webSocketConnection, envelopeServiceParam,
      StatePointType.Automation)
    {
    }

    #endregion

    #region IIoService

    public Guid SubscribeStatePoints(IReadOnlyCollection<IoStatePoint> statePoints)
    {
      // Null or empty input sends nothing and returns Guid.Empty. Otherwise the addresses become a
      // string array, which binds to the string overload below.
      return statePoints == null || !statePoints.Any()
        ? Guid.Empty
        : SubscribeStatePoints(statePoints.Select(x => x.Address).ToArray());
    }

    public Guid UnsubscribeStatePoints(IReadOnlyCollection<IoStatePoint> statePoints)
    {
      return statePoints == null || !statePoints.Any()
        ? Guid.Empty
        : UnsubscribeStatePoints(statePoints.Select(x => x.Address).ToArray());
    }

    public Guid SubscribeStatePoints(IReadOnlyCollection<string> statePoints)
    {
      return statePoints == null || !statePoints.Any()
        ? Guid.Empty
        : StatePointsSubscriptionOperation(WebSocketClientCommand.ClientSubscribe, StatePointType.Automation,
          statePoints);
    }

    public Guid UnsubscribeStatePoints(IReadOnlyCollection<string> statePoints)
    {
      return statePoints == null || !statePoints.Any()
        ? Guid.Empty
        : StatePointsSubscriptionOperation(WebSocketClientCommand.ClientUnsubscribe, StatePointType.Automation,
          statePoints);
    }

    public Guid SetStatePoint(IoStatePoint statePoint)
    {
      if (statePoint == null || string.IsNullOrEmpty(statePoint.Address))
        return Guid.Empty;

      Envelope<StatePointSetPayload<string>> envelope =
        EnvelopeService.CreateEnvelope<StatePointSetPayload<string>>(WebSocketClientCommand.StatePointSet,
          ClientInfo.SessionId, out Guid newId);

      envelope.Meta.Language = ClientInfo.Language;
      envelope.Data.InquirerEntityId = ClientInfo.EntityId;
      envelope.Data.StatePointAddress = statePoint.Address;
      // The value is always sent as the fixed string "*", whatever the state point holds. The
      // reply goes to the inherited handler HandleReceivedStatePointSetCommand.
      envelope.Data.StatePointValue = "*";

      Logger.Trace("[{0}]: sending [{1}] command.", SupportedType, envelope.Meta.Command);

      SendEnvelope(envelope, HandleReceivedStatePointSetCommand);

      return newId;
    }

    public Guid RetrieveStatePointList()
    {
      // The first filter selects boolean points. The next two carry Exclude for the boolean points
      // named "dnd" and "doormatic".
      return RetrieveStatePointList(StatePointType.Automation, new[]
      {
        new FilterItem
        {
          FilterType = StatePointType.Bool
        },
        new FilterItem
        {
          FilterType = StatePointType.Bool,
          Name = "dnd",
          Exclude = true
        },
        new FilterItem
        {
          FilterType = StatePointType.Bool,
          Name = "doormatic",
          Exclude = true
        }
      });
    }

    #endregion

    protected override void HandleReceivedClientSubscribeCommand(
      Envelope<ClientSubscribeStatePointPayload<IoStatePoint>> castedEnvelope)
    {
      Logger.Trace("[{0}]: [{1}] envelope received.", SupportedType, castedEnvelope.Meta.Command);

      // Each entry of the reply's Address pairs becomes one update, built from its key and the
      // contained state point's value. For example, key "a1" with Value true gives update ("a1",
      // true). The whole list is raised as one event.
      List<StatePointUpdate<bool>> updateList = castedEnvelope.Data.Address.Select(x =>
        new StatePointUpdate<bool>(x.Key, x.Value.Value)).ToList();

      OnStatePointUpdatesReceived(ListUpdateReceivedEventArgs<StatePointUpdate<bool>>.Create(updateList));
    }
  }

  /// <summary>
  /// Fixes the state value type to bool for this service; all its members come from StatePointBase.
  /// </summary>
  public class IoStatePoint : StatePointBase<bool>
  {
  }
}
