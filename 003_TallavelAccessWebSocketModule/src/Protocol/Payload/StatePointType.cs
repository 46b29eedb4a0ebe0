/*
 * State-point kinds that DescribedEnumConverter reads and writes as their Description text, so
 * Redirection goes on the wire as "REDIR" and DoNotDisturb as "DND".
 */
namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    using System.ComponentModel;
    using System.Text.Json.Serialization;

    using Scaffolding.Services.SerializationService.Converter;

    [JsonConverter(typeof(DescribedEnumConverter<StatePointType>))]
    internal enum StatePointType
    {
        [Description("NONE")] None,
        [Description("CAMERA")] Camera,
        [Description("BOOL")] Bool,
        [Description("REDIR")] Redirection,
        [Description("PRESENCE")] Presence,
        [Description("DOORMATIC")] Doormatic,
        [Description("DND")] DoNotDisturb,
        [Description("AUTOMATION")] Automation
    }
}
