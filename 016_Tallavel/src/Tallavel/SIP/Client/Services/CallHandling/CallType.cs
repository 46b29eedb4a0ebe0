namespace Tallavel.SIP.Client.Services.CallHandling
{
    /// <summary>
    /// The kind of a call. A call session starts as Default and is reset to it.
    /// </summary>
    public enum CallType
    {
        Default
    }
}
