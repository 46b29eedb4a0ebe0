/*
 * Disposable timeout service: items keyed by system id and id carry a value and a timeout, 500 by
 * default; TimeoutReached reports each expiry.
 */
using Tallavel.Access.BusinessLogic.Services.Entities;
using System;

namespace Tallavel.Access.BusinessLogic.Services
{
    public interface ITimeoutService : IDisposable
    {
        event EventHandler<TimeoutReachedEventArgs> TimeoutReached;

        void Reset();

        void AddItem(
            int systemId,
            string id,
            object value,
            int timeout = 500,
            TimeoutItemType itemType = TimeoutItemType.StatePoint);

        void Remove(int systemId, string id);
    }
}
