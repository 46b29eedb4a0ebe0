/*
 * Carries a contact add, update or delete request: the inquiring entity plus one contact record
 * with its Guid address, display label, comment and call number.
 */
namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    using System;
    using System.Text.Json.Serialization;

    internal class ContactAddUpdateDeleteRecordPayload
    {
        public string InquirerEntityId
        {
            get;
            set;
        }

        /// <summary>
        /// Record starts as an empty ContactDto, so callers can set its fields directly.
        /// </summary>
        public ContactDto Record
        {
            get;
            set;
        } = new ContactDto();
    }

    internal class ContactDto
    {
        public Guid Address
        {
            get;
            set;
        }

        /// <summary>
        /// Original Json property name: label
        /// </summary>
        [JsonPropertyName("label")]
        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// Address and Comment have no attribute, so their JSON names come from the serializer
        /// options in use.
        /// </summary>
        public string Comment
        {
            get;
            set;
        }

        /// <summary>
        /// Original Json property name: callnumber
        /// </summary>
        [JsonPropertyName("callnumber")]
        public string CallNumber
        {
            get;
            set;
        }
    }
}
