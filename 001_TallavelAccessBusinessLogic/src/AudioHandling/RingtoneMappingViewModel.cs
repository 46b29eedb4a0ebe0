using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LiteDB;

namespace Tallavel.Access.BusinessLogic.AudioHandling
{
    /// <summary>
    /// Ties a ring tone (KeyName, the file name without extension) to a kind of call (Mapping) or,
    /// for Unique mappings, to a caller's Number. Stored per Owner in the local database, Id being
    /// the document id.
    /// </summary>
    public class RingtoneMappingViewModel : INotifyPropertyChanged, IEquatable<RingtoneMappingViewModel>
    {
        private string keyName = string.Empty;
        private string number = string.Empty;
        private Mapping mapping;
        private bool isPlaying;

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Id { get; set; }

        /// <summary>
        /// The entity of the user the mapping belongs to.
        /// </summary>
        public string Owner { get; set; } = string.Empty;

        public string KeyName
        {
            get => this.keyName;
            set => this.SetAndAssign(ref this.keyName, value);
        }

        public string Number
        {
            get => this.number;
            set => this.SetAndAssign(ref this.number, value);
        }

        public Mapping Mapping
        {
            get => this.mapping;
            set => this.SetAndAssign(ref this.mapping, value);
        }

        /// <summary>
        /// True while this mapping's tone is played for a preview.
        /// </summary>
        [BsonIgnore]
        public bool IsPlaying
        {
            get => this.isPlaying;
            set
            {
                if (this.isPlaying == value)
                {
                    return;
                }

                this.isPlaying = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Called with this mapping after its tone, number or kind changed, to store the change.
        /// </summary>
        [BsonIgnore]
        public Action<RingtoneMappingViewModel> UpdateRingtoneAssignment { get; set; }

        public bool Equals(RingtoneMappingViewModel other) => other is not null && this.Id.Equals(other.Id);

        public override bool Equals(object obj) => this.Equals(obj as RingtoneMappingViewModel);

        public override int GetHashCode() => this.Id.GetHashCode();

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SetAndAssign<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            this.OnPropertyChanged(propertyName);
            this.UpdateRingtoneAssignment?.Invoke(this);
        }
    }
}
