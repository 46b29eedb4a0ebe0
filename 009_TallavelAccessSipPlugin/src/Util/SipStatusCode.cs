namespace Tallavel.Access.SipPlugin.Util
{
    /// <summary>
    /// SIP final response codes with which a call fails.
    /// </summary>
    public enum SipStatusCode
    {
        MovedTemporarily = 302,
        Unauthorized = 401,
        Forbidden = 403,
        NotFound = 404,
        RequestTimeout = 408,
        TemporarilyUnavailable = 480,
        BusyHere = 486,
        RequestTerminated = 487,
        ServerInternalError = 500,
        ServiceUnavailable = 503,
        Decline = 603
    }
}
