/*
 * Base of every message; Sender is fixed when the message is built.
 */
namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging;

public abstract class MessagingParameter
{
    protected MessagingParameter(object sender)
    {
        Sender = sender;
    }

    public object Sender { get; }
}
