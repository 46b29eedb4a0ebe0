/*
 * Kinds of table change that TableUpdateTypeJsonConverter reads and writes by Description text.
 * None has no description, and that converter throws when asked to write it.
 */
namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    using System.ComponentModel;
    using System.Text.Json.Serialization;

    using Scaffolding.Services.SerializationService.Converter;

    [JsonConverter(typeof(TableUpdateTypeJsonConverter))]
    internal enum TableUpdateType
    {
        None,
        [Description("TABLERECORDADDED")]
        TableRecordAdded,
        [Description("TABLECREATED")]
        TableCreated,
        [Description("TABLERECORDDELETED")]
        TableRecordDeleted,
        [Description("TABLERECORDUPDATED")]
        TableRecordUpdated
    }
}
