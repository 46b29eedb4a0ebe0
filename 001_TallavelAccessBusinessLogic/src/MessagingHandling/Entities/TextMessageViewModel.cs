/*
 * Models a single text message for data binding. Each setter raises PropertyChanged with its own
 * name, taken from CallerMemberName, and only when the value actually differs. The constructor
 * gives the message a fresh Guid and its source. Targets is a fixed collection that callers fill.
 * IsValid reports whether the fields together form a complete message.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Tallavel.Access.BusinessLogic.MessagingHandling.Entities
{
    public class TextMessageViewModel : INotifyPropertyChanged
    {
        public TextMessageViewModel(string source)
        {
            // Assigned through the setters while no handler can be attached yet, so these events
            // reach no one.
            Id = Guid.NewGuid();
            Source = source;
        }

        private Guid id;
        /// <summary>
        /// Has no default, so it stays null if the constructor receives null.
        /// </summary>
        private string source;
        /// <summary>
        /// Header and Content start empty, but their setters store null as given.
        /// </summary>
        private string header = string.Empty;
        private string content = string.Empty;
        private DateTime timeStamp;
        private bool isNew;
        private bool isIncoming;
        private bool isDelivered;

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Id
        {
            get => id;
            set
            {
                if (id == value) return;
                id = value;
                OnPropertyChanged();
            }
        }

        public string Source
        {
            get => source;
            set
            {
                if (string.Equals(source, value, StringComparison.Ordinal)) return;
                source = value;
                OnPropertyChanged();
            }
        }

        public string Header
        {
            get => header;
            set
            {
                if (string.Equals(header, value, StringComparison.Ordinal)) return;
                header = value;
                OnPropertyChanged();
            }
        }

        public string Content
        {
            get => content;
            set
            {
                if (string.Equals(content, value, StringComparison.Ordinal)) return;
                content = value;
                OnPropertyChanged();
            }
        }

        public DateTime TimeStamp
        {
            get => timeStamp;
            set
            {
                if (DateTime.Equals(timeStamp, value)) return;
                timeStamp = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Get-only: the collection instance never changes, but callers add and remove recipients.
        /// Those changes raise the collection's own CollectionChanged, not PropertyChanged.
        /// </summary>
        public ObservableCollection<string> Targets { get; } = new ObservableCollection<string>();

        public bool IsNew
        {
            get => isNew;
            set
            {
                if (isNew == value) return;
                isNew = value;
                OnPropertyChanged();
            }
        }

        public bool IsIncoming
        {
            get => isIncoming;
            set
            {
                if (isIncoming == value) return;
                isIncoming = value;
                OnPropertyChanged();
            }
        }

        public bool IsDelivered
        {
            get => isDelivered;
            set
            {
                if (isDelivered == value) return;
                isDelivered = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Needs a non-empty Source, at least one target, a Header of six or more characters and
        /// non-empty Content. For example, Header "Alert" (five characters) fails while "Alerts"
        /// passes. A freshly constructed message fails because Targets and Content start empty. A
        /// null Header makes the Length check throw NullReferenceException instead of returning
        /// false.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(Source) ||
                !Targets.Any() ||
                (Header.Length < 6) ||
                string.IsNullOrEmpty(Content))
            {
                return false;
            }
            return true;
        }



        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
