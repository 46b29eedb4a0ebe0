namespace Tallavel.Access.SipPlugin.Entities.SsmpService
{
    /// <summary>
    /// What an SSMP message published to the SsmpService reports: the delivery of a sent message,
    /// or a received one.
    /// </summary>
    public enum SsmpResponseType
    {
        SendSucceeded,
        SendFailed,
        MessageReceived
    }
}
