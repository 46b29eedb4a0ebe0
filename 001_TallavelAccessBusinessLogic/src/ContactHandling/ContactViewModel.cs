using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Tallavel.Access.BusinessLogic.ContactHandling
{
    /// <summary>
    /// A contact of the address book, mapped from the server's contact record. Its Uid is the
    /// contact's presence address, for example "sys/door3/presence"; the addresses of its other
    /// state points share the root before the last '/' ("sys/door3") and are made by
    /// GenerateAddresses.
    /// </summary>
    public class ContactViewModel : INotifyPropertyChanged, IEquatable<ContactViewModel>
    {
        private const string PresenceSuffix = "presence";

        private int systemId;
        private string uid = string.Empty;
        private string displayName = string.Empty;
        private string callNumber = string.Empty;
        private string comment = string.Empty;
        private ContactType contactType;
        private ContactStatus status;
        private bool isUser;
        private bool isFavorite;
        private bool isRedirected;
        private bool isDndActive;
        private string dndAddress = string.Empty;
        private string redirAddress = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public int SystemId
        {
            get => this.systemId;
            set => this.Set(ref this.systemId, value);
        }

        /// <summary>
        /// The contact's address on the server.
        /// </summary>
        public string Uid
        {
            get => this.uid;
            set => this.Set(ref this.uid, value);
        }

        /// <summary>
        /// External contacts are keyed by call number, all others by Uid, as the server record is.
        /// For example SystemId 2, Extern and "123" give "2_123".
        /// </summary>
        public string Key => this.ContactType == ContactType.Extern
            ? $"{this.SystemId}_{this.CallNumber}"
            : $"{this.SystemId}_{this.Uid}";

        /// <summary>
        /// The second segment of the Uid: "sys/door3/presence" gives "door3". Empty when the Uid
        /// has no '/'.
        /// </summary>
        public string EntityId => !string.IsNullOrEmpty(this.Uid) && this.Uid.Contains('/')
            ? this.Uid.Split('/')[1]
            : string.Empty;

        public string DisplayName
        {
            get => this.displayName;
            set => this.Set(ref this.displayName, value);
        }

        public string CallNumber
        {
            get => this.callNumber;
            set => this.Set(ref this.callNumber, value);
        }

        public string Comment
        {
            get => this.comment;
            set => this.Set(ref this.comment, value);
        }

        public ContactType ContactType
        {
            get => this.contactType;
            set => this.Set(ref this.contactType, value);
        }

        public ContactStatus Status
        {
            get => this.status;
            set => this.Set(ref this.status, value);
        }

        /// <summary>
        /// True for the logged-on user's own contact.
        /// </summary>
        public bool IsUser
        {
            get => this.isUser;
            set => this.Set(ref this.isUser, value);
        }

        public bool IsFavorite
        {
            get => this.isFavorite;
            set => this.Set(ref this.isFavorite, value);
        }

        public bool IsRedirected
        {
            get => this.isRedirected;
            set => this.Set(ref this.isRedirected, value);
        }

        public bool IsDndActive
        {
            get => this.isDndActive;
            set => this.Set(ref this.isDndActive, value);
        }

        /// <summary>
        /// A client contact is another ASHT.
        /// </summary>
        public bool IsAsht => this.ContactType == ContactType.Client;

        /// <summary>
        /// The root of the contact's state point addresses, also the target of a redirection to
        /// this contact.
        /// </summary>
        public string BaseAddress { get; private set; } = string.Empty;

        public string PresenceAddress { get; private set; } = string.Empty;

        public string LightAddress { get; private set; } = string.Empty;

        public string OpenerAddress { get; private set; } = string.Empty;

        public string DndAddress
        {
            get => this.dndAddress;
            set => this.Set(ref this.dndAddress, value);
        }

        public string RedirAddress
        {
            get => this.redirAddress;
            set => this.Set(ref this.redirAddress, value);
        }

        /// <summary>
        /// Derives the state point addresses from the Uid. DND and redirection addresses given
        /// before (the user's own, from the server) are kept.
        /// </summary>
        public void GenerateAddresses()
        {
            var root = this.Uid ?? string.Empty;
            var separator = root.LastIndexOf('/');
            if (separator >= 0)
            {
                root = root.Substring(0, separator);
            }

            this.BaseAddress = root;
            this.PresenceAddress = $"{root}/{PresenceSuffix}";
            this.LightAddress = $"{root}/{Globals.DoorLightSuffix}";
            this.OpenerAddress = $"{root}/{Globals.DoorOpenerSuffix}";

            if (string.IsNullOrEmpty(this.DndAddress))
            {
                this.DndAddress = $"{root}/{Globals.ContactDndSuffix}";
            }

            if (string.IsNullOrEmpty(this.RedirAddress))
            {
                this.RedirAddress = $"{root}/{Globals.ContactRedirSuffix}";
            }

            this.OnPropertyChanged(nameof(this.BaseAddress));
            this.OnPropertyChanged(nameof(this.PresenceAddress));
            this.OnPropertyChanged(nameof(this.LightAddress));
            this.OnPropertyChanged(nameof(this.OpenerAddress));
        }

        /// <summary>
        /// Like the server record: the same system and the same Uid.
        /// </summary>
        public bool Equals(ContactViewModel other)
        {
            if (other is null)
            {
                return false;
            }

            return ReferenceEquals(this, other) || (this.SystemId == other.SystemId && string.Equals(this.Uid, other.Uid));
        }

        public override bool Equals(object obj) => this.Equals(obj as ContactViewModel);

        public override int GetHashCode() => HashCode.Combine(this.SystemId, this.Uid);

        public override string ToString() => $"{this.DisplayName} [{this.Key}]";

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            this.OnPropertyChanged(propertyName);

            // Key and EntityId follow these.
            if (propertyName == nameof(this.SystemId) || propertyName == nameof(this.Uid) || propertyName == nameof(this.CallNumber) || propertyName == nameof(this.ContactType))
            {
                this.OnPropertyChanged(nameof(this.Key));
                this.OnPropertyChanged(nameof(this.EntityId));
            }
        }
    }
}
