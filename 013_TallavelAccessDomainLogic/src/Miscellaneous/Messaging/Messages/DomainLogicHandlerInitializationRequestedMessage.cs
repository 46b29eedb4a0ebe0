/*
 * Message naming in Target which handler should initialize. It mirrors the completion message,
 * which carries the same InitializedHandler kind in Source.
 */
namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
public class DomainLogicHandlerInitializationRequestedMessage : MessagingParameter
{
    private DomainLogicHandlerInitializationRequestedMessage(object sender, InitializedHandler target) :
        base(sender)
    {
        Target = target;
    }

    public InitializedHandler Target { get; }

    public static DomainLogicHandlerInitializationRequestedMessage Create(object sender, InitializedHandler target)
    {
        return new DomainLogicHandlerInitializationRequestedMessage(sender, target);
    }
}
