/*
 * Adds call direction and outcome to a journal entry and combines them into the read-only State.
 * Each flag setter announces State whenever its flag changes.
 */
namespace Tallavel.Access.BusinessLogic.JournalHandling
{
    public class CallJournalEntryViewModel : BaseJournalEntry
    {
        private bool isIncoming;
        private bool isSuccess;

        public bool IsIncoming
        {
            get => isIncoming;
            set
            {
                if (isIncoming == value) return;
                isIncoming = value;
                OnPropertyChanged(nameof(State));
                OnPropertyChanged(nameof(IsIncoming));
            }
        }

        public bool IsSuccess
        {
            get => isSuccess;
            set
            {
                if (isSuccess == value) return;
                isSuccess = value;
                OnPropertyChanged(nameof(State));
                OnPropertyChanged(nameof(IsSuccess));
            }
        }

        /// <summary>
        /// Maps the two flags to one of four states, e.g. IsIncoming true and IsSuccess false gives
        /// IncomingFailed. A new entry with both flags false reports OutgoingFailed.
        /// </summary>
        public EntryState State
        {
            get
            {
                if (IsIncoming)
                {
                    if (!IsSuccess) return EntryState.IncomingFailed;
                    return EntryState.IncomingSuccess;
                }
                if (!IsSuccess) return EntryState.OutgoingFailed;
                return EntryState.OutgoingSuccess;
            }
        }
    }
}
