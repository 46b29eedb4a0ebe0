/*
 * Builds outgoing envelopes and turns received JSON text into envelopes or payloads through
 * ISerializationService. An outgoing envelope gets a new meta holding the command, the session id
 * and a fresh Guid. The payload readers address "data", or a path below it, inside the whole
 * message text. Every reader goes through Try, which turns a null result or one of the listed
 * conversion exceptions into false, a default out value and a debug log entry, so callers only
 * test the bool.
 */
namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.EnvelopeService
{
    using System;

    using Ninject.Extensions.Logging;

    using Protocol;

    using SerializationService;

    /// <summary>
    /// Builds the envelopes the services send and turns received text into envelopes through the
    /// serialization service. A received message is read as a whole ("meta" and "data"); the
    /// payload methods read "data" or a value inside it. The Try methods log and return false for
    /// text that does not fit the requested type.
    /// </summary>
    internal class EnvelopeService : LoggerBase, IEnvelopeService
    {
        /// <summary>
        /// Root of every payload path: each payload reader starts at this property of the message.
        /// </summary>
        private const string DataProperty = "data";

        private readonly ISerializationService serializationService_;

        public EnvelopeService(ILogger logger, ISerializationService serializationService)
            : base(logger)
        {
            serializationService_ = serializationService;
        }

        public Envelope<T> CreateEnvelope<T>(WebSocketClientCommand command, string sessionId, out Guid metaGuid)
            where T : new()
        {
            // Data is created with new T(), so callers can set payload fields straight away. The
            // meta Guid is handed out so the caller can match the reply to this request.
            var envelope = new Envelope<T> { Meta = CreateMeta(command, sessionId), Data = new T() };
            metaGuid = envelope.Meta.Guid;
            return envelope;
        }

        public Envelope CreateEnvelope(WebSocketClientCommand command, string sessionId)
        {
            return new Envelope { Meta = CreateMeta(command, sessionId) };
        }

        public bool TryGenerateMessageText(Envelope envelope, out string serializedEnvelope)
        {
            serializedEnvelope = null;
            // An envelope without meta, or with command None, gives false and null text, and
            // nothing is serialized.
            if (envelope?.Meta == null || envelope.Meta.Command == WebSocketClientCommand.None)
            {
                return false;
            }

            return Try(() => serializationService_.Serialize(envelope), out serializedEnvelope);
        }

        public bool TryGenerateEnvelope(string message, out Envelope envelope)
        {
            // A message whose meta reads as null counts as failed too, so a true result guarantees
            // a usable Meta.
            return Try(() => serializationService_.Deserialize<Envelope>(message), out envelope) && envelope.Meta != null;
        }

        public bool TryGenerateEnvelope<T>(string message, out Envelope<T> envelope)
            where T : new()
        {
            return Try(() => serializationService_.Deserialize<Envelope<T>>(message), out envelope) && envelope.Meta != null;
        }

        public bool TryGenerateEnvelopePayload<T>(string message, out T payload)
        {
            // Reads only the value under "data". For {"meta":{...},"data":{...}}, the inner data
            // object is deserialized as T.
            return Try(() => serializationService_.Deserialize<T>(message, DataProperty), out payload);
        }

        public bool TryGenerateEnvelopePayload<T>(string message, string subItem, out T payload)
        {
            return Try(() => serializationService_.Deserialize<T>(message, new[] { DataProperty, subItem }), out payload);
        }

        public bool TryGenerateEnvelopePayload<T>(string message, string[] subItems, out T payload)
        {
            // The path is "data" followed by the sub items. For example, {"a","b"} becomes
            // {"data","a","b"}.
            var path = new string[subItems.Length + 1];
            path[0] = DataProperty;
            subItems.CopyTo(path, 1);
            return Try(() => serializationService_.Deserialize<T>(message, path), out payload);
        }

        public bool TryGenerateEnvelopeFromType<T>(string message, out T envelope)
        {
            // Used for closed envelope types such as EnvelopeStringData, whose payload type cannot
            // meet the new() constraint of TryGenerateEnvelope<T>.
            return Try(() => serializationService_.DeserializeType<T>(message), out envelope);
        }

        private static Meta CreateMeta(WebSocketClientCommand command, string sessionId)
        {
            return new Meta { Command = command, Session = sessionId, Guid = Guid.NewGuid() };
        }

        /// <summary>
        /// A null result also returns false, so a JSON null reads as failure. Exception types
        /// outside the list are not caught and reach the caller.
        /// </summary>
        private bool Try<T>(Func<T> action, out T result)
        {
            try
            {
                result = action();
                return result != null;
            }
            catch (Exception exception) when (exception is System.Text.Json.JsonException
                                              || exception is InvalidOperationException
                                              || exception is FormatException
                                              || exception is ArgumentException
                                              || exception is System.Collections.Generic.KeyNotFoundException
                                              || exception is NotImplementedException)
            {
                // Only the target type name and the exception message are logged, not the message
                // text.
                Logger.Debug("Unable to convert {0}: {1}", typeof(T).Name, exception.Message);
                result = default;
                return false;
            }
        }
    }
}
