/*
 * Represents an address book contact read from and written to the server, with local flags for
 * user, favorite, redirection and do-not-disturb that never reach the JSON. Its identity has two
 * forms: Key picks the call number for external contacts and the address otherwise, while equality
 * and hashing use SystemId and Uid for every type. Two ShouldSerialize methods, which
 * Newtonsoft.Json calls by naming convention, drop the type for external contacts and an empty
 * comment.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter;
using System;

namespace Tallavel.Access.DataPlugin.Entities.Record
{
    public class ContactDto : IEquatable<ContactDto>
    {
        [JsonIgnore]
        public int SystemId { get; set; }

        [JsonIgnore]
        public string Key
        {
            get
            {
                // External contacts are keyed by number, e.g. system 2 and number 555 give
                // "2_555"; all others by Uid.
                if (this.ContactType == ServerContactType.Extern)
                {
                    return string.Format("{0}_{1}", this.SystemId, this.CallNumber);
                }
                else
                {
                    return string.Format("{0}_{1}", this.SystemId, this.Uid);
                }
            }
        }

        [JsonProperty(PropertyName = "address")]
        public string Uid { get; set; }

        [JsonProperty(PropertyName = "label")]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "callnumber")]
        public string CallNumber { get; set; }

        [JsonProperty(PropertyName = "type", ItemConverterType = typeof(ContactTypeJsonConverter))]
        public ServerContactType ContactType { get; set; }

        /// <summary>
        /// DefaultValueHandling.Ignore leaves "value" out when Status is Idle, the 0 member.
        /// </summary>
        [JsonProperty(PropertyName = "value", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public ServerContactStatus Status { get; set; }

        [JsonIgnore]
        public bool IsUser { get; set; }

        [JsonIgnore]
        public bool IsFavorite { get; set; }

        [JsonIgnore]
        public bool IsRedirected { get; set; }

        [JsonIgnore]
        public bool IsDndActive { get; set; }

        [UsedImplicitly]
        public bool ShouldSerializeContactType()
        {
            // An external contact is written without "type", so the receiver sees no type field
            // for it.
            return this.ContactType != ServerContactType.Extern;
        }

        [JsonProperty(PropertyName = "comment")]
        public string Comment { get; set; } = string.Empty;

        public bool ShouldSerializeComment()
        {
            return !string.IsNullOrEmpty(this.Comment);
        }

        public bool Equals(ContactDto other)
        {
            if (other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            // Only SystemId and Uid count; name, number, type and flags may differ between equal
            // contacts.
            return this.SystemId == other.SystemId && string.Equals(this.Uid, other.Uid);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type check, so an instance of a subclass never equals a plain ContactDto
            // through this overload.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((ContactDto)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
              // unchecked lets SystemId * 397 wrap instead of throwing in a checked build; a null
              // Uid contributes 0, so system 1 with no Uid hashes to 397.
              return (this.SystemId * 397) ^ (this.Uid != null ? this.Uid.GetHashCode() : 0);
            }
        }
    }
}
