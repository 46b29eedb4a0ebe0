/*
 * Handles do-not-disturb state points that carry Boolean values, building on the generic state
 * point base. The list request filters on the Bool type with the name "dnd". Subscribe and
 * unsubscribe accept either state point objects or address strings. The object overloads reduce
 * the points to addresses and pass them to the string overloads, which send the command through
 * the base class and return its Guid. Server updates come back through the subscribe override and
 * are raised as a list of Boolean updates.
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

namespace Tallavel.Access.WebSocketModule.Services.DoNotDisturbService
{
    internal sealed class DoNotDisturbServiceImplementation
        : StatePointBaseServiceImplementation<DoNotDisturbStatePoint, Boolean>, IDoNotDisturbService
    {
        #region Construction

        public DoNotDisturbServiceImplementation(ILogger loggerParam, ClientInfo clientInfo, WebSocketConnection webSocketConnection, IEnvelopeService envelopeServiceParam)
            : base(loggerParam, clientInfo, webSocketConnection, envelopeServiceParam, StatePointType.DoNotDisturb)
        {
        }

        #endregion Construction

        #region Public methods

        /// <summary>
        /// Returns the Guid produced by the base request. The filter narrows results to Boolean
        /// points named "dnd".
        /// </summary>
        public Guid RetrieveStatePointList()
        {
            return base.RetrieveStatePointList(StatePointType.DoNotDisturb, new FilterItem { FilterType = StatePointType.Bool, Name = "dnd" });
        }

        public Guid SubscribeStatePoints(IReadOnlyCollection<DoNotDisturbStatePoint> statePoints)
        {
            // Null or empty input sends nothing and returns Guid.Empty, which callers can test
            // for.
            if (statePoints == null || !statePoints.Any())
            {
                return Guid.Empty;
            }
            // The string array matches the IReadOnlyCollection<String> overload, so the call
            // reaches the string version and not itself.
            return SubscribeStatePoints(statePoints.Select(x => x.Address).ToArray());
        }

        public Guid UnsubscribeStatePoints(IReadOnlyCollection<DoNotDisturbStatePoint> statePoints)
        {
            if (statePoints == null || !statePoints.Any())
            {
                return Guid.Empty;
            }
            return UnsubscribeStatePoints(statePoints.Select(x => x.Address).ToArray());
        }

        public Guid SubscribeStatePoints(IReadOnlyCollection<String> statePoints)
        {
            if (statePoints == null || !statePoints.Any())
            {
                return Guid.Empty;
            }
            // Passes the DoNotDisturb type explicitly along with the subscribe command and the
            // addresses.
            return StatePointsSubscriptionOperation(WebSocketClientCommand.ClientSubscribe, StatePointType.DoNotDisturb, statePoints);
        }

        public Guid UnsubscribeStatePoints(IReadOnlyCollection<String> statePoints)
        {
            if (statePoints == null || !statePoints.Any())
            {
                return Guid.Empty;
            }
            return StatePointsSubscriptionOperation(WebSocketClientCommand.ClientUnsubscribe, StatePointType.DoNotDisturb, statePoints);
        }

        #endregion Public methods

        #region Override BaseServiceImplementation

        /// <summary>
        /// Turns each Address entry into an update that pairs the entry's key with the Boolean
        /// Value of its point. An empty Address still raises an event with an empty list.
        /// </summary>
        protected override void HandleReceivedClientSubscribeCommand(Envelope<ClientSubscribeStatePointPayload<DoNotDisturbStatePoint>> castedEnvelope)
        {
            Logger.Trace("[{0}]: [{1}] envelope received.", SupportedType, castedEnvelope.Meta.Command);

            var updates = castedEnvelope.Data.Address
                                        .Select(x => new StatePointUpdate<Boolean>(x.Key, x.Value.Value))
                                        .ToList();

            OnStatePointUpdatesReceived(ListUpdateReceivedEventArgs<StatePointUpdate<Boolean>>.Create(updates));
        }

        #endregion Override BaseServiceImplementation
    }
}
