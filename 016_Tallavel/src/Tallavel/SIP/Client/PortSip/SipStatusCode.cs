namespace Tallavel.SIP.Client.PortSip
{
    /// <summary>
    /// SIP response codes (RFC 3261) the server or the remote party answers with. The values are the
    /// codes themselves, so a code from the stack is cast to this enum; None means no answer came.
    /// </summary>
    public enum SipStatusCode
    {
        None = 0,
        Trying = 100,
        Ringing = 180,
        SessionProgress = 183,
        Ok = 200,
        Accepted = 202,
        MovedTemporarily = 302,
        BadRequest = 400,
        Unauthorized = 401,
        Forbidden = 403,
        NotFound = 404,
        ProxyAuthenticationRequired = 407,
        RequestTimeout = 408,
        TemporarilyUnavailable = 480,
        BusyHere = 486,
        RequestTerminated = 487,
        NotAcceptableHere = 488,
        ServerInternalError = 500,
        ServiceUnavailable = 503,
        ServerTimeout = 504,
        BusyEverywhere = 600,
        Decline = 603
    }
}
