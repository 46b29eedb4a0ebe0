/*
 * Holds the bindable state of one call: who is calling, the call's state and type, video, volume,
 * door addresses and flags. A call is identified by a system id plus either a call session id or,
 * when the session id is -1, a remote entity string. Each settable property keeps its value in a
 * backing field and raises PropertyChanged only when the value really changes, so repeated writes
 * do not refresh bindings. The derived properties CallId and CallListState have no setters, so the
 * setters they depend on raise an extra notification for them. Equality and hashing use only the
 * call identity, not the display state.
 */
namespace Tallavel.Access.BusinessLogic.CallHandling
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows.Markup;

    using Tallavel.Access.BusinessLogic.ContactHandling;
    using Tallavel.Access.BusinessLogic.VideoHandling;
    using Tallavel.Access.VideoPlugin.Controls;

    /// <summary>
    /// Two instances count as the same call when their CallId strings match, even if every other
    /// property differs.
    /// </summary>
    public class CallViewModel : INotifyPropertyChanged, IEquatable<CallViewModel>
    {
        private string displayName = string.Empty;

        private string callNumber = string.Empty;

        /// <summary>
        /// Starts at the enum's default value until CallState is first set; CallListState is
        /// derived from it.
        /// </summary>
        private AccessCallState callState;

        private AccessCallType callType;

        private bool hasVideo;

        private int volume;

        private bool isIncoming;

        private bool isForwardSource;

        private bool isHidden;

        private bool isStoreycall;

        private string callFieldEntity = string.Empty;

        /// <summary>
        /// Replacing this raises ImageControlChanged as well as PropertyChanged, so listeners that
        /// only care about the video surface can subscribe to the narrower event.
        /// </summary>
        private VideoControl imageControl;

        private ContactViewModel contact;

        private bool isUnresolved;

        /// <summary>
        /// Video starts as Blocked for a new call and changes only through the VideoAvailability
        /// setter.
        /// </summary>
        private VideoAvailability videoAvailability = VideoAvailability.Blocked;

        private bool initiateUnattendedTransfer;

        private string doorOpenerAddress = string.Empty;

        private string doorLightAddress = string.Empty;

        /// <summary>
        /// Use this constructor when the call has a session id; CallFieldEntity stays empty and
        /// CallId is built from the session id.
        /// </summary>
        public CallViewModel(int systemId, int callSessionId)
        {
            this.SystemId = systemId;
            this.CallSessionId = callSessionId;
        }

        public CallViewModel(int systemId, string remoteEntity)
        {
            this.SystemId = systemId;
            // -1 marks the call as having no session, which makes CallId use the remote entity
            // instead, for example system 2 with entity "door" gives "2_door".
            this.CallSessionId = -1;
            this.CallFieldEntity = remoteEntity;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler ImageControlChanged;

        public int CallSessionId { get; }

        public int SystemId { get; }

        /// <summary>
        /// With session 15 on system 2 this yields "2_15"; with session -1 it falls back to the
        /// entity, so changing CallFieldEntity can change the id.
        /// </summary>
        public string CallId => this.CallSessionId != -1 ? $"{this.SystemId}_{this.CallSessionId}" : $"{this.SystemId}_{this.CallFieldEntity}";

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }

            set
            {
                // Ordinal comparison means a change in letter case alone still counts as a new
                // value and is notified.
                if (string.Equals(this.displayName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.displayName = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.DisplayName)));
            }
        }

        public string CallNumber
        {
            get
            {
                return this.callNumber;
            }

            set
            {
                if (string.Equals(this.callNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.callNumber = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.CallNumber)));
            }
        }

        public AccessCallState CallState
        {
            get
            {
                return this.callState;
            }

            set
            {
                if (this.callState == value)
                {
                    return;
                }

                this.callState = value;
                // CallListState is computed from CallState, so its notification is raised here; it
                // comes before the CallState notification.
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.CallListState)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.CallState)));
            }
        }

        public AccessCallType CallType
        {
            get
            {
                return this.callType;
            }

            set
            {
                if (this.callType == value)
                {
                    return;
                }

                this.callType = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.CallType)));
            }
        }

        public bool HasVideo
        {
            get
            {
                return this.hasVideo;
            }

            set
            {
                if (this.hasVideo == value)
                {
                    return;
                }

                this.hasVideo = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.HasVideo)));
            }
        }

        public int Volume
        {
            get
            {
                return this.volume;
            }

            set
            {
                if (this.volume == value)
                {
                    return;
                }

                this.volume = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Volume)));
            }
        }

        public bool IsIncoming
        {
            get
            {
                return this.isIncoming;
            }

            set
            {
                if (this.isIncoming == value)
                {
                    return;
                }

                this.isIncoming = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsIncoming)));
            }
        }

        public bool IsForwardSource
        {
            get
            {
                return this.isForwardSource;
            }

            set
            {
                if (this.isForwardSource == value)
                {
                    return;
                }

                this.isForwardSource = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsForwardSource)));
            }
        }

        public bool IsHidden
        {
            get
            {
                return this.isHidden;
            }

            set
            {
                if (this.isHidden == value)
                {
                    return;
                }

                this.isHidden = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsHidden)));
            }
        }

        public bool IsStoreycall
        {
            get
            {
                return this.isStoreycall;
            }

            set
            {
                if (this.isStoreycall == value)
                {
                    return;
                }

                this.isStoreycall = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsStoreycall)));
            }
        }

        public string CallFieldEntity
        {
            get
            {
                return this.callFieldEntity;
            }

            set
            {
                if (string.Equals(this.callFieldEntity, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.callFieldEntity = value;
                // CallId can be built from this field, so bindings on CallId are told to re-read
                // it as well.
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.CallId)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.CallFieldEntity)));
            }
        }

        public VideoControl ImageControl
        {
            get
            {
                return this.imageControl;
            }

            set
            {
                // Static object.Equals handles null on either side, so setting null twice does not
                // raise events.
                if (Equals(this.imageControl, value))
                {
                    return;
                }

                this.imageControl = value;
                // The dedicated event fires before PropertyChanged, so its handlers see the new
                // control already stored.
                this.OnImageControlChanged();
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ImageControl)));
            }
        }

        public VideoAvailability VideoAvailability
        {
            get
            {
                return this.videoAvailability;
            }

            set
            {
                if (this.videoAvailability == value)
                {
                    return;
                }

                this.videoAvailability = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.VideoAvailability)));
            }
        }

        [DependsOn(nameof(CallState))]
        public CallListState CallListState => this.CallState == AccessCallState.Ring ? CallListState.Second : CallListState.First;

        public ContactViewModel Contact
        {
            get
            {
                return this.contact;
            }

            set
            {
                // Compared with object.Equals, so a different ContactViewModel that reports itself
                // equal does not replace the stored one.
                if (Equals(this.contact, value))
                {
                    return;
                }

                this.contact = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Contact)));
            }
        }

        public string DoorOpenerAddress
        {
            get
            {
                return this.doorOpenerAddress;
            }

            set
            {
                if (string.Equals(this.doorOpenerAddress, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.doorOpenerAddress = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.DoorOpenerAddress)));
            }
        }

        public string DoorLightAddress
        {
            get
            {
                return this.doorLightAddress;
            }

            set
            {
                if (string.Equals(this.doorLightAddress, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.doorLightAddress = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.DoorLightAddress)));
            }
        }

        public bool IsUnresolved
        {
            get
            {
                return this.isUnresolved;
            }

            set
            {
                if (this.isUnresolved == value)
                {
                    return;
                }

                this.isUnresolved = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsUnresolved)));
            }
        }

        public bool InitiateUnattendedTransfer
        {
            get
            {
                return this.initiateUnattendedTransfer;
            }

            set
            {
                if (this.initiateUnattendedTransfer == value)
                {
                    return;
                }

                this.initiateUnattendedTransfer = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.InitiateUnattendedTransfer)));
            }
        }

        /// <summary>
        /// The comparison ignores case, so ids such as "2_Door" and "2_door" are treated as the
        /// same call.
        /// </summary>
        public bool Equals(CallViewModel other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return this.CallId.Equals(other.CallId, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same runtime type, so a derived class instance never equals a
            // base instance here.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((CallViewModel)obj);
        }

        /// <summary>
        /// Combines session and system id, for example session 15 and system 2 give 15*397 = 5955,
        /// then 5955 ^ 2 = 5953; the multiplication wraps on overflow instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.CallSessionId * 397) ^ this.SystemId;
        }

        public override string ToString()
        {
            // Builds a one-line summary for logging, in the form id [number/name/type/state/Video
            // flag].
            return string.Format("Call {0} [{1}/{2}/{3}/{4}/Video {5}]", this.CallId, this.CallNumber, this.DisplayName, this.CallType, this.CallState, this.HasVideo);
        }

        protected void OnImageControlChanged()
        {
            this.ImageControlChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, e);
        }
    }
}
