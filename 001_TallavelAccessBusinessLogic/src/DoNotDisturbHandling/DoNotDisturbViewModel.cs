using System.ComponentModel;
using System.Runtime.CompilerServices;
using Tallavel.Access.BusinessLogic.ContactHandling;

namespace Tallavel.Access.BusinessLogic.DoNotDisturbHandling
{
    /// <summary>
    /// An item that can be displayed either in a list or in a grid.
    /// </summary>
    /// <seealso cref="INotifyPropertyChanged" />
    public class DoNotDisturbViewModel : INotifyPropertyChanged
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the unique key (consists of <see cref="SystemId"/> and <see cref="Address"/>)
        /// </summary>
        public string Key => $"{this.SystemId}_{this.Address}";

        private ContactType contactType;

        /// <summary>
        /// The contact type of this item.
        /// </summary>
        public ContactType ContactType
        {
            get => this.contactType;
            set
            {
                // An unchanged value returns before notifying, so listeners see no event for it.
                if (this.contactType == value) return;
                this.contactType = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// The address of the statepoint of this item.
        /// </summary>
        private string address;
        public string Address
        {
            get => this.address;
            set
            {
                if (string.Equals(this.address, value)) return;
                this.address = value;
                // Key and EntityId are derived from Address, so they are notified too. EntityId
                // takes the second '/' segment: "a/b/c" gives "b". An address without '/' throws
                // when EntityId is read.
                this.OnPropertyChanged(nameof(Key));
                this.OnPropertyChanged(nameof(EntityId));
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// The <see cref="AccessUser"/>'s host <see cref="SystemId"/>.
        /// </summary>
        private int systemId;
        public int SystemId
        {
            get => this.systemId;
            set
            {
                if (this.systemId == value) return;
                this.systemId = value;
                // Key includes SystemId, so it is notified too. EntityId does not depend on
                // SystemId.
                this.OnPropertyChanged(nameof(Key));
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// The identifier of the owner of this item.
        /// </summary>
        public string EntityId => this.Address.Split('/')[1];

        private string displayName;
        /// <summary>
        /// The name that can be displayed in the item.
        /// </summary>
        public string DisplayName
        {
            get => this.displayName;
            set
            {
                if (string.Equals(this.displayName, value)) return;
                this.displayName = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicating whether this item (statepoint) is read-only.
        /// </summary>
        private bool isReadOnly;
        public bool IsReadOnly
        {
            get => this.isReadOnly;
            set
            {
                if (this.isReadOnly == value) return;
                this.isReadOnly = value;
                this.OnPropertyChanged();
            }
        }

        private bool isTransitioning;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is transitioning.
        /// </summary>
        public bool IsTransitioning
        {
            get => this.isTransitioning;
            set
            {
                if (this.isTransitioning == value) return;
                this.isTransitioning = value;
                this.OnPropertyChanged();
            }
        }

        private bool value;
        /// <summary>
        /// The value of the item.
        /// </summary>
        public bool Value
        {
            get => this.value;
            set
            {
                if (this.value == value) return;
                this.value = value;
                this.OnPropertyChanged();
            }
        }

        private bool isFavorite;

        /// <summary>
        /// Gets or sets a value indicating whether this item is in the favorite list.
        /// </summary>
        public bool IsFavorite
        {
            get => this.isFavorite;
            set
            {
                if (this.isFavorite == value) return;
                this.isFavorite = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString() =>
            $"StatePoint {this.Key} ('{this.DisplayName}') is readonly {this.IsReadOnly} => value {this.Value}";

        /// <summary>
        /// Updates the <see cref="Value"/> without notifying.
        /// </summary>
        /// <param name="value"></param>
        public void Update(bool value)
        {
            // The read-only state before the update
            var wasReadOnly = this.IsReadOnly;
            // do not update database or auto statepoint update
            this.IsReadOnly = true;
            // If IsReadOnly was false, listeners get three notifications in order: IsReadOnly
            // true, Value, IsReadOnly false. If it was already true, only Value notifies.
            this.Value = value;
            // The earlier read-only state is restored, which overrides any change made to
            // IsReadOnly by a Value listener.
            this.IsReadOnly = wasReadOnly;
        }

        /// <summary>
        /// Invokes the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The event is raised on the calling thread. DoNotDisturbHandler changes these models
            // on the dispatcher for live updates and inside its list merge.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
