/*
 * Names nine call journal filters: all, by direction, by missed or successful outcome, and both
 * combined.
 */
namespace Tallavel.Access.Concierge.Views.Journal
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
        Missed
    }
}
