/*
 * Shapes a table-change notification: a subscription target, an address naming the table and
 * entity, and a value holding the kind of change plus the changed record of type T.
 */
namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    using System.Text.Json.Serialization;

    using Services.Common;

    internal class ClientUpdatedTablePayload<T>
    {
        [JsonPropertyName("target")]
        public SubscriptionTargets Target
        {
            get;
            set;
        }

        [JsonPropertyName("address")]
        public ClientUpdatedTableAddress TableDetails
        {
            get;
            set;
        } = new ClientUpdatedTableAddress();

        [JsonPropertyName("value")]
        public ClientUpdatedTableValue<T> Value
        {
            get;
            set;
        } = new ClientUpdatedTableValue<T>();
    }

    internal class ClientUpdatedTableAddress
    {
        public RecordTableType TableId { get; set; }
        public string EntityId { get; set; }
    }

    internal class ClientUpdatedTableValue
    {
        public TableUpdateType UpdateType { get; set; }
    }

    /// <summary>
    /// Keeping UpdateType in a non-generic base lets it be handled without knowing the record type
    /// parameter.
    /// </summary>
    internal class ClientUpdatedTableValue<T> : ClientUpdatedTableValue
    {
        public T Record { get; set; }
    }
}
