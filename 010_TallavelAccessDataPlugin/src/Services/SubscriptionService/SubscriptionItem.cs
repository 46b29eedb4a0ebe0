/*
 * Holds one subscription: a target plus either a single address or, through the array constructor,
 * several addresses. Counter and IsSystemSubscription are settable state that callers change.
 */
using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.Services.SubscriptionService
{
    internal class SubscriptionItem
    {
        public SubscriptionItem(SubscriptionTarget target, [NotNull] string address)
        {
            Target = target;
            Address = address;
        }

        public SubscriptionItem(SubscriptionTarget target, [NotNull] string[] addresses)
        {
            Target = target;
            // An empty string keeps Address non-null in the multi-address form, so
            // IsMultiSubscription, not Address, tells the two forms apart.
            Address = string.Empty;
            Addresses = addresses;
        }

        public SubscriptionTarget Target { get; }

        [NotNull] public string Address { get; }

        [CanBeNull] public string[] Addresses { get; }

        public bool IsMultiSubscription => Addresses != null;

        public int Counter { get; set; }

        public bool IsSystemSubscription { get; set; }
    }
}
