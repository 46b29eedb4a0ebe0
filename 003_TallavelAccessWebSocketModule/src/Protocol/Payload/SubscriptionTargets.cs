/*
 * Names what a subscription refers to, each member carrying a Description text such as
 * "STATEPOINT" or "CAMLIST", with None described as "NOPE"; the conversion lies with
 * SubscriptionTargetsJsonConverter.
 */
namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    using System.ComponentModel;
    using System.Text.Json.Serialization;

    using Scaffolding.Services.SerializationService.Converter;

    [JsonConverter(typeof(SubscriptionTargetsJsonConverter))]
    internal enum SubscriptionTargets
    {
        [Description("NOPE")]
        None,
        [Description("STATEPOINT")]
        StatePoint,
        [Description("CONTACT")]
        ContactList,
        [Description("CALLFIELD")]
        CallField,
        [Description("CAMLIST")]
        CameraList,
        [Description("TABLE")]
        Table
    }
}
