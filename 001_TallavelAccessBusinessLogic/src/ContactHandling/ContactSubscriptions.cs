/*
 * Flags for the contact data a client subscribes to; each value is a distinct bit, so Presence |
 * DoNotDisturb is 5.
 */
using System;

namespace Tallavel.Access.BusinessLogic.ContactHandling
{
    [Flags]
    public enum ContactSubscriptions
    {
        None = 0x0,

        Presence = 0x1,

        Redirection = 0x2,

        DoNotDisturb = 0x4,

        // Names the contact list uses.
        PresenceSubscription = Presence,
        RedirectionSubscription = Redirection,
        DotNotDisturbSubscription = DoNotDisturb
    }
}
