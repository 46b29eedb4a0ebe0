/*
 * Converts ClientPermission to and from a bare JSON number rather than a name.
 */
namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    using Tallavel.Access.WebSocketModule.Services.Common;

    /// <summary>
    /// A simple JSON serializer (non web-api) converter between the JSON value object "ClientPermission" and the C# enumeration "ClientPermission".
    /// </summary>
    public class ClientPermissionJsonConverter : JsonConverter<ClientPermission>
    {
        public override ClientPermission Read(ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            // Accepts only a number token that fits a byte and is at most 3, so 2 reads as Write
            // and 3 as ReadWrite, while 4, -1, 300 or a string fall through to the throw.
            if (reader.TokenType == JsonTokenType.Number && reader.TryGetByte(out byte value) && value <= 3) {
                return (ClientPermission)value;
            }

            throw new ValidationException($"Json value: \"{reader.GetString()}\" is not a valid {nameof(ClientPermission)}");
        }

        /// <summary>
        /// Writes the underlying value as raw text, so ReadWrite and its alias Administrator both
        /// go out as 3.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, ClientPermission value, JsonSerializerOptions options)
        {
            writer.WriteRawValue(((byte)value).ToString());
        }
    }
}
