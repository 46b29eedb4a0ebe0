using System;

namespace Tallavel.Access.DataPlugin.Services.SubscriptionService
{
    /// <summary>
    ///     Provides information about subscription changes.
    /// </summary>
    public class SubscriptionChangedEventArgs : EventArgs
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="SubscriptionChangedEventArgs" /> class.
        /// </summary>
        /// <param name="change">The subscription change type.</param>
        /// <param name="systemId">The KNX system id.</param>
        /// <param name="address">
        ///     The KNX address.
        ///     If <paramref name="change" /> is <see cref="SubscriptionChange.UnsubscribedAll" /> it might be <see langword="null" />
        ///     .
        /// </param>
        /// <param name="target">The subscription target. This value is only provided for completeness.</param>
        /// <param name="wasSuccessful">
        ///     Indicates whether the subscription change was successfully processed by the Tallavel unit.
        /// </param>
        internal SubscriptionChangedEventArgs(SubscriptionChange change, int systemId, string address,
            SubscriptionTarget target, bool wasSuccessful)
        {
            // No argument is checked here. The address is stored as given and may be null when the
            // change is UnsubscribedAll, so handlers must test it before use. All values are fixed
            // once constructed.
            Change = change;
            Address = address;
            Target = target;
            // This only records whether the Tallavel unit processed the change, so a raised event
            // alone does not mean the subscription took effect.
            WasSuccessful = wasSuccessful;
            SystemId = systemId;
        }

        /// <summary>
        ///     Gets the subscription change type.
        /// </summary>
        public SubscriptionChange Change { get; }

        /// <summary>
        ///     Gets the KNX address.
        ///     If <see cref="Change" /> is <see cref="SubscriptionChange.UnsubscribedAll" /> it might be <see langword="null" />.
        /// </summary>
        public string Address { get; }


        /// <summary>
        ///     Gets the KNX System ID.
        /// </summary>
        public int SystemId { get; }

        /// <summary>
        ///     Gets the subscription target.
        /// </summary>
        public SubscriptionTarget Target { get; }

        /// <summary>
        ///     Gets a value indicating whether the subscription change was successful.
        /// </summary>
        public bool WasSuccessful { get; }

        /// <summary>
        /// Creates a new instance of the <see cref="SubscriptionChangedEventArgs"/> class.
        /// </summary>
        /// <param name="change">The subscription change type.</param>
        /// <param name="systemId">The KNX system id.</param>
        /// <param name="address">
        ///     The KNX address.
        ///     If <paramref name="change" /> is <see cref="SubscriptionChange.UnsubscribedAll" /> it might be <see langword="null" />
        ///     .
        /// </param>
        /// <param name="target">The subscription target. This value is only provided for completeness.</param>
        /// <param name="wasSuccessful">
        ///     Indicates whether the subscription change was successfully processed by the Tallavel unit.
        /// </param>
        public static SubscriptionChangedEventArgs Create(SubscriptionChange change, int systemId, string address,
            SubscriptionTarget target, bool wasSuccessful)
        {
            // The constructor is internal, so this factory is the only way for code outside this
            // assembly to create instances. It passes every argument through unchanged.
            return new SubscriptionChangedEventArgs(change, systemId, address, target, wasSuccessful);
        }
    }
}
