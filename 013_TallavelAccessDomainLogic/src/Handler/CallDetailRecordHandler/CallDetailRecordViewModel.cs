/*
 * Holds one call detail record as a journal entry that raises change notices. It derives direction
 * and outcome from the record status and compares entries by Id only.
 */
using System;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.WebSocketModule.Services.CallDetailRecordsService;

namespace Tallavel.Access.DomainLogic.Handler.CallDetailRecordHandler
{
    public class CallDetailRecordViewModel : PropertyChangedImplementation, IJournalRecord, IEquatable<CallDetailRecordViewModel>
    {
        private bool isUnacknowledged_;
        private Guid id_;
        private string displayName_;
        private string callNumber_;
        private DateTime timeStamp_;
        private TimeSpan length_;
        private bool isIncoming_;
        private bool isSuccess_;
        private VCardViewModelType entityType_;

        public CallDetailRecordViewModel(CallDetailRecord record)
        {
            id_ = record.Id;

            displayName_ = record.DisplayName;
            callNumber_ = record.CallNumber;
            timeStamp_ = record.TimeStamp;

            length_ = record.Length;

            // Status sets two flags. Accepted gives incoming and successful, Missed gives incoming
            // and unsuccessful, and Sent gives outgoing and successful. Any other status leaves
            // both flags false.
            isIncoming_ = ((record.Status == CallDetailStatus.Accepted) || (record.Status == CallDetailStatus.Missed));
            isSuccess_ = ((record.Status == CallDetailStatus.Accepted) || (record.Status == CallDetailStatus.Sent));

            // The cast keeps the numeric value of the contact type, so each contact type maps to
            // the VCardViewModelType member with the same number.
            entityType_ = (VCardViewModelType)record.ContactType;
        }

        public Guid Id
        {
            get { return id_; }
            set { SetProperty(ref id_, value); }
        }

        public string DisplayName
        {
            get { return displayName_; }
            set { SetProperty(ref displayName_, value); }
        }

        public string CallNumber
        {
            get { return callNumber_; }
            set { SetProperty(ref callNumber_, value); }
        }

        public DateTime TimeStamp
        {
            get { return timeStamp_; }
            set { SetProperty(ref timeStamp_, value); }
        }

        public TimeSpan Length
        {
            get { return length_; }
            set { SetProperty(ref length_, value); }
        }

        /// <summary>
        /// The constructor does not set this from the record, so it starts false.
        /// </summary>
        public bool IsUnacknowledged
        {
            get { return isUnacknowledged_; }
            set { SetProperty(ref isUnacknowledged_, value); }
        }

        public bool IsIncoming
        {
            get { return isIncoming_; }
            set { SetProperty(ref isIncoming_, value); }
        }

        public bool IsSuccess
        {
            get { return isSuccess_; }
            set { SetProperty(ref isSuccess_, value); }
        }

        public VCardViewModelType EntityType
        {
            get { return entityType_; }
            set { SetProperty(ref entityType_, value); }
        }

        /// <summary>
        /// Equality rests on Id alone, so two view models built from records with the same Id are
        /// equal even if other fields differ. GetHashCode also uses only Id, which keeps hash-based
        /// sets and lookups consistent with this.
        /// </summary>
        public bool Equals(CallDetailRecordViewModel other)
        {
            if (other == null)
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
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact-type check stops a derived instance from equaling a base instance, which
            // the typed Equals alone would allow by comparing Ids across types.
            return obj.GetType() == GetType() && Equals((CallDetailRecordViewModel)obj);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
