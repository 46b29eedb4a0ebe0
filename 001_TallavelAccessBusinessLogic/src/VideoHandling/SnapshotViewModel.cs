/*
 * Bindable model of one camera snapshot: its guarded setters raise PropertyChanged only on a real
 * change, and Guid and SystemId also notify the derived Key. Equality and hashing use only Guid
 * and SystemId, so two instances with different image, time or camera data but the same pair are
 * equal and hash alike.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Tallavel.Access.BusinessLogic.VideoHandling
{
    public class SnapshotViewModel : INotifyPropertyChanged, IEquatable<SnapshotViewModel>
    {
        private Guid guid = Guid.Empty;

        private byte[] image;

        /// <summary>
        /// New instances share SystemId -1 and Guid.Empty, so any two snapshots whose pair is still
        /// at these defaults compare equal.
        /// </summary>
        private int systemId = -1;

        private DateTime time = DateTime.MinValue;

        private string cameraName = string.Empty;

        private string cameraId = string.Empty;

        private string file = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Guid
        {
            get => guid;
            set
            {
                if (guid == value)
                {
                    return;
                }
                guid = value;
                OnPropertyChanged(nameof(Key));
                OnPropertyChanged(nameof(Guid));
            }
        }

        public int SystemId
        {
            get => systemId;
            set
            {
                if (systemId == value)
                {
                    return;
                }

                systemId = value;
                OnPropertyChanged(nameof(Key));
                OnPropertyChanged(nameof(SystemId));
            }
        }

        /// <summary>
        /// System 4 and a Guid give "4_" followed by the Guid in its default hyphenated form.
        /// </summary>
        public string Key => $"{SystemId}_{Guid}";

        public DateTime Time
        {
            get => time;
            set
            {
                // Boxed DateTime values compare by ticks, so a value differing only in Kind counts
                // as unchanged and raises nothing.
                if (Equals(time, value))
                {
                    return;
                }
                time = value;
                OnPropertyChanged(nameof(Time));
            }
        }

        public string CameraName
        {
            get => cameraName;
            set
            {
                if (string.Equals(cameraName, value, StringComparison.Ordinal))
                {
                    return;
                }
                cameraName = value;
                OnPropertyChanged(nameof(CameraName));
            }
        }

        public string CameraId
        {
            get => cameraId;
            set
            {
                if (string.Equals(cameraId, value, StringComparison.Ordinal))
                {
                    return;
                }
                cameraId = value;
                OnPropertyChanged(nameof(CameraId));
            }
        }

        public object Type => null;

        public string File
        {
            get => file;
            set
            {
                if (string.Equals(file, value, StringComparison.Ordinal))
                {
                    return;
                }
                file = value;
                OnPropertyChanged(nameof(File));
            }
        }

        public byte[] Image
        {
            get => image;
            set
            {
                // Arrays compare by reference, so a new array with identical bytes still notifies,
                // while the same array changed in place does not.
                if (Equals(Image, value))
                {
                    return;
                }
                image = value;
                OnPropertyChanged(nameof(Image));
            }
        }

        /// <summary>
        /// The typed overload skips the runtime type check that Equals(object) performs.
        /// </summary>
        public bool Equals(SnapshotViewModel other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Guid.Equals(other.Guid) && SystemId == other.SystemId;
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
            return obj.GetType() == GetType() && Equals((SnapshotViewModel)obj);
        }

        /// <summary>
        /// Evaluated as (Guid hash × 397) XOR SystemId, because * binds tighter than ^; it uses
        /// only the fields Equals compares, so equal snapshots share a hash.
        /// </summary>
        public override int GetHashCode() => Guid.GetHashCode() * 397 ^ SystemId;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
