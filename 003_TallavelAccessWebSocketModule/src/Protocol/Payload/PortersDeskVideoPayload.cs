namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    using System.Text.Json.Serialization;

    /// <summary>
    /// Names the camera and the recipient entity. The C# properties can be renamed safely because
    /// the attributes fix the wire names.
    /// </summary>
    internal class PortersDeskVideoPayload
    {
        /// <summary>
        /// Original JSON property name:
        /// camera
        /// </summary>
        [JsonPropertyName("camera")]
        public string Source { get; set; }

        /// <summary>
        /// Original JSON property name:
        /// recipientEntityId
        /// </summary>
        [JsonPropertyName("recipientEntityId")]
        public string Target { get; set; }
    }
}
