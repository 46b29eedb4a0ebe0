/*
 * Maps ClientPermission to short JSON strings: "r" for Read, "w" for Write, and "rw" for
 * ReadWrite. Matching is exact and case-sensitive, so "R", null or any other text reads as None.
 * "wr" is also read as ReadWrite but is written back as "rw".
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    public class ClientPermissionJsonConverter : JsonConverter<ClientPermission>
    {
        public override ClientPermission Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            var value = reader.GetString();
            switch (value)
            {
                case "r":
                    return ClientPermission.Read;
                case "w":
                    return ClientPermission.Write;
                case "rw":
                case "wr":
                    return ClientPermission.ReadWrite;
                default:
                    return ClientPermission.None;
            }
        }

        public override void Write(
            Utf8JsonWriter writer,
            ClientPermission value,
            JsonSerializerOptions options)
        {
            // None and any value not listed below fall through, so they are written as an empty
            // string, which reads back as None.
            var jsonValue = "";
            switch (value)
            {
                case ClientPermission.Read:
                    jsonValue = "r";
                    break;
                case ClientPermission.Write:
                    jsonValue = "w";
                    break;
                case ClientPermission.ReadWrite:
                    jsonValue = "rw";
                    break;
            }

            writer.WriteStringValue(jsonValue);
        }
    }
}
