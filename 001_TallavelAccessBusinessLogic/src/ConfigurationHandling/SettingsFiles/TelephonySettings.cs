/*
 * Holds telephony device choices, audio processing switches and volumes; among the switches only
 * EnableTelephonyDevices and DisplayBalloonTip start true.
 */
namespace Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles
{
    using System.ComponentModel;

    using AudioHandling;

    public class TelephonySettings
    {
        public bool EnableTelephonyDevices { get; set; } = true;

        public bool EnableFenlarioSupport { get; set; }

        public bool EnableEchoCancellation { get; set; }

        public bool EnableVoiceDetection { get; set; }
        
        public bool EnableComfortNoise { get; set; }
        
        public bool EnableAutomaticGain { get; set; }
        
        public bool EnableNoiseSuppression { get; set; }

        /// <summary>
        /// Both devices stay null until assigned.
        /// </summary>
        public TelephonyDevice CaptureDevice { get; set; }

        public TelephonyDevice RenderDevice { get; set; }

        public int CaptureVolume { get; set; } = 50;

        public int RenderVolume { get; set; } = 50;

        /// <summary>
        /// DefaultValue only marks true as the default for tools and serializers that read it; the
        /// initializer is what actually sets it.
        /// </summary>
        [DefaultValue(true)]
        public bool DisplayBalloonTip { get; set; } = true;
    }
}
