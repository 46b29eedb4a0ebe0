/*
 * A subscription message carrying a guid and its own parsed copy of the content.
 */
using Newtonsoft.Json.Linq;
using Tallavel.Access.DataPlugin.AccessMessages;
using Tallavel.Access.DataPlugin.EventAggregator.Messages;

namespace Tallavel.Access.DataPlugin.EventAggregator.Messages
{
    internal class SubscriptionServiceMessage : BaseServiceMessage
    {
        private SubscriptionServiceMessage(MetaCommand command, int systemId, string content, string guid)
            : base(command, systemId, content)
        {
            Guid = guid;
            // Content must be a JSON object here; the base skips parsing empty text, but this line
            // still runs and throws on it.
            JObject = JObject.Parse(content);
        }

        public string Guid { get; }

        public JObject JObject { get; }

        public static SubscriptionServiceMessage Create(MetaCommand command, int accessUserId, string content, string guid) => new SubscriptionServiceMessage(command, accessUserId, content, guid);
    }
}
