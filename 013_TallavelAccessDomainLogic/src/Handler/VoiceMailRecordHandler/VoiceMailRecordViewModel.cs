/*
 * Wraps one server voicemail record as a view model that the handler keeps in its list and passes
 * to the journal as an IJournalRecord. The constructor copies the values once, and after that they
 * change only through setters that all go through SetProperty. Equality and hashing use Id alone.
 */
using System;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.WebSocketModule.Services.VoiceMailRecordsService;

namespace Tallavel.Access.DomainLogic.Handler.VoiceMailRecordHandler
{
    public class VoiceMailRecordViewModel : PropertyChangedImplementation, IJournalRecord, IEquatable<VoiceMailRecordViewModel>
    {

        private bool isUnacknowledged_;
        private Guid id_;
        private string displayName_;
        private string callNumber_;
        private DateTime timeStamp_;
        private TimeSpan length_;
        private VCardViewModelType entityType_;
        private string voiceMail_;
        private string fileName_;

        /// <summary>
        /// The ContactType cast maps by numeric value, so the two enums must keep matching values.
        /// VoiceMail starts as an empty string and IsUnacknowledged as false until the handler sets
        /// it.
        /// </summary>
        public VoiceMailRecordViewModel(VoicemailRecord record)
        {
            id_ = record.Id;
            displayName_ = record.DisplayName;
            callNumber_ = record.CallNumber;
            timeStamp_ = record.TimeStamp;
            length_ = record.Length;
            entityType_ = (VCardViewModelType)record.ContactType;
            voiceMail_ = string.Empty;
            fileName_ = record.FileName;
        }

        public Guid Id { get => id_; set => SetProperty(ref id_, value); }
        public string DisplayName { get => displayName_; set => SetProperty(ref displayName_, value); }
        public string CallNumber { get => callNumber_; set => SetProperty(ref callNumber_, value); }
        public DateTime TimeStamp { get => timeStamp_; set => SetProperty(ref timeStamp_, value); }
        public TimeSpan Length { get => length_; set => SetProperty(ref length_, value); }
        public bool IsUnacknowledged { get => isUnacknowledged_; set => SetProperty(ref isUnacknowledged_, value); }
        public VCardViewModelType EntityType { get => entityType_; set => SetProperty(ref entityType_, value); }
        public string VoiceMail { get => voiceMail_; set => SetProperty(ref voiceMail_, value); }
        public string FileName { get => fileName_; set => SetProperty(ref fileName_, value); }

        /// <summary>
        /// Two instances with the same Id are equal even when every other property differs.
        /// </summary>
        public bool Equals(VoiceMailRecordViewModel other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Id.Equals(other.Id);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact runtime type must match, so an instance of a derived type never equals a
            // base instance.
            return obj.GetType() == GetType() && Equals((VoiceMailRecordViewModel)obj);
        }

        /// <summary>
        /// Hashes only Id, to match Equals; changing Id while the object sits in a hashed
        /// collection would make it unreachable there.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }

}
