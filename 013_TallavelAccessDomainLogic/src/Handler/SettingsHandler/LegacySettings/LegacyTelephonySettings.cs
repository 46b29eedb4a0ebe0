namespace Tallavel.Access.DomainLogic.Handler.SettingsHandler.LegacySettings
{
    /// <summary>
    /// The old "TelephonySettings.json"; its values go to TelephonySettings.
    /// </summary>
    public class LegacyTelephonySettings
    {
        public bool EnableTelephonyDevices { get; set; } = true;

        public bool EnableEchoCancellation { get; set; }

        public bool EnableVoiceDetection { get; set; }

        public bool EnableComfortNoise { get; set; }

        public bool EnableAutomaticGain { get; set; }

        public bool EnableNoiseSuppression { get; set; }

        public LegacyTelephonyDevice CaptureDevice { get; set; }

        public LegacyTelephonyDevice RenderDevice { get; set; }

        public int CaptureVolume { get; set; } = 50;

        public int RenderVolume { get; set; } = 50;
    }

    /// <summary>
    /// A SIP stack audio device of the old telephony file.
    /// </summary>
    public class LegacyTelephonyDevice
    {
        /// <summary>
        /// The SIP stack's device id.
        /// </summary>
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
