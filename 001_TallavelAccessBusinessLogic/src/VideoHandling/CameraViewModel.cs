/*
 * Bindable model of one camera: each settable property raises PropertyChanged only on a real
 * change, and also raises it for the derived Key, EntityKey or PresenceAddress that depends on it.
 * Identity is EntityKey, the system id plus entity compared case-insensitively, not Key. Setting
 * SelectedSnapshot passes the snapshot to the JumpToSelectedSnapshot callback and then clears it
 * again, so the property acts as a one-shot trigger rather than stored state.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Tallavel.Access.BusinessLogic.VideoHandling
{
    public class CameraViewModel
        : INotifyPropertyChanged, IEquatable<CameraViewModel>
    {
        private string address = string.Empty;

        private string displayName = string.Empty;

        private string entity = string.Empty;

        private string id = string.Empty;

        private bool isFavorite;

        private bool isOnline;

        private bool isScanned = true;

        private Action<SnapshotViewModel> jumpToSelectedSnapshot;

        private string owner;

        /// <summary>
        /// Both indices start at int.MaxValue, so a camera without an assigned index compares
        /// higher than any camera with one.
        /// </summary>
        private int scanIndex = int.MaxValue;

        private SnapshotViewModel selectedSnapshot;

        private int sortIndex = int.MaxValue;

        private CameraStatus status;

        private int systemId;

        private CameraType cameraType;

        private VideoAvailability videoAvailability = VideoAvailability.Blocked;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Getter-only; its contents change through the collection's own methods, which raise the
        /// collection's change events, not PropertyChanged.
        /// </summary>
        public ObservableCollection<SnapshotViewModel> SnapshotListing { get; } = new ObservableCollection<SnapshotViewModel>();
        public int SystemId
        {
            get => systemId;
            set
            {
                // A new system id also notifies Key and EntityKey, which embed it, before SystemId
                // itself.
                if (systemId == value)
                {
                    return;
                }
                systemId = value;
                OnPropertyChanged(nameof(Key));
                OnPropertyChanged(nameof(EntityKey));
                OnPropertyChanged(nameof(SystemId));
            }
        }

        public string Id
        {
            get => id;
            set
            {
                // Ordinal comparison, so a change of letter case alone still counts as a change
                // and notifies Key.
                if (string.Equals(id, value, StringComparison.Ordinal))
                {
                    return;
                }
                id = value;
                OnPropertyChanged(nameof(Key));
                OnPropertyChanged(nameof(Id));
            }
        }

        public string Entity
        {
            get => entity;
            set
            {
                // A case-only change notifies here, yet Equals and GetHashCode treat EntityKey
                // case-insensitively, so such a change leaves equality unchanged.
                if (string.Equals(entity, value, StringComparison.Ordinal))
                {
                    return;
                }
                entity = value;
                OnPropertyChanged(nameof(EntityKey));
                OnPropertyChanged(nameof(Entity));
            }
        }

        public string Address
        {
            get => address;
            // Settable only from this class or subclasses.
            protected set
            {
                if (string.Equals(address, value, StringComparison.Ordinal))
                {
                    return;
                }
                address = value;
                OnPropertyChanged(nameof(PresenceAddress));
                OnPropertyChanged(nameof(Address));
            }
        }

        /// <summary>
        /// "/camera/3" gives "/presence/3"; every occurrence is replaced case-sensitively, and
        /// Address must not be null when this is read.
        /// </summary>
        public string PresenceAddress => Address.Replace("camera", "presence");

        /// <summary>
        /// System 2, Id "c7" and Entity "cam" give Key "2_c7" and EntityKey "2_cam".
        /// </summary>
        public string Key => $"{SystemId}_{Id}";

        public string EntityKey => $"{SystemId}_{Entity}";

        public string DisplayName
        {
            get => displayName;
            set
            {
                if (string.Equals(displayName, value, StringComparison.Ordinal))
                {
                    return;
                }
                displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public bool IsOnline
        {
            get => isOnline;
            set
            {
                if (isOnline == value)
                {
                    return;
                }
                isOnline = value;
                OnPropertyChanged(nameof(IsOnline));
            }
        }

        public bool IsFavorite
        {
            get => isFavorite;
            set
            {
                if (isFavorite == value)
                {
                    return;
                }
                isFavorite = value;
                OnPropertyChanged(nameof(IsFavorite));
            }
        }

        public bool IsScanned
        {
            get => isScanned;
            set
            {
                if (isScanned == value)
                {
                    return;
                }
                isScanned = value;
                OnPropertyChanged(nameof(IsScanned));
            }
        }

        public CameraType CameraType
        {
            get => cameraType;
            set
            {
                if (cameraType == value)
                {
                    return;
                }
                cameraType = value;
                OnPropertyChanged(nameof(CameraType));
            }
        }

        public CameraStatus Status
        {
            get => status;
            set
            {
                if (status == value)
                {
                    return;
                }
                status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        public int SortIndex
        {
            get => sortIndex;
            set
            {
                if (sortIndex == value)
                {
                    return;
                }
                sortIndex = value;
                OnPropertyChanged(nameof(SortIndex));
            }
        }

        public int ScanIndex
        {
            get => scanIndex;
            set
            {
                if (scanIndex == value)
                {
                    return;
                }
                scanIndex = value;
                OnPropertyChanged(nameof(ScanIndex));
            }
        }

        public VideoAvailability VideoAvailability
        {
            get => videoAvailability;
            set
            {
                if (videoAvailability == value)
                {
                    return;
                }
                videoAvailability = value;
                OnPropertyChanged(nameof(VideoAvailability));
            }
        }

        public SnapshotViewModel SelectedSnapshot
        {
            get => selectedSnapshot;
            set
            {
                // The two-argument Equals is object.Equals, which reaches SnapshotViewModel.Equals
                // and so compares Guid and SystemId, not references.
                if (Equals(selectedSnapshot, value))
                {
                    return;
                }
                selectedSnapshot = value;
                // The handler runs first and re-enters this setter with null, so listeners get two
                // SelectedSnapshot notifications, and by then the getter returns null for both.
                OnSelectedSnapshotChanged();
                OnPropertyChanged(nameof(SelectedSnapshot));
            }
        }

        public Action<SnapshotViewModel> JumpToSelectedSnapshot
        {
            get => jumpToSelectedSnapshot;
            set
            {
                // object.Equals on delegates is true when their targets and method lists match, so
                // assigning an equal delegate raises nothing.
                if (Equals(JumpToSelectedSnapshot, value))
                {
                    return;
                }
                jumpToSelectedSnapshot = value;
                OnPropertyChanged(nameof(JumpToSelectedSnapshot));
            }
        }

        public string Owner
        {
            get => owner;
            set
            {
                if (string.Equals(owner, value, StringComparison.Ordinal))
                {
                    return;
                }

                owner = value;
                OnPropertyChanged(nameof(Owner));
            }
        }

        /// <summary>
        /// Two cameras are equal when their EntityKeys match ignoring case, e.g. "1_Cam" and
        /// "1_cam", whatever their Id, Address or other values.
        /// </summary>
        public bool Equals(CameraViewModel other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return EntityKey.Equals(other.EntityKey, StringComparison.InvariantCultureIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the same runtime type, so a subclass instance never equals a base
            // CameraViewModel here, while the typed overload performs no type check.
            return obj.GetType() == GetType() && Equals((CameraViewModel)obj);
        }

        /// <summary>
        /// Uses the same case-insensitive comparer as Equals, so equal cameras hash alike; SystemId
        /// and Entity must not change while the camera is a key in a hashed collection.
        /// </summary>
        public override int GetHashCode() => StringComparer.InvariantCultureIgnoreCase.GetHashCode(EntityKey);

        public override string ToString() => $"Camera '{Key}' => '{Status}/{CameraType}' \"{DisplayName}\"";

        /// <summary>
        /// CallerMemberName supplies the caller's name when no argument is given; every call in
        /// this class passes nameof explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// The null check ends the re-entry when the setter is called with null below.
        /// </summary>
        private void OnSelectedSnapshotChanged()
        {
            if (SelectedSnapshot == null)
            {
                return;
            }
            JumpToSelectedSnapshot?.Invoke(SelectedSnapshot);
            SelectedSnapshot = null;
        }
    }
}
