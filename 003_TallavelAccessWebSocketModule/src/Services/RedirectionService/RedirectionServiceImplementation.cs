/*
 * Handles redirection state points, whose values are strings: it requests the list of redirection
 * points, subscribes and unsubscribes them by address, and turns subscription replies into update
 * events. It follows the same pattern as the I/O service, but uses the Redirection type throughout
 * and has no set operation.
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

namespace Tallavel.Access.WebSocketModule.Services.RedirectionService
{
  internal sealed class RedirectionServiceImplementation :
    StatePointBaseServiceImplementation<RedirectionStatePoint, string>, IRedirectionService
  {
    #region Constructors

    public RedirectionServiceImplementation(ILogger loggerParam, ClientInfo clientInfo,
      WebSocketConnection webSocketConnection, IEnvelopeService envelopeServiceParam) :
      base(
        loggerParam, clientInfo, webSocketConnection, envelopeServiceParam, StatePointType.Redirection)
    {
    }

    #endregion

    #region IRedirectionService

    public Guid RetrieveStatePointList()
    {
      // A single filter, of the Redirection type and named "redir", selects the points to list.
      return RetrieveStatePointList(StatePointType.Redirection, new[]
      {
        new FilterItem
        {
          FilterType = StatePointType.Redirection,
          Name = "redir"
        }
      });
    }

    public Guid SubscribeStatePoints(IReadOnlyCollection<RedirectionStatePoint> statePoints)
    {
      // Null or empty input returns Guid.Empty without sending. Otherwise only the addresses are
      // passed on to the string overload.
      return statePoints == null || !statePoints.Any()
        ? Guid.Empty
        : SubscribeStatePoints(statePoints.Select(x => x.Address).ToArray());
    }

    public Guid UnsubscribeStatePoints(IReadOnlyCollection<RedirectionStatePoint> statePoints)
    {
      return statePoints == null || !statePoints.Any()
        ? Guid.Empty
        : UnsubscribeStatePoints(statePoints.Select(x => x.Address).ToArray());
    }

    public Guid SubscribeStatePoints(IReadOnlyCollection<string> statePoints)
    {
      // Both string overloads use the base class operation with the Redirection type; only the
      // command differs.
      return statePoints == null || !statePoints.Any()
        ? Guid.Empty
        : StatePointsSubscriptionOperation(WebSocketClientCommand.ClientSubscribe, StatePointType.Redirection,
          statePoints);
    }

    public Guid UnsubscribeStatePoints(IReadOnlyCollection<string> statePoints)
    {
      return statePoints == null || !statePoints.Any()
        ? Guid.Empty
        : StatePointsSubscriptionOperation(WebSocketClientCommand.ClientUnsubscribe, StatePointType.Redirection,
          statePoints);
    }

    #endregion

    protected override void HandleReceivedClientSubscribeCommand(
      Envelope<ClientSubscribeStatePointPayload<RedirectionStatePoint>> castedEnvelope)
    {
      Logger.Trace("[{0}]: [{1}] envelope received.", SupportedType, castedEnvelope.Meta.Command);

      // Each address entry becomes an update made of its key and the state point's string value,
      // and all of them are raised together in one event.
      List<StatePointUpdate<string>> updateList = castedEnvelope.Data.Address.Select(x =>
        new StatePointUpdate<string>(x.Key, x.Value.Value)).ToList();

      OnStatePointUpdatesReceived(ListUpdateReceivedEventArgs<StatePointUpdate<string>>.Create(updateList));
    }
  }

  /// <summary>
  /// Fixes the state value type to string; all members are inherited.
  /// </summary>
  public class RedirectionStatePoint : StatePointBase<string>
  {
  }
}
