/*
 * Holds one subscription's type, address and a use counter that starts at 1, and derives from them
 * a lookup key whose shape depends on the type.
 */
namespace Tallavel.Access.BusinessLogic.SubscriptionHandling
{
    internal class Subscription
    {
        public const string DoorVideoStatusSuffix = "_DVS";

        public string Key
        {
            get
            {
                // CallField and ContactList keys are the type's string form, an underscore and the
                // address; DoorVideoStatus gives the address plus "_DVS", so address "abc" becomes
                // "abc_DVS"; any other type gives the bare address, or "" when it is null.
                if (SubscriptionType.Equals(SubscriptionType.CallField) || SubscriptionType.Equals(SubscriptionType.ContactList))
                {
                    return $"{this.SubscriptionType}_{this.SubscriptionAddress}";
                }

                if (SubscriptionType == SubscriptionType.DoorVideoStatus)
                {
                    return SubscriptionAddress + DoorVideoStatusSuffix;
                }

                return SubscriptionAddress ?? "";
            }
        }
        public SubscriptionType SubscriptionType { get; set; }
        public string SubscriptionAddress { get; set; }
        public int Counter { get; set; } = 1;
    }
}
