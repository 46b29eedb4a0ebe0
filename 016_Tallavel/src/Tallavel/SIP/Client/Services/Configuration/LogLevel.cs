namespace Tallavel.SIP.Client.Services.Configuration
{
    /// <summary>
    /// How much the SIP stack writes to its log, from nothing to everything.
    /// </summary>
    public enum LogLevel
    {
        None,
        Error,
        Warning,
        Info,
        Debug
    }
}
