/*
 * Carries an SSMP event from the wrapper layer to SsmpService. It holds either the result of a
 * send, identified by account and send id, or a received message.
 */
using Tallavel.Access.SipPlugin.Entities.SsmpService;

namespace Tallavel.Access.SipPlugin.Services.SsmpService
{
    internal class SsmpServiceMessage
    {
        public int SipAccountId { get; set; }

        public SsmpResponseType ResponseType { get; set; }

        public int SentMessageId { get; set; }

        public SsmpMessage ReceivedMessage { get; set; }

        /// <summary>
        /// Builds a send result; ReceivedMessage stays null.
        /// </summary>
        public static SsmpServiceMessage Create(int sipAccountId, SsmpResponseType responseType, int sentMessageId)
        {
            return new SsmpServiceMessage
            {
                SipAccountId = sipAccountId,
                ResponseType = responseType,
                SentMessageId = sentMessageId
            };
        }

        /// <summary>
        /// Builds a received message; SentMessageId stays 0, and HandleMessage reads it only for
        /// the two send-result cases.
        /// </summary>
        public static SsmpServiceMessage Create(int sipAccountId, SsmpResponseType responseType, SsmpMessage receivedMessage)
        {
            return new SsmpServiceMessage
            {
                SipAccountId = sipAccountId,
                ResponseType = responseType,
                ReceivedMessage = receivedMessage
            };
        }
    }
}
