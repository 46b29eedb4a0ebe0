/*
 * Wraps one I/O state point for display as a switchable, favorite-capable item and raises change
 * notifications for each property. Write access comes from the point's permission: no access or
 * read access makes it read-only, and it also reads as read-only while a switch is transitioning.
 * Setting Value writes the new value back into the wrapped point. The two Update methods take
 * either a whole new point or a single value from the handler's update stream.
 */
namespace Tallavel.Access.DomainLogic.Handler.AutomationHandler
{
    using Tallavel.Access.DomainLogic.ComponentModel;
    using Tallavel.Access.DomainLogic.Handler.VCardHandler;
    using Tallavel.Access.WebSocketModule.Services.Common;
    using Tallavel.Access.WebSocketModule.Services.IoService;

    public sealed class AutomationViewModel : PropertyChangedImplementation, IFavoriteViewModel
    {
        #region Fields

        private FavoriteType favoriteType_ = FavoriteType.AutomationFunction;

        private VCardViewModelType entityTpe_;

        private AutomationType automationType_;

        private string key_;

        private string displayName_;

        private bool isReadOnly_;

        private bool isFavorite_;

        private bool isTransitioning_;

        private bool value_;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="AutomationViewModel"/> class.
        /// </summary>
        public AutomationViewModel(IoStatePoint ioStatePoint)
        {
            favoriteType_  = FavoriteType.AutomationFunction;
            WrappedStatePoint = ioStatePoint;

            key_ = ioStatePoint.Address;
            // Any permission other than NoAccess and ReadAccess leaves the item writable.
            isReadOnly_ = ioStatePoint.Permission == ClientPermission.NoAccess
                        || ioStatePoint.Permission == ClientPermission.ReadAccess;
            displayName_ = ioStatePoint.Label;
            // Casts the point's entity type straight to VCardViewModelType.
            entityTpe_ = (VCardViewModelType)WrappedStatePoint.EntityType;
        }

        /// <summary>
        /// Only the key and the address of the wrapped point are set; label, permission and value
        /// keep their defaults.
        /// </summary>
        public AutomationViewModel(string key)
        {
            key_ = key;
            WrappedStatePoint = new IoStatePoint { Address = key };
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

        public bool IsFavorite
        {
            get => isFavorite_;
            set => SetProperty(ref isFavorite_, value);
        }

        public string DisplayName
        {
            get => displayName_;
            set => SetProperty(ref displayName_, value);
        }

        public bool IsReadOnly
        {
            // Combines the stored permission flag with IsTransitioning, so the setter changes only
            // the first part.
            get => isReadOnly_ || IsTransitioning;
            set => SetProperty(ref isReadOnly_, value);
        }

        public AutomationType AutomationType
        {
            get => automationType_;
            set => SetProperty(ref automationType_, value);
        }

        public VCardViewModelType EntityTpe
        {
            get => entityTpe_;
            set => SetProperty(ref entityTpe_, value);
        }

        public bool Value
        {
            get => value_;
            // The callback keeps WrappedStatePoint.Value equal to the value shown.
            set => SetProperty(ref value_, value, nameof(Value), () => WrappedStatePoint.Value = value);
        }

        public bool IsTransitioning
        {
            get => isTransitioning_;
            // The callback raises a change for IsReadOnly, because its getter depends on this
            // flag.
            set => SetProperty(ref isTransitioning_, value, null, () => OnPropertyChanged(nameof(IsReadOnly)));
        }

        internal IoStatePoint WrappedStatePoint { get; set; }

        internal void Update(IoStatePoint ioStatePoint)
        {
            // The point is replaced first, so the Value setter below writes into the new point.
            WrappedStatePoint = ioStatePoint;

            if (!Equals(displayName_, ioStatePoint.Label))
            {
                DisplayName = ioStatePoint.Label;
            }

            IsReadOnly = ioStatePoint.Permission == ClientPermission.NoAccess
                      || ioStatePoint.Permission == ClientPermission.ReadAccess;

            Value = ioStatePoint.Value;
        }

        internal void Update(bool value)
        {
            // A differing value is set inside a short transition so that IsReadOnly changes with
            // it.
            if (value != value_)
            {
                IsTransitioning = true;
                Value = value;
            }
            else
            {
                // An equal value still raises a change notification for Value.
                OnPropertyChanged(nameof(Value));
            }

            // Runs on both paths, so every value update ends any pending transition.
            IsTransitioning = false;
        }
    }
}
