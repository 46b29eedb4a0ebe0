/*
 * Holds the shared state of a journal entry and announces each change through PropertyChanged so
 * bound views can refresh. Every setter returns early when the value is unchanged, so events fire
 * only on a real change. Setters whose field feeds a computed property also announce that
 * property. Identity rests on Id and SystemId alone: Key, Equals and GetHashCode are all built
 * from that pair, and the other fields are ignored when entries are compared.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Tallavel.Access.BusinessLogic.ContactHandling;

namespace Tallavel.Access.BusinessLogic.JournalHandling
{
    public abstract class BaseJournalEntry : INotifyPropertyChanged, IEquatable<BaseJournalEntry>
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private Guid id;
        private int systemId;
        private string displayName = string.Empty;
        private string callNumber = string.Empty;
        private DateTime timeStamp = DateTime.MinValue;
        private bool isUnacknowledged;
        /// <summary>
        /// Stored kind of contact. The ContactType getter returns it only while DisplayName is
        /// non-empty.
        /// </summary>
        private ContactType contactType = ContactType.Extern;
        private string imageLink;
        private TimeSpan length;

        public Guid Id
        {
            get => id;
            set
            {
                if (id == value) return;
                id = value;
                // Key is built from Id and SystemId, so both setters announce Key as changed too.
                OnPropertyChanged(nameof(Key));
                OnPropertyChanged(nameof(Id));
            }
        }

        public int SystemId
        {
            get => systemId;
            set
            {
                if (systemId == value) return;
                systemId = value;
                OnPropertyChanged(nameof(Key));
                OnPropertyChanged(nameof(SystemId));
            }
        }

        /// <summary>
        /// Joins SystemId and Id with an underscore, e.g. SystemId 3 gives "3_" followed by the
        /// Guid's default string form. It is recomputed on each read.
        /// </summary>
        public string Key => $"{SystemId}_{Id}";

        public string DisplayName
        {
            get => displayName;
            set
            {
                if (string.Equals(displayName, value, StringComparison.Ordinal)) return;
                // Null is stored as an empty string, so DisplayName never returns null.
                // ContactType is announced because its getter depends on whether this name is
                // empty.
                displayName = string.IsNullOrEmpty(value) ? string.Empty : value;
                OnPropertyChanged(nameof(ContactType));
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public string CallNumber
        {
            get => callNumber;
            set
            {
                if (string.Equals(callNumber, value, StringComparison.Ordinal)) return;
                // Null is normalised to empty, so CallNumber never returns null.
                callNumber = string.IsNullOrEmpty(value) ? string.Empty : value;
                OnPropertyChanged(nameof(CallNumber));
            }
        }

        public DateTime TimeStamp
        {
            get => timeStamp;
            set
            {
                if (DateTime.Equals(timeStamp, value)) return;
                timeStamp = value;
                OnPropertyChanged(nameof(TimeStamp));
            }
        }

        public bool IsUnacknowledged
        {
            get => isUnacknowledged;
            set
            {
                if (isUnacknowledged == value) return;
                isUnacknowledged = value;
                OnPropertyChanged(nameof(IsUnacknowledged));
            }
        }

        public ContactType ContactType
        {
            // An entry without a display name reports Extern whatever was stored. A stored value
            // other than Extern stays hidden until DisplayName gets text.
            get => string.IsNullOrEmpty(DisplayName) ? ContactType.Extern : contactType;
            set
            {
                // The check compares the stored field, not the getter, so a change is announced
                // even while DisplayName is empty and the visible value stays Extern.
                if (contactType == value) return;
                contactType = value;
                OnPropertyChanged(nameof(ContactType));
            }
        }

        public string ImageLink
        {
            get => imageLink;
            set
            {
                // Unlike DisplayName and CallNumber, null is kept as given here.
                if (string.Equals(imageLink, value, StringComparison.Ordinal)) return;
                imageLink = value;
                OnPropertyChanged(nameof(ImageLink));
            }
        }

        public TimeSpan Length
        {
            get => length;
            set
            {
                if (TimeSpan.Equals(length, value)) return;
                length = value;
                OnPropertyChanged(nameof(Length));
            }
        }

        public bool Equals(BaseJournalEntry other)
        {
            // BaseJournalEntry declares no == operator, so this is a reference check against null.
            if (other == null) return false;

            if (ReferenceEquals(this, other)) return true;

            // Only the Id and SystemId pair decides equality, so names, times and flags may
            // differ. Unlike Equals(object), this overload does not compare runtime types.
            return Id.Equals(other.Id) && SystemId == other.SystemId;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so two entries of different subclasses with
            // equal Id and SystemId are unequal through this overload.
            if (obj.GetType() != GetType()) return false;
            return Equals((BaseJournalEntry)obj);
        }

        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal entries hash alike, and the multiply
            // wraps in the default unchecked context. Changing Id or SystemId changes the hash,
            // which leaves an entry already in a hash-based collection filed under its old hash.
            return (Id.GetHashCode() * 397) ^ SystemId;
        }

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
