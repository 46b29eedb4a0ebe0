namespace Tallavel.Access.DomainLogic.Handler.StreamHandler
{
    /// <summary>
    /// State of a video stream's request to the server.
    /// </summary>
    internal enum VideoStreamState
    {
        StartRequested,
        Running,
        StopRequested,
        RestartRequired,
        Blocked
    }
}
