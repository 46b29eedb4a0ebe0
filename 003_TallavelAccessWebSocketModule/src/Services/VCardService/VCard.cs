namespace Tallavel.Access.WebSocketModule.Services.VCardService
{
    using System;
    using System.Text.Json.Serialization;

    /// <summary>
    /// One contact of the contact list. Address is the contact's key on the server; a new contact
    /// starts with a fresh GUID there, which is the form the contact record commands send.
    /// </summary>
    public class VCard
    {
        public VCard()
        {
        }

        /// <summary>
        /// Copies all values, the capabilities into a new instance.
        /// </summary>
        public VCard(VCard vCard)
        {
            Address = vCard.Address;
            DisplayName = vCard.DisplayName;
            CallNumber = vCard.CallNumber;
            Comment = vCard.Comment;
            Type = vCard.Type;
            Status = vCard.Status;
            Capabilities = new VCardCapabilities(vCard.Capabilities ?? new VCardCapabilities());
        }

        public string Address { get; set; } = Guid.NewGuid().ToString("D");

        [JsonPropertyName("label")]
        public string DisplayName { get; set; } = string.Empty;

        [JsonPropertyName("callnumber")]
        public string CallNumber { get; set; } = string.Empty;

        public string Comment { get; set; } = string.Empty;

        public VCardType Type { get; set; }

        /// <summary>
        /// The presence status, sent as "value".
        /// </summary>
        [JsonPropertyName("value")]
        public VCardStatus Status { get; set; }

        public VCardCapabilities Capabilities { get; set; } = new VCardCapabilities();

        public override string ToString()
            => $"VCard [Address: '{Address}', Name: '{DisplayName}', Number: '{CallNumber}', Type: '{Type}', Status: '{Status}']";
    }

    /// <summary>
    /// The state point addresses and video abilities of a contact: its call rerouting point, door
    /// light, door openers, whether it supports porter's desk video and its camera.
    /// </summary>
    public class VCardCapabilities
    {
        public VCardCapabilities()
        {
        }

        public VCardCapabilities(VCardCapabilities capabilities)
        {
            RedirectionAddress = capabilities.RedirectionAddress;
            LightAddress = capabilities.LightAddress;
            OpenerAddress = capabilities.OpenerAddress;
            Opener2Address = capabilities.Opener2Address;
            IsPortersDeskVideoSupported = capabilities.IsPortersDeskVideoSupported;
            CameraId = capabilities.CameraId;
        }

        public string RedirectionAddress { get; set; } = string.Empty;

        public string LightAddress { get; set; } = string.Empty;

        public string OpenerAddress { get; set; } = string.Empty;

        public string Opener2Address { get; set; } = string.Empty;

        public bool IsPortersDeskVideoSupported { get; set; }

        public string CameraId { get; set; } = string.Empty;
    }
}
