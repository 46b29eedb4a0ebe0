/*
 * Converts TableUpdateType to and from its Description text, each call running inside a
 * Logger.MethodLogWrapper scope that is disposed when the method returns or throws.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Linq;

using Tallavel.Basics.EnumExtension;
using Logger = Tallavel.Access.WebSocketModule.Logger;

namespace Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter
{
    internal class TableUpdateTypeJsonConverter : JsonConverter<Protocol.Payload.TableUpdateType>
    {
        public override Protocol.Payload.TableUpdateType Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using (new Logger.MethodLogWrapper(null, true)) {
                // Only a string token is accepted. It is compared ordinally with each member's
                // description, so "TABLECREATED" reads as TableCreated, while "tablecreated"
                // differs in case; when nothing matches, FirstOrDefault yields
                // default(TableUpdateType), which is None.
                if (reader.TokenType == JsonTokenType.String)
                {
                    string readerValue = reader.GetString();
                    return Enum.GetValues(typeof(Protocol.Payload.TableUpdateType))
                        .Cast<Protocol.Payload.TableUpdateType>()
                        .FirstOrDefault(value =>
                            value.GetActualDescription().Equals(readerValue,
                                StringComparison.Ordinal));
                }

                // Any other token, such as a number or null, throws JsonException.
                throw new JsonException();
            }
        }

        public override void Write(Utf8JsonWriter writer, Protocol.Payload.TableUpdateType value, JsonSerializerOptions options)
        {
            using (new Logger.MethodLogWrapper(null, true)) {
                // Each of the four described members writes its own description. None or any value
                // outside the enum reaches default and throws, so a ClientUpdatedTableValue left
                // with UpdateType None cannot be serialized.
                switch (value) {
                    case Protocol.Payload.TableUpdateType.TableRecordAdded:
                        writer.WriteStringValue(
                            Protocol.Payload.TableUpdateType.TableRecordAdded.GetActualDescription());
                        break;
                    case Protocol.Payload.TableUpdateType.TableCreated:
                        writer.WriteStringValue(Protocol.Payload.TableUpdateType.TableCreated.GetActualDescription());
                        break;
                    case Protocol.Payload.TableUpdateType.TableRecordDeleted:
                        writer.WriteStringValue(
                           Protocol.Payload.TableUpdateType.TableRecordDeleted.GetActualDescription());
                        break;
                    case Protocol.Payload.TableUpdateType.TableRecordUpdated:
                        writer.WriteStringValue(Protocol.Payload.TableUpdateType.TableRecordUpdated
                            .GetActualDescription());
                        break;
                    default:
                        throw new JsonException();
                }
            }
        }
    }
}
