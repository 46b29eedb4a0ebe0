namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

/// <summary>
/// What changed in the call handler's call list (CallHandlerCallListUpdatedMessage). An update
/// of a call is also its state change.
/// </summary>
public enum CallListUpdate
{
    Added = 0,
    Removed = 1,

    Updated = 2,
    CallStateChanged = Updated,
    CallStateUpdated = Updated
}
