namespace Tallavel.Access.BusinessLogic.SessionHandling
{
    /// <summary>
    /// None is 0, so default(SessionDisconnectedReason) reads as None.
    /// </summary>
    public enum SessionDisconnectedReason
    {
        None,
        CredentialsInvalid,
        ServerNotFound,
        ServerTimeOut,
        ServerShutDown,
        ClientShutDown,
        InvalidDevice,
        DuplicateSession,
    }
}
