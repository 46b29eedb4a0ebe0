/*
 * Wraps one away state point for binding. It copies address, label, entity type, permission and
 * value into properties that raise change notices, and keeps the wrapped state point for later
 * requests. The handler sends it full replacements through Update(DoNotDisturbStatePoint) and
 * value changes through Update(bool). IsTransitioning marks a pending switch and makes the item
 * read-only.
 */
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.WebSocketModule.Services.Common;
using Tallavel.Access.WebSocketModule.Services.DoNotDisturbService;

namespace Tallavel.Access.DomainLogic.Handler.AwayHandler
{
    public class AwayViewModel : PropertyChangedImplementation, IFavoriteViewModel
    {
        private FavoriteType favoriteType_;

        private string displayName_;

        private VCardViewModelType entityType_;

        private string key_;

        private bool isReadOnly_;

        private bool value_;

        public AwayViewModel(DoNotDisturbStatePoint awayStatePoint)
        {
            WrappedStatePoint = awayStatePoint;

            favoriteType_ = FavoriteType.AwayFunction;
            key_ = awayStatePoint.Address;
            displayName_ = awayStatePoint.Label;
            entityType_ = (VCardViewModelType)WrappedStatePoint.EntityType;

            // ReadOnly and NoAccess both make the item read-only, and any other permission leaves
            // it writable. Update applies the same rule.
            isReadOnly_ = (awayStatePoint.Permission == ClientPermission.ReadOnly) ||
                          (awayStatePoint.Permission == ClientPermission.NoAccess);

            value_ = awayStatePoint.Value;
        }

        public FavoriteType FavoriteType
        {
            get => favoriteType_;
            set => SetProperty(ref favoriteType_, value);
        }

        public string Key
        {
            get => key_;
            set => SetProperty(ref key_, value);
        }

        private bool isFavorite_;

        public bool IsFavorite
        {
            get { return isFavorite_; }
            set { SetProperty(ref isFavorite_, value); }
        }

        public string DisplayName
        {
            get => displayName_;
            set => SetProperty(ref displayName_, value);
        }

        public bool IsReadOnly
        {
            // A pending switch also reads as read-only, so a bound toggle stays locked until
            // IsTransitioning clears.
            get => isReadOnly_ || IsTransitioning;
            set => SetProperty(ref isReadOnly_, value);
        }

        public bool Value
        {
            get => value_;
            // The callback given to SetProperty also writes the new value into the wrapped state
            // point.
            set => SetProperty(ref value_, value, nameof(Value), () => WrappedStatePoint.Value = value);
        }

        private bool isTransitioning_;

        public bool IsTransitioning
        {
            get { return isTransitioning_; }
            // Changing IsTransitioning also raises a change for IsReadOnly, because that getter
            // depends on it.
            set { SetProperty(ref isTransitioning_, value, null, () => OnPropertyChanged(nameof(IsReadOnly))); }
        }

        public VCardViewModelType EntityType
        {
            get => entityType_;
            set => SetProperty(ref entityType_, value);
        }

        internal DoNotDisturbStatePoint WrappedStatePoint { get; set; }

        internal void Update(DoNotDisturbStatePoint awayStatePoint)
        {
            WrappedStatePoint = awayStatePoint;

            DisplayName = awayStatePoint.Label;

            IsReadOnly = (awayStatePoint.Permission == ClientPermission.ReadOnly) ||
                              (awayStatePoint.Permission == ClientPermission.NoAccess);

            Value = awayStatePoint.Value;
        }

        internal void Update(bool value)
        {
            // If the value is already equal, only a change notice for Value is raised so that
            // bindings refresh. Either way IsTransitioning ends false, which settles a switch the
            // handler started.
            if (value != value_)
            {
                IsTransitioning = true;
                Value = value;
            }
            else
            {
                OnPropertyChanged(nameof(Value));
            }

            IsTransitioning = false;
        }
    }
}
