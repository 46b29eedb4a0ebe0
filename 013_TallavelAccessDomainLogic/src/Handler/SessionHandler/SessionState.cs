namespace Tallavel.Access.DomainLogic.Handler.SessionHandler
{
    /// <summary>
    /// Public state of the session, as AccessSessionStateChanged reports it. The handler raises the
    /// four primary values; the other names are the same states under the names the view models
    /// use (log-on page: Offline/Online, master page controller: LoggedOn/LoggedOff/LoggingOff).
    /// </summary>
    public enum SessionState
    {
        Disconnected = 0,
        Offline = Disconnected,
        LoggedOff = Disconnected,

        Connecting = 1,

        Connected = 2,
        Online = Connected,
        LoggedOn = Connected,

        Disconnecting = 3,
        LoggingOff = Disconnecting
    }
}
