namespace Tallavel.Access.SipPlugin.Entities
{
    /// <summary>
    /// How much the SIP stack of an account writes to its log folder; None writes no log.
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
