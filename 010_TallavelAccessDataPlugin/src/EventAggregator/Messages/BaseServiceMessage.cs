/*
 * Base for messages passed between services: the command, system id and raw JSON text, with parsed
 * meta and data tokens.
 */
using Newtonsoft.Json.Linq;
using Tallavel.Access.DataPlugin.AccessMessages;

namespace Tallavel.Access.DataPlugin.EventAggregator.Messages
{
    internal abstract class BaseServiceMessage
    {
        protected BaseServiceMessage(MetaCommand command, int systemId, string content)
        {
            Command = command;
            SystemId = systemId;
            Content = content;
            
            // With null or empty content the parsed members stay null.
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            // JObject.Parse throws on text that is not a JSON object; a missing "meta" or "data"
            // key leaves that token null.
            JsonContent = JObject.Parse(content);

            MetaToken = JsonContent["meta"];
            DataToken = JsonContent["data"];
        }

        public MetaCommand Command { get; }

        public int SystemId { get; }

        public string Content { get; }

        public JObject JsonContent { get; }

        public JToken MetaToken { get; }

        public JToken DataToken { get; }
    }
}
