/*
 * Message reporting the user's call rerouting state: whether rerouting is active and whether it is
 * time-controlled. Both flags are fixed at construction.
 */
namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

public class UserCallReroutingUpdatedMessage : MessagingParameter
{
    public UserCallReroutingUpdatedMessage(object sender, bool isCallReroutingActive, bool isTimeControlled) :
        base(sender)
    {
        IsCallReroutingActive = isCallReroutingActive;
        IsTimeControlled = isTimeControlled;
    }

    public bool IsCallReroutingActive { get; }
    public bool IsTimeControlled { get; }

    public static UserCallReroutingUpdatedMessage Create(object sender, bool isCallReroutingActive,
        bool isTimeControlled)
    {
        return new UserCallReroutingUpdatedMessage(sender, isCallReroutingActive, isTimeControlled);
    }
}
