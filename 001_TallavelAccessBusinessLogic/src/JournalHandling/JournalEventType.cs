using Tallavel.Access.DataPlugin.Entities.Record;

namespace Tallavel.Access.BusinessLogic.JournalHandling
{
    /// <summary>
    /// The journal's names for the status of a call detail record.
    /// </summary>
    public static class JournalEventType
    {
        public const CallDetailStatus ReceivedCall = CallDetailStatus.IncomingSuccess;

        public const CallDetailStatus MissedCall = CallDetailStatus.IncomingFailed;

        public const CallDetailStatus OutgoingCall = CallDetailStatus.OutgoingSuccess;
    }
}
