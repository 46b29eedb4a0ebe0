/*
 * Holds the client information for a user agent: identities, SIP credentials, call number, the
 * addresses used for redirection, do-not-disturb, presence and door function, and camera settings.
 * Several properties have initializers, and the deserializer only overwrites properties present in
 * the JSON, so a reply that omits them still yields these values.
 */
namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    using System;
    using System.Text.Json.Serialization;

    using Services;

    internal class GetInfoPayload
    {
        public string ServerId
        {
            get;
            set;
        }

        public string EntityId
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// SipAccount starts empty rather than null, so it needs no null check unless a reply sends
        /// null explicitly.
        /// </summary>
        [JsonPropertyName("sipaccount")]
        public string SipAccount
        {
            get;
            set;
        } = string.Empty;

        [JsonPropertyName("sippassword")]
        public string SipPassword
        {
            get;
            set;
        } = "sss_test_sss_{696174AD-3A34-4E1A-9C00-32266F9BB1BA}_sss_test_sss";

        public string Class
        {
            get;
            set;
        }

        public string AddressBook
        {
            get;
            set;
        }

        public string CtiPhone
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

        /// <summary>
        /// Original Json property name: redirAddress
        /// </summary>
        [JsonPropertyName("redirAddress")]
        public string CallReroutingAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Original Json property name: dndAddress
        /// </summary>
        [JsonPropertyName("dndAddress")]
        public string AwayAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Original Json property name: presenceAddress
        /// </summary>
        [JsonPropertyName("presenceAddress")]
        public string PresenceAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Original Json property name: doormaticAddress
        /// </summary>
        [JsonPropertyName("doormaticAddress")]
        public string DoorFunctionAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Original Json property name: grabpic
        /// </summary>
        [JsonPropertyName("grabpic")]
        public bool ManualPictureGrab
        {
            get;
            set;
        }

        /// <summary>
        /// LateVideoTimeout defaults to 5 and keeps that value when the JSON omits it.
        /// </summary>
        public int LateVideoTimeout { get; set; } = 5;

        /// <summary>
        /// HasCamera likewise stays true unless the reply sets it.
        /// </summary>
        public bool HasCamera { get; set; } = true;

        /// <summary>
        /// cameras has no initializer, so it stays null when absent, unlike camerasExt, which falls
        /// back to an empty array.
        /// </summary>
        [JsonPropertyName("cameras")]
        public string[] PortersCameras { get; set; }

        [JsonPropertyName("camerasExt")]
        public VideoCameraBase[] PortersCameraInfo { get; set; } = Array.Empty<VideoCameraBase>();
    }
}
