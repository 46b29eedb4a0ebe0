/*
 * One subscription: the matched message type, the wrapped callback, and the subscriber object used
 * for duplicate checks and removal.
 */
using System;

namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging;

internal sealed class MessagingSubscriber
{
    public Action<MessagingParameter> Handler { get; set; }

    public Type MessageType { get; set; }

    public object Subscriber { get; set; }
}
