/*
 * Reads CameraStatus from a JSON string. It first tries an exact-case Enum.TryParse, then a
 * case-insensitive one, so "online" and "Online" can both match a member named Online. Null,
 * whitespace or unparseable text becomes Offline. Enum.TryParse also accepts numeric strings.
 * Writing is not supported.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Tallavel.Access.WebSocketModule.Services.VideoService;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    internal class StringToCameraStatusEnumConverter : JsonConverter<CameraStatus>
    {
        public override CameraStatus Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            var text = reader.GetString();
            if (string.IsNullOrWhiteSpace(text))
            {
                return CameraStatus.Offline;
            }

            if (Enum.TryParse(text, false, out CameraStatus result))
            {
                return result;
            }

            if (!Enum.TryParse(text, true, out result))
            {
                result = CameraStatus.Offline;
            }

            return result;
        }

        public override void Write(
            Utf8JsonWriter writer,
            CameraStatus value,
            JsonSerializerOptions options) => throw new NotImplementedException();
    }
}
