/*
 * Contract for the call and voicemail journal: the load methods fill two entry lists and announce
 * them through list-updated events, while separate settable flags, each with a change event, mark
 * missed calls and voicemails. Delete and acknowledge take either one entry or an array, so a
 * whole selection can be handled in one call. EntryState sorts calls by direction and outcome.
 */
using System;
using System.Collections.Generic;

namespace Tallavel.Access.BusinessLogic.JournalHandling
{
    public interface IJournalHandler
    {
        event EventHandler<ListUpdatedEventArgs<CallJournalEntryViewModel>> CallJournalEntriesUpdated;
        event EventHandler<ListUpdatedEventArgs<VoicemailJournalEntryViewModel>> VoiceMailJournalEntriesUpdated;
        event EventHandler MissedCallAvailableChanged;
        event EventHandler MissedVoiceMailAvailableChanged;

        IReadOnlyList<CallJournalEntryViewModel> CurrentCallJournalEntries { get; }

        IReadOnlyCollection<VoicemailJournalEntryViewModel> CurrentVoiceMailJournalEntries { get; }

        bool MissedCallAvailable { get; set; }

        bool MissedVoiceMailsAvailable { get; set; }

        void Reset();

        void LoadCallHistory();

        void LoadVoiceMails();

        void DeleteJournalEntry(BaseJournalEntry journalEntry);

        void DeleteJournalEntry(BaseJournalEntry[] journalEntries);

        void AcknowledgeJournalEntry(BaseJournalEntry journalEntry);

        void AcknowledgeJournalEntry(BaseJournalEntry[] journalEntries);
    }

    public enum EntryState
    {
        IncomingSuccess,
        IncomingFailed,
        OutgoingSuccess,
        OutgoingFailed,
    }
}
