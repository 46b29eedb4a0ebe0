/*
 * Renders a JsonDocument as indented UTF-8 JSON text, which CapturingJsonConverter uses for
 * re-parsing and error reports.
 */
using System.IO;
using System.Text;
using System.Text.Json;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService
{
    public static class JsonDocumentExtensions
    {
        public static string ToJson(this JsonDocument document)
        {
            using var stream = new MemoryStream();
            using var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true });
            document.WriteTo(writer);
            // Flush pushes the writer's buffered bytes into the stream. Without it the output
            // would be cut short.
            writer.Flush();
            
            // GetBuffer returns the whole underlying array, including unused capacity, so only
            // Length bytes are decoded.
            return Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length);
        }
    }
}
