/*
 * Generic client side of state point handling over the WebSocket connection, where T is the state
 * point description and TU the type of its value. The request methods build envelopes through
 * EnvelopeService, stamp them with session, language and entity values from ClientInfo, send them
 * with a reply handler and return the request Guid. Each reply handler checks the failure flag,
 * casts the reply to the expected typed envelope and raises one of the events. The constructor
 * also registers a permanent callback so that unsolicited value updates for this StatePointType
 * surface as StatePointUpdatesReceived.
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

namespace Tallavel.Access.WebSocketModule.Services
{
    internal abstract class StatePointBaseServiceImplementation<T,TU> : BaseServiceImplementation where T : StatePointBase
    {
        /// <summary>
        /// Called only after a successful subscribe reply whose payload has the expected type;
        /// derived classes read the subscribed state points from it here.
        /// </summary>
        protected abstract void HandleReceivedClientSubscribeCommand(Envelope<ClientSubscribeStatePointPayload<T>> castedEnvelope);

        protected StatePointBaseServiceImplementation(ILogger loggerParam,
            ClientInfo clientInfo,
            WebSocketConnection webSocketConnection,
            IEnvelopeService envelopeServiceParam,
            StatePointType statePointType
            ) : base(loggerParam, clientInfo, webSocketConnection, envelopeServiceParam)
        {
            SupportedType = statePointType;

            // Tags the ClientUpdated callback with the state point target and this service's
            // StatePointType.
            var permanentCallback = new PermanentCallback(WebSocketClientCommand.ClientUpdated, HandleReceivedClientUpdatedCommand)
            {
                CallbackDetails =
                {
                    Target = SubscriptionTargets.StatePoint,
                    StatePointType = statePointType
                }
            };

            WebSocketConnection.RegisterCallback(permanentCallback);
        }

        public event EventHandler<ItemListRetrievedEventArgs<T>> StatePointListRetrieved;
        public event EventHandler<ListUpdateReceivedEventArgs<StatePointUpdate<TU>>> StatePointUpdatesReceived;
        public event EventHandler<StatePointUpdateEventArgs<TU>> StatePointUpdatedReceived;

        /// <summary>
        /// Both request-response events are raised from the reply handlers below and carry the
        /// reply Guid and a failed flag.
        /// </summary>
        public event EventHandler<RequestResponseEventArgs> SubscribeRequestResponseReceived;
        public event EventHandler<RequestResponseEventArgs> StatePointSetResponseReceived;

        protected StatePointType SupportedType { get; }

        /// <summary>
        /// Returns Guid.Empty without sending when the state point is null or has no address.
        /// Otherwise it returns the Guid that CreateEnvelope assigned, and the outcome arrives
        /// later through StatePointSetResponseReceived.
        /// </summary>
        public Guid SetStatePoint(T statePoint, TU requestedValue)
        {
            if (statePoint == null || String.IsNullOrEmpty(statePoint.Address))
            {
                return Guid.Empty;
            }

            var sendEnvelope = EnvelopeService.CreateEnvelope<StatePointSetPayload<TU>>(WebSocketClientCommand.StatePointSet, ClientInfo.SessionId, out var guid);
            sendEnvelope.Meta.Language = ClientInfo.Language;
            sendEnvelope.Data.InquirerEntityId = ClientInfo.EntityId;
            sendEnvelope.Data.StatePointAddress = statePoint.Address;
            sendEnvelope.Data.StatePointValue = requestedValue;

            Logger.Trace("[{0}]: sending [{1}] command.", SupportedType, sendEnvelope.Meta.Command);
            SendEnvelope(sendEnvelope, HandleReceivedStatePointSetCommand);
            return guid;
        }

        /// <summary>
        /// Filter items are sent as given, so an empty params list sends an empty filter array; the
        /// reply is reported through StatePointListRetrieved.
        /// </summary>
        protected Guid RetrieveStatePointList(StatePointType statePointType, params FilterItem[] filterItems)
        {
            var sendEnvelope = EnvelopeService.CreateEnvelope<StatePointListPayload>(WebSocketClientCommand.StatePointList, ClientInfo.SessionId, out var guid);
            sendEnvelope.Meta.Language = ClientInfo.Language;
            sendEnvelope.Data.InquirerEntityId = ClientInfo.EntityId;
            sendEnvelope.Data.Filter = filterItems;
            sendEnvelope.Data.RequestedType = statePointType;

            Logger.Trace("[{0}]: sending [{1}] command.", SupportedType, sendEnvelope.Meta.Command);
            SendEnvelope(sendEnvelope, HandleReceivedStatePointListCommand);

            return guid;
        }

        protected Guid SubscribeStatePoints(StatePointType statePointType, IReadOnlyCollection<T> statePoints)
        {
            // Subscribe and unsubscribe both return Guid.Empty and send nothing for a null or
            // empty collection; only the state point addresses are sent.
            if (statePoints == null || !statePoints.Any())
            {
                return Guid.Empty;
            }

            return StatePointsSubscriptionOperation(WebSocketClientCommand.ClientSubscribe, statePointType, statePoints.Select(x => x.Address).ToArray());
        }

        protected Guid UnsubscribeStatePoints(StatePointType statePointType, IReadOnlyCollection<T> statePoints)
        {
            if (statePoints == null || !statePoints.Any())
            {
                return Guid.Empty;
            }

            return StatePointsSubscriptionOperation(WebSocketClientCommand.ClientUnsubscribe, statePointType, statePoints.Select(x => x.Address));
        }

        protected virtual void OnSubscribeRequestResponseReceived(RequestResponseEventArgs e)
        {
            SubscribeRequestResponseReceived?.Invoke(this, e);
        }

        protected virtual void OnStatePointSetResponseReceived(RequestResponseEventArgs e)
        {
            StatePointSetResponseReceived?.Invoke(this, e);
        }

        protected virtual void OnStatePointUpdatesReceived(ListUpdateReceivedEventArgs<StatePointUpdate<TU>> e)
        {
            StatePointUpdatesReceived?.Invoke(this, e);
        }

        protected virtual void OnStatePointListRetrieved(ItemListRetrievedEventArgs<T> e)
        {
            StatePointListRetrieved?.Invoke(this, e);
        }

        protected virtual void OnStatePointUpdatedReceived(StatePointUpdateEventArgs<TU> e)
        {
            StatePointUpdatedReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Shared by subscribe and unsubscribe; the command decides which reply handler is
        /// attached.
        /// </summary>
        protected Guid StatePointsSubscriptionOperation(WebSocketClientCommand command, StatePointType statePointType, IEnumerable<string> addresses)
        {
            var sendEnvelope = EnvelopeService.CreateEnvelope<ClientSubscribeStatePointPayload>(command, ClientInfo.SessionId, out var guid);
            sendEnvelope.Meta.Language = ClientInfo.Language;
            sendEnvelope.Data.StatePointType = statePointType;
            sendEnvelope.Data.Address = addresses.ToArray();
            
            Logger.Trace("{0}: sending [{1}] command.", SupportedType, sendEnvelope.Meta.Command);
            if (command == WebSocketClientCommand.ClientSubscribe)
            {
                // The method group resolves to the private overload that takes an Envelope and a
                // failure flag, not to the abstract typed one.
                SendEnvelope(sendEnvelope, HandleReceivedClientSubscribeCommand);
            }
            else
            {
                SendEnvelope(sendEnvelope, HandleReceivedClientUnsubscribeCommand);
            }
            return guid;
        }

        /// <summary>
        /// A failed reply is reported as failed. Otherwise the reply must carry a bool where true
        /// means success, so Data true gives failed false. A reply whose payload is not a bool
        /// raises no event.
        /// </summary>
        protected void HandleReceivedStatePointSetCommand(Envelope envelope, bool hasFailed)
        {
            Logger.Trace("[{0}]: [{1}] envelope received.", SupportedType, envelope.Meta.Command);

            if (hasFailed)
            {
                OnStatePointSetResponseReceived(RequestResponseEventArgs.Create(envelope.Meta.Guid, true));
            }
            else
            {
                if (envelope.CastToEnvelope(out Envelope<bool> castedEnvelope))
                {
                    OnStatePointSetResponseReceived(RequestResponseEventArgs.Create(envelope.Meta.Guid, !castedEnvelope.Data));
                }
            }
        }

        /// <summary>
        /// A failed reply, a payload that is not a dictionary of T, and a null dictionary all raise
        /// the event with only the Guid. Otherwise the dictionary's values are passed on and its
        /// keys are dropped.
        /// </summary>
        private void HandleReceivedStatePointListCommand(Envelope envelope, bool hasFailed)
        {
            Logger.Trace("[{0}]: [{1}] envelope received.", SupportedType, envelope.Meta.Command);
            if (hasFailed)
            {
                OnStatePointListRetrieved(ItemListRetrievedEventArgs<T>.Create(envelope.Meta.Guid));
                return;
            }

            if (!envelope.CastToEnvelope(out Envelope<Dictionary<string, T>> castedEnvelope))
            {
                OnStatePointListRetrieved(ItemListRetrievedEventArgs<T>.Create(envelope.Meta.Guid));
                return;
            }

            if (castedEnvelope.Data == null)
            {
                OnStatePointListRetrieved(ItemListRetrievedEventArgs<T>.Create(envelope.Meta.Guid));
            }
            else
            {
                OnStatePointListRetrieved(ItemListRetrievedEventArgs<T>.Create(envelope.Meta.Guid, castedEnvelope.Data.Values.ToArray()));
            }
        }

        private void HandleReceivedClientSubscribeCommand(Envelope envelope, bool hasFailed)
        {
            Logger.Trace("[{0}]: [{1}] envelope received.", SupportedType, envelope.Meta.Command);
            // The response event is raised before the payload is checked. A successful reply whose
            // payload does not cast therefore raises it twice with the same Guid, first with
            // failed false and then with failed true.
            OnSubscribeRequestResponseReceived(RequestResponseEventArgs.Create(envelope.Meta.Guid, hasFailed));

            if (hasFailed)
            {
                return;
            }

            if (envelope.CastToEnvelope(out Envelope<ClientSubscribeStatePointPayload<T>> castedEnvelope))
            {
                // Resolves to the abstract typed overload, which hands the subscribed payload to
                // the derived class.
                HandleReceivedClientSubscribeCommand(castedEnvelope);
            }
            else
            {
                OnSubscribeRequestResponseReceived(RequestResponseEventArgs.Create(envelope.Meta.Guid, true));
            }
        }

        /// <summary>
        /// Works like the set handler: a bool payload of true means success, and a payload of
        /// another type raises no event.
        /// </summary>
        private void HandleReceivedClientUnsubscribeCommand(Envelope envelope, bool hasFailed)
        {
            Logger.Trace("[{0}]: [{1}] envelope received.", SupportedType, envelope.Meta.Command);

            if (hasFailed)
            {
                OnSubscribeRequestResponseReceived(RequestResponseEventArgs.Create(envelope.Meta.Guid, true));
            }
            else
            {
                if (envelope.CastToEnvelope(out Envelope<bool> castedEnvelope))
                {
                    OnSubscribeRequestResponseReceived(RequestResponseEventArgs.Create(envelope.Meta.Guid, !castedEnvelope.Data));
                }
            }
        }

        /// <summary>
        /// The failure flag is ignored here. Only a reply that casts to a ClientUpdatePayload of TU
        /// is processed; any other reply is dropped without an event.
        /// </summary>
        private void HandleReceivedClientUpdatedCommand(Envelope envelope, bool hasFailed)
        {
            Logger.Trace("[{0}]: [{1}] envelope received.", SupportedType, envelope.Meta.Command);
            
            if (envelope.CastToEnvelope(out Envelope<ClientUpdatePayload<TU>> updateEnvelope))
            {
                // Each update envelope carries one address and one value, which are wrapped into a
                // one-element list for StatePointUpdatesReceived; StatePointUpdatedReceived is not
                // raised from this path.
                OnStatePointUpdatesReceived(ListUpdateReceivedEventArgs<StatePointUpdate<TU>>.Create(new[] { new StatePointUpdate<TU>(updateEnvelope.Data.Address, updateEnvelope.Data.Value) }));
            }
        }
        
    }
}
