/*
 * Generic contract for state-point services: T is the state-point type and TU its value type, so
 * IIoService uses IoStatePoint with bool. Requests return a Guid, while lists, pushed updates and
 * responses come through events; subscriptions accept state-point objects or their address
 * strings.
 */
using System;
using System.Collections.Generic;

namespace Tallavel.Access.WebSocketModule.Services
{
    using Common;

    public interface IStatePointBaseService<T, TU> : ICommonService
        where T : StatePointBase
    {
        event EventHandler<ItemListRetrievedEventArgs<T>> StatePointListRetrieved;

        event EventHandler<ListUpdateReceivedEventArgs<StatePointUpdate<TU>>> StatePointUpdatesReceived;

        event EventHandler<Common.RequestResponseEventArgs> SubscribeRequestResponseReceived;

        event EventHandler<Common.RequestResponseEventArgs> StatePointSetResponseReceived;

        Guid RetrieveStatePointList();

        Guid SubscribeStatePoints(IReadOnlyCollection<T> statePoints);

        Guid UnsubscribeStatePoints(IReadOnlyCollection<T> statePoints);
        
        Guid SubscribeStatePoints(IReadOnlyCollection<string> statePoints);
        
        Guid UnsubscribeStatePoints(IReadOnlyCollection<string> statePoints);

        Guid SetStatePoint(T statePoint, TU desiredValue);
    }
}
