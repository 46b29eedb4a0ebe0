/*
 * Contract for subscriptions: an address is subscribed or unsubscribed with a type, unsubscribed
 * by address alone, or handled in batches, and door cameras have calls of their own keyed by
 * entity. Changes in do-not-disturb, redirection and camera state arrive through typed events, the
 * first two carrying a bool and the last a camera status.
 */
using System;
using System.Collections.Generic;
using Tallavel.Access.BusinessLogic.VideoHandling;

namespace Tallavel.Access.BusinessLogic.SubscriptionHandling
{
    public interface ISubscriptionHandler
    {
        event EventHandler<SubscriptionChangedEventArgs<bool>> DoNotDisturbSubscriptionChanged;
        event EventHandler<SubscriptionChangedEventArgs<bool>> RedirectionStateChanged;
        event EventHandler<SubscriptionChangedEventArgs<CameraStatus>> CameraStatusChanged;

        void Reset();

        void RequestSystemSubscriptionUpdate();

        void Subscribe(string address, SubscriptionType subscriptionType);

        void Subscribe(IEnumerable<string> multiSubscriptionsToAdd);

        void SubscribeDoorCamera(string entity);

        void Unsubscribe(string address, SubscriptionType subscriptionType);

        void Unsubscribe(string address);

        void UnsubscribeDoorCamera(string entity);

        void Unsubscribe(IEnumerable<string> multiSubscriptionsToDelete);
    }
}
