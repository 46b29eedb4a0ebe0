/*
 * Covers a state-point query: the non-generic class names the inquirer and the state-point
 * address, and the generic one carries the returned type, label, value of type T and access
 * rights.
 */
namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    using System.Text.Json.Serialization;

    using Scaffolding.Services.SerializationService.Converter;

    using Services.Common;

    internal class StatePointGetPayload
    {
        public string InquirerEntityId
        {
            get;
            set;
        }

        /// <summary>
        /// Original Json property name: statepointAddress
        /// </summary>
        [JsonPropertyName("statepointAddress")]
        public string StatePointAddress
        {
            get;
            set;
        }
        /// <summary>
        /// RequestedType is skipped by JSON, so it never goes on the wire and stays None after
        /// deserializing; code must set it locally.
        /// </summary>
        [JsonIgnore]
        public StatePointType RequestedType {
            get;
            set;
        }
    }

    internal class StatePointGetPayload<T>
    {
        /// <summary>
        /// Unlike in the request class, RequestedType here is serialized.
        /// </summary>
        public StatePointType RequestedType
        {
            get;
            set;
        }

        public string Label
        {
            get;
            set;
        }

        /// <summary>
        /// The rights that follow are read by ClientPermissionJsonConverter, which accepts only a
        /// number from 0 to 3; anything else fails the whole deserialization.
        /// </summary>
        public T Value
        {
            get;
            set;
        }

        /// <summary>
        /// Original Json property name: rights
        /// </summary>
        [JsonPropertyName("rights")]
        [JsonConverter(typeof(ClientPermissionJsonConverter))]
        public ClientPermission Permission
        {
            get;
            set;
        }
    }
}
