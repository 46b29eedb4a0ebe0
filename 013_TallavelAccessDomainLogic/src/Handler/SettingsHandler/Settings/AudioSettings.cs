using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Tallavel.Access.DomainLogic.Services.PlaybackService;

namespace Tallavel.Access.DomainLogic.Handler.SettingsHandler.Settings
{
    /// <summary>
    ///     Ring tone, jingle and voice mail playback settings.
    /// </summary>
    public class AudioSettings
    {
        /// <summary>
        /// Device of the ring tones and jingles; null until one is chosen.
        /// </summary>
        public AudioDevice RenderDevice { get; set; }

        public AudioDevice VoiceMailRenderDevice { get; set; }

        public bool EnableRingTone { get; set; } = true;

        public int RingToneVolume { get; set; } = 50;

        public bool EnableJingles { get; set; } = true;

        public int JinglesVolume { get; set; } = 50;

        public int VoiceMailVolume { get; set; } = 50;

        /// <summary>
        /// Set when loading found no playback device at all; not stored.
        /// </summary>
        [JsonIgnore]
        public bool NoDevicesAvailable { get; set; }

        /// <summary>
        /// Takes the old audio file over. Its devices name Windows endpoints, so they are found
        /// again among the current playback devices by name; a device no longer present stays
        /// unset.
        /// </summary>
        internal void Update(LegacySettings.LegacyAudioSettings value, IReadOnlyCollection<AudioDevice> devices)
        {
            EnableRingTone = value.EnableRingtone;
            RingToneVolume = value.RingtoneVolume;
            EnableJingles = value.EnableJingles;
            JinglesVolume = value.JinglesVolume;
            VoiceMailVolume = value.VoiceBoxVolume;

            RenderDevice = devices?.FirstOrDefault(x => x.DisplayName == value.RenderDevice?.Name);
            VoiceMailRenderDevice = devices?.FirstOrDefault(x => x.DisplayName == value.VoiceBoxRenderDevice?.Name);
        }
    }
}
