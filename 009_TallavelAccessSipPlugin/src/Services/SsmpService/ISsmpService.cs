using System;

using Tallavel.Access.SipPlugin.Entities.SsmpService;

namespace Tallavel.Access.SipPlugin.Services.SsmpService
{
    /// <summary>
    /// Sends SSMP text messages through an online account; the outcome of a send comes later as
    /// SsmpMessageSent with the message's Id.
    /// </summary>
    public interface ISsmpService
    {
        event EventHandler<SsmpMessageSentEventArgs> SsmpMessageSent;

        event EventHandler<SsmMessageReceivedEventArgs> SsmpMessageReceived;

        void SendMessage(SsmpMessage message);

        void SendMessage(int sipAccountId, string content);
    }
}
