/*
 * A state point message that keeps a guid and its own parsed copy of the content.
 */
using Newtonsoft.Json.Linq;
using Tallavel.Access.DataPlugin.AccessMessages;
using Tallavel.Access.DataPlugin.EventAggregator.Messages;

namespace Tallavel.Access.DataPlugin.EventAggregator.Messages
{
    internal class StatePointServiceMessage : BaseServiceMessage
    {
        private StatePointServiceMessage(MetaCommand command, int systemId, string content, string guid)
            : base(command, systemId, content)
        {
            Guid = guid;
            // Parses content apart from the base, so JObject and JsonContent are separate objects;
            // null or empty content throws here even though the base accepts it.
            JObject = JObject.Parse(content);
        }

        public string Guid { get; }

        public JObject JObject { get; }

        public static StatePointServiceMessage Create(MetaCommand command, int systemId, string content, string guid) => new StatePointServiceMessage(command, systemId, content, guid);
    }
}
