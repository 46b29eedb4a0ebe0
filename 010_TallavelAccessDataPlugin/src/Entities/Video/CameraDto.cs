/*
 * Describes a camera: id, label and blocked status come from the server, while type, description,
 * custom credentials, custom URI and the observable and favorite flags stay local.
 */
using Newtonsoft.Json;
using Tallavel.Access.DataPlugin.Services.JsonService.JsonConverter;
using System;
using System.Security;

namespace Tallavel.Access.DataPlugin.Entities.Video
{
    public class CameraDto
    {
        [JsonIgnore]
        public int SystemId { get; set; }

        [JsonProperty(PropertyName = "address")]
        public string Id { get; set; }

        /// <summary>
        /// The "value" field is read and written through CameraStatusJsonConverter.
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        [JsonConverter(typeof(CameraStatusJsonConverter))]
        public ServerCameraStatus Status { get; set; }

        [JsonIgnore]
        public CameraType CameraType { get; set; }

        [JsonProperty(PropertyName = "label")]
        public string Name { get; set; }

        [JsonIgnore]
        public string Descritpion { get; set; }

        [JsonIgnore()]
        public string CustomAuthUser { get; set; } = string.Empty;

        /// <summary>
        /// SecureString holds the password; JsonIgnore keeps it and the user name out of serialized
        /// output.
        /// </summary>
        [JsonIgnore()]
        public SecureString CustomAuthPassword { get; set; }

        [JsonIgnore()]
        public bool IsObservable { get; set; }

        [JsonIgnore]
        public bool IsFavorite { get; set; }

        [JsonIgnore()]
        public Uri CustomUri { get; set; }
    }
}
