namespace Tallavel.SIP.Client.Services.Messaging
{
    /// <summary>
    /// A text message received outside of a call (SIP MESSAGE). Instances are made only through
    /// Create and are read-only.
    /// </summary>
    public class SipMessage
    {
        private SipMessage(string data, string to, string from)
        {
            Data = data;
            To = to;
            From = from;
        }

        /// <summary>
        /// The message body as UTF-8 decoded text.
        /// </summary>
        public string Data { get; }

        /// <summary>
        /// The SIP address the message was sent to.
        /// </summary>
        public string To { get; }

        /// <summary>
        /// The sender's SIP address.
        /// </summary>
        public string From { get; }

        public static SipMessage Create(string data, string to, string from)
            => new SipMessage(data, to, from);

        public override string ToString()
        {
            return $"SipMessage || {From} -> {To} | {Data} ||";
        }
    }
}
