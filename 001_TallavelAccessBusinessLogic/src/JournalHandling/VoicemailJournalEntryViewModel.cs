using System;

namespace Tallavel.Access.BusinessLogic.JournalHandling
{
    public class VoicemailJournalEntryViewModel : BaseJournalEntry
    {
        private string fileName;

        /// <summary>
        /// Gets or sets the file name of the voice mail.
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set
            {
                // Ordinal comparison, so a change in letter case alone counts as a change and
                // raises PropertyChanged.
                if (String.Equals(fileName, value, StringComparison.Ordinal))
                {
                    return;
                }

                fileName = value;
                OnPropertyChanged(nameof(FileName));
            }
        }
    }
}
