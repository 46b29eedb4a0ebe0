namespace Tallavel.Access.BusinessLogic.SubscriptionHandling
{
    /// <summary>
    /// specific subscription including the current latest value
    /// </summary>
    internal class ValueSubscription<T> : Subscription
    {
        /// <summary>
        /// Address and type are set only here. Counter keeps its initial value of 1.
        /// </summary>
        public ValueSubscription(string address, SubscriptionType syubscriptionType)
        {
            this.SubscriptionAddress = address;
            this.SubscriptionType = syubscriptionType;
        }

        public T Value { get; set; }
    }
}
