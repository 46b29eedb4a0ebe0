using System;

namespace Tallavel.Access.SipPlugin.Entities.SsmpService
{
    /// <summary>
    /// A text message sent or received out of dialog by one SIP account. Id identifies it to the
    /// sender until its delivery is reported. A message without recipient goes to the account's SIP
    /// server.
    /// </summary>
    public class SsmpMessage
    {
        private SsmpMessage(int sipAccountId, string content, string to, string from)
        {
            this.Id = Guid.NewGuid();
            this.SipAccountId = sipAccountId;
            this.Content = content;
            this.To = to;
            this.From = from;
        }

        public Guid Id { get; }

        public int SipAccountId { get; }

        public string Content { get; }

        public string To { get; }

        public string From { get; }

        public static SsmpMessage Create(int sipAccountId, string content)
        {
            return new SsmpMessage(sipAccountId, content, null, null);
        }

        public static SsmpMessage Create(int sipAccountId, string content, string to, string from)
        {
            return new SsmpMessage(sipAccountId, content, to, from);
        }
    }
}
