/*
 * Requests the state-point list for an inquirer, narrowed by FilterItem entries; RequestedType
 * stays local and is skipped by JSON.
 */
namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    using System.Text.Json.Serialization;

    internal class StatePointListPayload
    {
        public string InquirerEntityId
        {
            get;
            set;
        }

        public FilterItem[] Filter
        {
            get;
            set;
        }

        [JsonIgnore]
        public StatePointType RequestedType
        {
            get;
            set;
        }
    }
}
