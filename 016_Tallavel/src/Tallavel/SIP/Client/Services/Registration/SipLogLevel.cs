namespace Tallavel.SIP.Client.Services.Registration
{
    /// <summary>
    /// How much the SIP stack writes to the log folder of a registration. The names are those the
    /// settings hold (e.g. "Info"); each maps to one PORTSIP_LOG_LEVEL.
    /// </summary>
    public enum SipLogLevel
    {
        None,
        Error,
        Warning,
        Info,
        Debug
    }
}
