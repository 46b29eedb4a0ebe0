namespace Tallavel.Access.DomainLogic.Handler.SessionHandler
{
    /// <summary>
    /// Why the session state changed. The second name of a value is the one the view models use:
    /// Lost, Duplicated and Rejected (the user's own log-off) move the master page to the log-off
    /// page; UserAuthenticationFailed (no server answer) and AccountDataInvalid (credentials
    /// refused) select the log-on page's feedback.
    /// </summary>
    public enum SessionStateChangeReason
    {
        UserConnect = 0,

        ConnectionCompleted = 1,

        UserDisconnect = 2,
        Rejected = UserDisconnect,

        ConnectionLost = 3,
        Lost = ConnectionLost,

        DuplicateSession = 4,
        Duplicated = DuplicateSession,

        InvalidCredentials = 5,
        AccountDataInvalid = InvalidCredentials,

        SIPAccountDataInvalid = 6,

        ServerNotFound = 7,
        UserAuthenticationFailed = ServerNotFound,

        /// <summary>
        /// The account is not allowed for this application type (app lock).
        /// </summary>
        InvalidDevice = 8
    }
}
