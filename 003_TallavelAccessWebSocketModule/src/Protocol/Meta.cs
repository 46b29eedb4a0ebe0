namespace Tallavel.Access.WebSocketModule.Protocol
{
    using System;
    using System.Net;
    using System.Text.Json.Serialization;

    using Scaffolding.Services.SerializationService.Converter;

    /// <summary>
    /// The "meta" part of an envelope. Replies echo Command and Guid of their request, and Session
    /// carries the id the server sent with ClientHello. Status is only set by the server
    /// ("200 - OK"), so a request leaves it out.
    /// </summary>
    internal class Meta
    {
        [JsonConverter(typeof(DescribedEnumConverter<WebSocketClientCommand>))]
        public WebSocketClientCommand Command { get; set; }

        public string Session { get; set; }

        public Guid Guid { get; set; }

        public string Language { get; set; }

        [JsonConverter(typeof(HttpStatusCodeJsonConverter))]
        public HttpStatusCode? Status { get; set; }
    }
}
