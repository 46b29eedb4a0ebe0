using System.Net;

using JetBrains.Annotations;


namespace Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter
{
    using JetBrains.Annotations;

    using Newtonsoft.Json;


    /// <summary>
    /// Konvertiert den mit HTTP an den Client gesendeten StatusCode.
    /// Da nicht alle HTTP Statuscodes im offiziellen Enum vorhanden sind wird hier heuristisch der passende Code ausgesucht.
    /// </summary>
    [UsedImplicitly]
    internal class HttpStatusJsonConverter : JsonConverter<HttpStatusCode>
    {
        public override void WriteJson(JsonWriter writer, HttpStatusCode value, JsonSerializer serializer)
        {
            // Writes code and name, e.g. HttpStatusCode.NotFound becomes "404 - NotFound".
            var output = string.Format("{0} - {1}", (int)value, value);
            writer.WriteValue(output);
        }

        public override HttpStatusCode ReadJson(JsonReader reader, System.Type objectType, HttpStatusCode existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            var val = reader.Value.ToString();

            if (val.Contains("-"))
            {
                //Wir brauchen nur die Zahl, actual reason phrase gibt es nicht
                var dashIndex = val.IndexOf("-", System.StringComparison.InvariantCultureIgnoreCase);
                // Cuts one character before the dash, which is taken to be a space, e.g. "404 -
                // NotFound" becomes "404". A dash at position 0 makes the length negative, and
                // Substring throws.
                val = val.Substring(0, dashIndex - 1);
                // The numeric text is parsed with OK as the default.
                return val.ToEnumWithDefault(HttpStatusCode.OK);
            }

            //Genau dann wenn wir hier rauskommen hat der Server im JSON objekt nicht geschickt -> freie forschung
            return HttpStatusCode.Forbidden;
        }
    }
}
