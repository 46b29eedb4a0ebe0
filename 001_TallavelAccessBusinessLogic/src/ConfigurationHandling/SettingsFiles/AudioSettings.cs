/*
 * Groups audio device choices and volume levels; ringtone and jingles start enabled and every
 * volume starts at 50.
 */
namespace Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles
{
    public class AudioSettings
    {
        /// <summary>
        /// Device properties stay null until assigned.
        /// </summary>
        public AudioHandling.AudioDevice CaptureDevice { get; set; }

        public AudioHandling.AudioDevice RenderDevice { get; set; }

        public AudioHandling.AudioDevice VoiceBoxRenderDevice { get; set; }

        public bool EnableRingtone { get; set; } = true;

        public bool EnableJingles { get; set; } = true;

        public int RingtoneVolume { get; set; } = 50;

        public int VoiceBoxVolume { get; set; } = 50;

        public int JinglesVolume { get; set; } = 50;

        public int CaptureVolume { get; set; } = 50;
    }
}
