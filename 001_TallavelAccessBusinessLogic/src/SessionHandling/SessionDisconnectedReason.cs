/*
 * Reasons a session ended. The second group are aliases that share the first group's values, so
 * each pair compares equal and cannot label separate cases of one switch.
 */
namespace Tallavel.Access.BusinessLogic.SessionHandling
{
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

        // Names the logon page uses.
        AuthenticationFailed = CredentialsInvalid,
        RequestTimedOut = ServerNotFound,
        WebSocketError = ServerTimeOut,
        ServerLost = ServerShutDown,
        InvalidApplicationType = InvalidDevice,
        DuplicateSessionLogIn = DuplicateSession,
    }
}
