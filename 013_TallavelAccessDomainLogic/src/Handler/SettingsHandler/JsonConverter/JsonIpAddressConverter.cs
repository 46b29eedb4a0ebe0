using System;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Tallavel.Access.DomainLogic.Handler.SettingsHandler.JsonConverter
{
    /// <summary>
    /// Writes an IP address as its text ("192.0.2.10") and reads it back; text that is no address
    /// reads as IPAddress.None.
    /// </summary>
    public class JsonIpAddressConverter : JsonConverter<IPAddress>
    {
        public override IPAddress Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var text = reader.TokenType == JsonTokenType.String ? reader.GetString() : null;

            return IPAddress.TryParse(text, out var address) ? address : IPAddress.None;
        }

        public override void Write(Utf8JsonWriter writer, IPAddress value, JsonSerializerOptions options)
        {
            writer.WriteStringValue((value ?? IPAddress.None).ToString());
        }
    }
}
