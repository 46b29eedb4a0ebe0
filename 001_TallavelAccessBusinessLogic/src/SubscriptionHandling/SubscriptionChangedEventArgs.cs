/*
 * Event data with read-only properties for a system id, subscription address, subscription type
 * and a typed value; Create is a static shorthand for the constructor.
 */
using System;

namespace Tallavel.Access.BusinessLogic.SubscriptionHandling
{
    public class SubscriptionChangedEventArgs<T> : EventArgs
    {
        public SubscriptionChangedEventArgs(int systemId, string subscriptionAddress, SubscriptionType subscriptionType, T value)
        {
            this.SystemId = systemId;
            this.SubscriptionAddress = subscriptionAddress;
            this.SubscriptionType = subscriptionType;
            this.Value = value;
        }

        /// <summary>
        /// Key combines system id and address only, e.g. system 3 and address "x" give "3_x", so
        /// two events for the same address but different types share a key.
        /// </summary>
        public string Key => $"{this.SystemId}_{this.SubscriptionAddress}";
        public int SystemId { get; }
        public string SubscriptionAddress { get; }
        public SubscriptionType SubscriptionType { get; }
        public T Value { get; }

        /// <summary>
        /// The first argument is stored as SystemId.
        /// </summary>
        public static SubscriptionChangedEventArgs<T> Create(int accessUserId, string subscriptionAddress, SubscriptionType subscriptionType, T value)
            => new SubscriptionChangedEventArgs<T>(accessUserId, subscriptionAddress, subscriptionType, value);
    }
}
