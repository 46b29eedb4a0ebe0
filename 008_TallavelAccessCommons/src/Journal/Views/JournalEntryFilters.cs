/*
 * Journal filter choices. Call entries are filtered by direction and outcome, or by outcome across
 * both directions. Voicemails are filtered as new or listened. Zero means All in both enums.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Tallavel.Access.Commons.Journal.Views
{
    internal enum CallJournalEntryFilter
    {
        All = 0,
        Outgoing = 1,
        OutgoingMissed = 2,
        OutgoingSuccess = 3,
        Incoming = 4,
        IncomingMissed = 5,
        IncomingSuccess = 6,
        Success = 7,
        Missed = 8,
    }

    internal enum VoicemailEntryFilter
    {
        All = 0,
        NewVoicemails = 1,
        ListenedVoicemails = 2,
    }
}
