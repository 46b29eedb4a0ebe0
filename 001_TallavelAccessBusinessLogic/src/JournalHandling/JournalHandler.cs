/*
 * Keeps in-memory sets of call-history and voicemail journal entries, keyed by entry Key, in step
 * with two sources: full loads reported by the records service and add/delete notifications from
 * the table subscription service. Each source maps its DTOs to view models and passes them into
 * HandleRecordUpdates. That method changes the matching dictionary, raises the list-updated event
 * for that kind, and sets the missed-call or missed-voicemail flag when a newly added entry is
 * newer than the user's last call history update. The load and delete methods only send requests
 * to the records service and do not touch the dictionaries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.DataPlugin;
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Entities.Record;
using Tallavel.Access.DataPlugin.Services;
using Tallavel.Access.DataPlugin.Services.RecordService;
using Tallavel.Access.DataPlugin.Services.TableSubscriptionService;
using Tallavel.Access.Logging;

namespace Tallavel.Access.BusinessLogic.JournalHandling
{
    internal class JournalHandler : IJournalHandler
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly IMapper mapper;
        private readonly ISettingsHandler settingsHandler;
        private readonly IRecordsService recordsService;

        /// <summary>
        /// Keyed by BaseJournalEntry.Key with the default string comparer, so keys that differ only
        /// in case are separate entries here, even though the load handlers compare keys
        /// case-insensitively.
        /// </summary>
        private readonly ConcurrentDictionary<string, BaseJournalEntry> currentCallJournalEntries = new ConcurrentDictionary<string, BaseJournalEntry>();
        private readonly ConcurrentDictionary<string, BaseJournalEntry> currentVoicemailJournalEntries = new ConcurrentDictionary<string, BaseJournalEntry>();

        private bool missedCallAvailable = false;
        private bool missedVoicemailAvailable = false;

        /// <inheritdoc />
        public event EventHandler<ListUpdatedEventArgs<CallJournalEntryViewModel>> CallJournalEntriesUpdated;

        /// <inheritdoc />
        public event EventHandler<ListUpdatedEventArgs<VoicemailJournalEntryViewModel>> VoiceMailJournalEntriesUpdated;

        /// <inheritdoc />
        public event EventHandler MissedCallAvailableChanged;

        /// <inheritdoc />
        public event EventHandler MissedVoiceMailAvailableChanged;

        /// <inheritdoc />
        public IReadOnlyList<CallJournalEntryViewModel> CurrentCallJournalEntries
        {
            // Builds a new list from the dictionary values on every read. Later adds or removals
            // do not change a list already returned, and the order is the dictionary's enumeration
            // order.
            get { return currentCallJournalEntries.Values.Cast<CallJournalEntryViewModel>().ToList(); }
        }

        /// <inheritdoc />
        public IReadOnlyCollection<VoicemailJournalEntryViewModel> CurrentVoiceMailJournalEntries
        {
            get { return currentVoicemailJournalEntries.Values.Cast<VoicemailJournalEntryViewModel>().ToList(); }
        }

        /// <inheritdoc />
        public bool MissedCallAvailable
        {
            get { return missedCallAvailable; }
            set
            {
                // Returns only when false is assigned while the flag is already false. Every other
                // assignment raises MissedCallAvailableChanged, including true over true, so each
                // update batch that brings a newer entry raises it again.
                if (missedCallAvailable == value && !missedCallAvailable)
                {
                    return;
                }

                missedCallAvailable = value;
                MissedCallAvailableChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <inheritdoc />
        public bool MissedVoiceMailsAvailable
        {
            get { return missedVoicemailAvailable; }
            set
            {
                // Same rule as MissedCallAvailable: only assigning false over false stays silent.
                if (missedVoicemailAvailable == value && !missedVoicemailAvailable)
                {
                    return;
                }

                missedVoicemailAvailable = value;
                MissedVoiceMailAvailableChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public JournalHandler(IBusinessHandlerFactory businessHandlerFactory, IDataServiceFactory dataServiceFactory, IMapper mapper)
        {
            logger.Debug("Creating IJournalHandler instance.");

            this.mapper = mapper;

            settingsHandler = businessHandlerFactory.CreateSettingsHandler();
            recordsService = dataServiceFactory.CreateRecordsService();

            // This class keeps no reference to the subscription service after attaching its two
            // events, and none of the four handlers attached here is detached by this class.
            var tableSubscriptionService = dataServiceFactory.CreateTableSubscriptionService();
            tableSubscriptionService.CallDetailRecordUpdated += TableSubscriptionService_CallDetailRecordUpdated;
            tableSubscriptionService.VoicemailRecordsUpdated += TableSubscriptionService_VoiceMailRecordsUpdated;
            recordsService.CallDetailRecordsLoaded += RecordsService_CallDetailRecordsLoaded;
            recordsService.VoicemailRecordsLoaded += RecordsService_VoiceMailRecordsLoaded;
        }

        /// <inheritdoc />
        public void Reset()
        {
            logger.Debug("Cleanup of the JournalHandler instance.");

            // Clears both sets without raising update events and leaves the missed flags as they
            // are. The next load then finds no held entries for its SystemId and reports every
            // record as added.
            currentCallJournalEntries.Clear();
            currentVoicemailJournalEntries.Clear();
        }

        /// <inheritdoc />
        public void LoadCallHistory()
        {
            logger.Debug("Loading call history.");

            // Nothing is returned here; the loaded records arrive through the
            // CallDetailRecordsLoaded event handled below.
            recordsService.LoadRecords(UserTable.CallDetailRecord);
        }

        /// <inheritdoc />
        public void LoadVoiceMails()
        {
            logger.Debug("Loading voice messages.");

            recordsService.LoadRecords(UserTable.VoiceMessageRecord);
        }

        /// <inheritdoc />
        public void DeleteJournalEntry(BaseJournalEntry journalEntry)
        {
            // The runtime type picks the table: anything that is not a voicemail view model is
            // deleted from the call detail table by its Id. The dictionaries are not changed here.
            if (journalEntry is VoicemailJournalEntryViewModel)
            {
                logger.Debug("Deleting voice message '{0}'", journalEntry.Key);

                recordsService.DeleteRecord(UserTable.VoiceMessageRecord, new[] {journalEntry.Id});
                return;
            }

            logger.Debug("Deleting call list entry '{0}'", journalEntry.Key);

            recordsService.DeleteRecord(UserTable.CallDetailRecord, new[] {journalEntry.Id});
        }

        /// <inheritdoc />
        public void DeleteJournalEntry(BaseJournalEntry[] journalEntries)
        {
            if (!journalEntries.Any())
            {
                logger.Debug("No journal entries to delete");
                return;
            }

            // Only the first entry's type picks the table, and every Id goes to that table in one
            // request.
            if (journalEntries.First() is VoicemailJournalEntryViewModel)
            {
                var ids = journalEntries.Select(x => x.Id).ToArray();
                logger.Debug("Deleting voice messages: '{0}'", string.Join(", ", ids));
                recordsService.DeleteRecord(UserTable.VoiceMessageRecord, ids);
                return;
            }

            var entryIds = journalEntries.Select(x => x.Id).ToArray();
            logger.Debug("Deleting call list entries: '{0}'", string.Join(", ", entryIds));
            recordsService.DeleteRecord(UserTable.CallDetailRecord, entryIds);
        }

        /// <inheritdoc />
        public void AcknowledgeJournalEntry(BaseJournalEntry journalEntry)
        {
            // The flag is cleared even for entries held in neither dictionary. The update event is
            // raised only when the entry's Key is held for its type, with the entry as the only
            // item of the third list and the first two lists empty.
            journalEntry.IsUnacknowledged = false;

            if (journalEntry is VoicemailJournalEntryViewModel voicemailRecord)
            {
                if (currentVoicemailJournalEntries.ContainsKey(journalEntry.Key))
                {
                    OnVoiceMailJournalEntriesUpdated(ListUpdatedEventArgs<VoicemailJournalEntryViewModel>.Create(Array.Empty<VoicemailJournalEntryViewModel>(), Array.Empty<VoicemailJournalEntryViewModel>(), new[] {voicemailRecord}));
                }
            }
            else if (journalEntry is CallJournalEntryViewModel callJournalEntryViewModel)
            {
                if (currentCallJournalEntries.ContainsKey(journalEntry.Key))
                {
                    OnCallJournalEntriesUpdated(ListUpdatedEventArgs<CallJournalEntryViewModel>.Create(Array.Empty<CallJournalEntryViewModel>(), Array.Empty<CallJournalEntryViewModel>(), new[] {callJournalEntryViewModel}));
                }
            }
        }

        /// <inheritdoc />
        public void AcknowledgeJournalEntry(BaseJournalEntry[] journalEntries)
        {
            // Unlike the single-entry overload, this clears the flags without checking the
            // dictionaries and raises no update event.
            foreach (var entry in journalEntries)
            {
                entry.IsUnacknowledged = false;
            }
        }

        protected virtual void OnCallJournalEntriesUpdated(ListUpdatedEventArgs<CallJournalEntryViewModel> e)
        {
            var handler = CallJournalEntriesUpdated;
            logger.Trace("Invoking {0} event", nameof(CallJournalEntriesUpdated));
            handler?.Invoke(this, e);
        }

        protected virtual void OnVoiceMailJournalEntriesUpdated(ListUpdatedEventArgs<VoicemailJournalEntryViewModel> e)
        {
            var handler = VoiceMailJournalEntriesUpdated;
            logger.Trace("Invoking {0} event", nameof(VoiceMailJournalEntriesUpdated));
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Called when a call detail record has been loaded from either an external source or from the internal store. 
        /// </summary>
        /// <param name="sender">object that triggered the event</param>
        /// <param name="e">Event args have the content of the service call.</param>
        private void RecordsService_CallDetailRecordsLoaded(object sender, GenericListQueriedEventArgs<CallDetailRecordDto> e)
        {
            // Diffs only against held entries from the same SystemId, so a load from one system
            // never removes entries of another. Keys match case-insensitively under the current
            // culture. Example: with held keys A and B and loaded keys b and C, C is added, A is
            // removed, and b counts as B and is left as it is.
            var oldCallDetailRecords = currentCallJournalEntries.Values.Where(cnt => cnt.SystemId.Equals(e.SystemId)).ToArray();
            var added = e.Content.Where(c => !oldCallDetailRecords.Any(d => d.Key.Equals(c.Key, StringComparison.CurrentCultureIgnoreCase))).ToArray();
            var removed = oldCallDetailRecords.Where(c => !e.Content.Any(d => d.Key.Equals(c.Key, StringComparison.CurrentCultureIgnoreCase))).Cast<CallJournalEntryViewModel>().ToArray();
            // Only the added DTOs are mapped to new view models; the removed entries are the
            // instances already held.
            HandleRecordUpdates(true, mapper.Map<CallJournalEntryViewModel[]>(added), removed);
        }

        /// <summary>
        /// Called when a voice mail record has been loaded from either an external source or from the internal store. 
        /// </summary>
        /// <param name="sender">object that triggered the event</param>
        /// <param name="e">Event args have the content of the service call.</param>
        private void RecordsService_VoiceMailRecordsLoaded(object sender, GenericListQueriedEventArgs<VoicemailRecordDto> e)
        {
            // Same per-SystemId diff as for call detail records, applied to the held voicemail
            // entries.
            var oldVoiceMailsRecords = currentVoicemailJournalEntries.Values.Where(cnt => cnt.SystemId.Equals(e.SystemId)).ToArray();
            var added = e.Content.Where(c => !oldVoiceMailsRecords.Any(d => d.Key.Equals(c.Key, StringComparison.CurrentCultureIgnoreCase))).ToArray();
            var removed = oldVoiceMailsRecords.Where(c => !e.Content.Any(d => d.Key.Equals(c.Key, StringComparison.CurrentCultureIgnoreCase))).Cast<VoicemailJournalEntryViewModel>().ToArray();
            HandleRecordUpdates(false, mapper.Map<VoicemailJournalEntryViewModel[]>(added), removed);
        }

        /// <summary>
        /// Called when a call detail record has been updated. 
        /// </summary>
        /// <param name="sender">object that triggered the event</param>
        /// <param name="e">Event args have the content of the service call.</param>
        private void TableSubscriptionService_CallDetailRecordUpdated(object sender, TableSubscriptionUpdatedEventArgs<CallDetailRecordDto> e)
        {
            // Only Add and Delete are handled. Any other update type leaves the entries unchanged
            // and raises no event.
            if (e.Update == TableUpdateType.Add)
            {
                HandleRecordUpdates(true, mapper.Map<CallJournalEntryViewModel[]>(e.Items), new List<CallJournalEntryViewModel>());
                return;
            }

            if (e.Update == TableUpdateType.Delete)
            {
                // Deleted items are mapped to new view models. Removal from the dictionary works
                // by Key, and the event carries these new instances, not the stored ones.
                HandleRecordUpdates(true, new List<CallJournalEntryViewModel>(), mapper.Map<CallJournalEntryViewModel[]>(e.Items));
            }
        }

        /// <summary>
        /// Called when voice mail record has been updated. 
        /// </summary>
        /// <param name="sender">object that triggered the event</param>
        /// <param name="e">Event args have the content of the service call.</param>
        private void TableSubscriptionService_VoiceMailRecordsUpdated(object sender, TableSubscriptionUpdatedEventArgs<VoicemailRecordDto> e)
        {
            if (e.Update == TableUpdateType.Add)
            {
                HandleRecordUpdates(false, mapper.Map<VoicemailJournalEntryViewModel[]>(e.Items), new List<VoicemailJournalEntryViewModel>());
                return;
            }

            if (e.Update == TableUpdateType.Delete)
            {
                HandleRecordUpdates(false, new List<VoicemailJournalEntryViewModel>(), mapper.Map<VoicemailJournalEntryViewModel[]>(e.Items));
            }
        }

        /// <summary>
        /// Handles the incoming records and adds them to resp. removes them from the current dictionary. 
        /// The verification of the addition or removal is done in this method.
        /// This ensures that an event is only called when there are real differences in the record lists.
        /// </summary>
        /// <param name="handleCallDetails">Flag to specify whether we need to handle call details or voice mails</param>
        /// <param name="addedEntries">Records added by the service</param>
        /// <param name="removedEntries">Records removed by the service</param>
        private void HandleRecordUpdates(bool handleCallDetails, IEnumerable<BaseJournalEntry> addedEntries, IEnumerable<BaseJournalEntry> removedEntries)
        {
            // The flag chooses the dictionary here and, further down, the event and the missed
            // flag. Entries must be of the matching view model type because they are cast to it
            // for the event.
            var concurrentDictionary = currentCallJournalEntries;
            if (!handleCallDetails)
            {
                concurrentDictionary = currentVoicemailJournalEntries;
            }

            // Becomes true if at least one entry that was actually added has a TimeStamp later
            // than UserSettings.LastCallHistoryUpdate.
            var handleMissedCalls = false;

            // Materialised once, because the arrays are enumerated again for the event.
            // TryAdd leaves the stored entry in place when the key already exists, and such
            // entries are not kept here.
            var addEntries = addedEntries.Where(entry => concurrentDictionary.TryAdd(entry.Key, entry)).ToArray();
            // Enumerating the query a second time would call TryAdd again, fail for every key just
            // added and leave the added list empty.
            foreach (var entry in addEntries)
            {
                logger.Trace("Adding VoicemailJournalEntryViewModel '{0}' to dictionary.", entry.Key);
                // Strictly later only: with LastCallHistoryUpdate at 10:00, an entry stamped 10:05
                // sets the flag, while entries stamped 09:30 or exactly 10:00 are added without
                // setting it.
                if (entry.TimeStamp > settingsHandler.UserSettings.LastCallHistoryUpdate)
                {
                    handleMissedCalls = true;
                }
            }

            var remEntries = removedEntries.ToArray();
            foreach (var entry in remEntries)
            {
                // A key that is not held is only logged. The entry stays in remEntries and is
                // still reported as removed in the event.
                if (!concurrentDictionary.TryRemove(entry.Key, out _))
                {
                    logger.Debug("Unable to remove VoicemailJournalEntryViewModel '{0}_{1}' from the dictionary", entry.SystemId, entry.Id);
                }
            }

            if (handleCallDetails)
            {
                // Raised on every call, even when both lists are empty, for example after a load
                // that found no differences.
                OnCallJournalEntriesUpdated(ListUpdatedEventArgs<CallJournalEntryViewModel>.Create(addEntries.Cast<CallJournalEntryViewModel>(), remEntries.Cast<CallJournalEntryViewModel>(), Array.Empty<CallJournalEntryViewModel>()));
            }
            else
            {
                OnVoiceMailJournalEntriesUpdated(ListUpdatedEventArgs<VoicemailJournalEntryViewModel>.Create(addEntries.Cast<VoicemailJournalEntryViewModel>(), remEntries.Cast<VoicemailJournalEntryViewModel>(), Array.Empty<VoicemailJournalEntryViewModel>()));
            }

            // The missed flags are set only after the update event has been raised, and this class
            // only ever sets them to true.
            if (!handleMissedCalls)
            {
                return;
            }

            if (handleCallDetails)
            {
                MissedCallAvailable = true;
            }
            else
            {
                MissedVoiceMailsAvailable = true;
            }
        }
    }
}
