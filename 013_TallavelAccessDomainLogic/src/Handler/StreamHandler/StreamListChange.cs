namespace Tallavel.Access.DomainLogic.Handler.StreamHandler;

/// <summary>
/// What happened to a stream (StreamListChangedEventArgs): a stream of the camera became
/// available, was removed, or is down for a while. The call list names the first two
/// StreamAvailable and StreamRemoved.
/// </summary>
public enum StreamListChange
{
    Added = 0,
    StreamAvailable = Added,

    Removed = 1,
    StreamRemoved = Removed,

    StreamUnavailable = 2
}
