/*
 * Call kinds for the call field, converted by CallFieldCallTypeJsonConverter; InternalCall is
 * value 0 and so the default.
 */
namespace Tallavel.Access.WebSocketModule.Services.TelephonyService
{
    using System.Text.Json.Serialization;

    using Scaffolding.Services.SerializationService.Converter;

    [JsonConverter(typeof(CallFieldCallTypeJsonConverter))]
    public enum CallFieldCallType
    {
        InternalCall,
        DoorCall,
        ConciergeCall,
        ExternalCall,
        StoreyCall,
        Assistant
    }
}
