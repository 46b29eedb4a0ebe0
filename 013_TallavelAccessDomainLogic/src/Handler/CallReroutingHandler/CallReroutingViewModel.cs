/*
 * Wraps one redirection state point as bindable properties with change notices. It also keeps the
 * last non-empty value as StoredValue, which decides whether a favorite can be made. IsActive
 * means the current value is non-empty. Either Update overload applies the new data, recomputes
 * IsActive and clears IsTransitioning last, so IsReadOnly is released only after the new state is
 * in place.
 */
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.WebSocketModule.Services.Common;
using Tallavel.Access.WebSocketModule.Services.RedirectionService;

namespace Tallavel.Access.DomainLogic.Handler.CallReroutingHandler
{
    public class CallReroutingViewModel : PropertyChangedImplementation, IFavoriteViewModel
    {
        private RedirectionStatePoint wrappedStatePoint_;
        private bool isFavorite_ = false;
        private bool isTransitioning_ = false;
        private bool isActive_ = false;
        /// <summary>
        /// Holds the last non-empty value. An empty update leaves it unchanged, so a cleared
        /// redirection can still be offered as a favorite.
        /// </summary>
        private string storedValue_;

        #region Constructor
        public CallReroutingViewModel(RedirectionStatePoint statePoint)
        {
            WrappedStatePoint = statePoint;
            // Reads statePoint.Value directly, so a null state point throws here.
            IsActive = !string.IsNullOrEmpty(statePoint.Value);
        }
        #endregion

        #region Properties
        public FavoriteType FavoriteType
        {
            get { return FavoriteType.CallRerouting; }
        }

        public string Key
        {
            get { return WrappedStatePoint.Address; }
        }

        public bool IsFavorite
        {
            get { return isFavorite_; }
            set { SetProperty(ref isFavorite_, value); }
        }

        public bool IsFavoritePossible
        {
            get { return !string.IsNullOrEmpty(storedValue_); }
        }

        public string DisplayName
        {
            get { return WrappedStatePoint.Label; }
        }

        public bool IsReadOnly
        {
            // Editing is allowed only when the permission is neither Unknown nor Read and no
            // transition is in progress.
            get { return WrappedStatePoint.Permission == ClientPermission.Unknown || WrappedStatePoint.Permission == ClientPermission.Read || IsTransitioning; }
        }

        public VCardHandler.VCardViewModelType EntityType
        {
            get 
            {
                // Falls back to Intern when no state point is wrapped. Otherwise the numeric
                // entity type is cast straight to the enum.
                if(WrappedStatePoint == null)
                {
                    return VCardHandler.VCardViewModelType.Intern;
                }
                return (VCardHandler.VCardViewModelType)WrappedStatePoint.EntityType; 
            }
        }

        public string Value
        {
            get { return WrappedStatePoint.Value; }
            set
            {
                WrappedStatePoint.Value = value;
                OnPropertyChanged("Value");
            }
        }

        public string StoredValue
        {
            get { return storedValue_; }
            set
            {
                // The callback raises IsFavoritePossible, which is derived from this field.
                SetProperty(ref storedValue_, value, null, () =>
                {
                    OnPropertyChanged("IsFavoritePossible");
                });
            }
        }

        public bool IsTransitioning
        {
            get { return isTransitioning_; }
            set
            {
                // IsReadOnly depends on this flag, so its change notice is raised as well.
                SetProperty(ref isTransitioning_, value, null, () =>
                {
                    OnPropertyChanged("IsReadOnly");
                });
            }
        }

        public bool IsActive
        {
            get { return isActive_; }
            set { SetProperty(ref isActive_, value); }
        }

        internal RedirectionStatePoint WrappedStatePoint
        {
            get { return wrappedStatePoint_; }
            set
            {
                SetProperty(ref wrappedStatePoint_, value);
            }
        }
        #endregion

        #region Methods
        internal void Update(string currentValue)
        {
            // Example: Update("123") then Update("") leaves Value empty and IsActive false, but
            // StoredValue stays "123".
            Value = currentValue;
            
            if(!string.IsNullOrEmpty(currentValue))
            {
                StoredValue = currentValue;
                IsActive = true;
            } 
            else
            {
                IsActive = false;
            }
            
            // Blocks the calling thread for 100 ms before clearing IsTransitioning.
            System.Threading.Thread.Sleep(100);
            IsTransitioning = false;
        }

        internal void Update(RedirectionStatePoint statePoint)
        {
            // Sets the field directly, so no notice is raised for WrappedStatePoint, Value or
            // DisplayName. Only IsFavorite and IsReadOnly are raised below.
            wrappedStatePoint_ = statePoint;
            if(!string.IsNullOrEmpty(wrappedStatePoint_.Value))
            {
                StoredValue = wrappedStatePoint_.Value;
                IsActive = true;
            } 
            else
            {
                IsActive = false;
            }
            OnPropertyChanged("IsFavorite");
            OnPropertyChanged("IsReadOnly");
            System.Threading.Thread.Sleep(100);
            IsTransitioning = false;
        }
        #endregion
    }
}
