/*
 * Journal entry filters by call direction, by outcome, or by both combined. All is zero, so it is
 * the default.
 */
namespace Tallavel.Access.Client.Views.Journal
{
    internal enum CallJournalEntryFilter
    {
        All,
        Outgoing,
        OutgoingMissed,
        OutgoingSuccess,
        Incoming,
        IncomingMissed,
        IncomingSuccess,
        Success,
        Missed,
    }
}
