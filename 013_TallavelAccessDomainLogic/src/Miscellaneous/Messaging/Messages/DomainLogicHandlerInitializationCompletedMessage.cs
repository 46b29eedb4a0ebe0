/*
 * Message that MessageEnabledBaseHandler sends once it has finished initializing. Source tells
 * which handler it was, and Sender holds the handler object.
 */
namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

public class DomainLogicHandlerInitializationCompletedMessage : MessagingParameter
{
    private DomainLogicHandlerInitializationCompletedMessage(object sender, InitializedHandler source) :
        base(sender)
    {
        Source = source;
    }

    public InitializedHandler Source { get; }

    public static DomainLogicHandlerInitializationCompletedMessage Create(object sender, InitializedHandler source)
    {
        return new DomainLogicHandlerInitializationCompletedMessage(sender, source);
    }
}
