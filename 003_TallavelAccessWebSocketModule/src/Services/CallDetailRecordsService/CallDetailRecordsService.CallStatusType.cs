/*
 * Call outcomes with texts such as "IN_OK" and "OUT_FAIL". Accepted, Missed and Sent share values,
 * so Accepted equals IncomingSuccess; OutgoingFail has no alias, and Unknown, value 0, has no
 * description.
 */
namespace Tallavel.Access.WebSocketModule.Services.CallDetailRecordsService
{
    using System.ComponentModel;

    public enum CallDetailStatus
    {
        Unknown,

        [Description("IN_OK")]
        IncomingSuccess,

        [Description("IN_FAIL")]
        IncomingFailed,

        [Description("OUT_OK")]
        OutgoingSuccess,

        [Description("OUT_FAIL")]
        OutgoingFail,

        // The names the domain logic uses for the same states.
        [Description("IN_OK")]
        Accepted = IncomingSuccess,

        [Description("IN_FAIL")]
        Missed = IncomingFailed,

        [Description("OUT_OK")]
        Sent = OutgoingSuccess
    }
}
