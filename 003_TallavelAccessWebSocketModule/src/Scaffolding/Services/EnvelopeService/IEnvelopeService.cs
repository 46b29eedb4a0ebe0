/*
 * Builds and parses protocol envelopes. Outgoing ones are made for a command and session id, and
 * the generic form also returns a meta Guid. Incoming text becomes an envelope, a typed envelope
 * or a payload, found at the top or under one sub-item or a path of them, each Try method
 * reporting success through its return value.
 */
namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.EnvelopeService
{
    using System;

    using Protocol;

    internal interface IEnvelopeService
    {
        Envelope<T> CreateEnvelope<T>(WebSocketClientCommand command, string sessionId, out Guid metaGuid)
            where T : new();

        Envelope CreateEnvelope(WebSocketClientCommand command, string sessionId);

        bool TryGenerateMessageText(Envelope envelope, out string serializedEnvelope);

        bool TryGenerateEnvelope(string message, out Envelope envelope);

        bool TryGenerateEnvelope<T>(string message, out Envelope<T> envelope)
            where T : new();

        bool TryGenerateEnvelopePayload<T>(string message, out T payload);

        bool TryGenerateEnvelopePayload<T>(string message, string subItem, out T payload);

        bool TryGenerateEnvelopePayload<T>(string message, string[] subItems, out T payload);

        bool TryGenerateEnvelopeFromType<T>(string message, out T envelope);
    }
}
