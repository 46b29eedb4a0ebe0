namespace Tallavel.Access.DomainLogic.Handler.SettingsHandler.LegacySettings
{
    /// <summary>
    /// The old "AudioSettings.json"; its values go to AudioSettings.
    /// </summary>
    public class LegacyAudioSettings
    {
        public LegacyAudioDevice RenderDevice { get; set; }

        public LegacyAudioDevice VoiceBoxRenderDevice { get; set; }

        public bool EnableRingtone { get; set; } = true;

        public bool EnableJingles { get; set; } = true;

        public int RingtoneVolume { get; set; } = 50;

        public int VoiceBoxVolume { get; set; } = 50;

        public int JinglesVolume { get; set; } = 50;
    }

    /// <summary>
    /// A Windows audio endpoint of the old audio file.
    /// </summary>
    public class LegacyAudioDevice
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
