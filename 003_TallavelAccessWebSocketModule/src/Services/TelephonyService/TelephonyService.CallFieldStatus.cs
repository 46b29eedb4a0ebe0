/*
 * Call-field states converted by CallFieldStatusJsonConverter. Each alias shares a value, so
 * Closed equals Disconnecting, while Unanswered has no alias.
 */
namespace Tallavel.Access.WebSocketModule.Services.TelephonyService
{
    using System.Text.Json.Serialization;

    using Scaffolding.Services.SerializationService.Converter;

    [JsonConverter(typeof(CallFieldStatusJsonConverter))]
    public enum CallFieldStatus
    {
        Invite,
        Ring,
        Online,
        Hold,
        Disconnecting,
        Unanswered,

        // The names the domain logic uses for the same states.
        Initiated = Invite,
        Rings = Ring,
        Active = Online,
        OnHold = Hold,
        Closed = Disconnecting
    }
}
