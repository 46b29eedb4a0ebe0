namespace Tallavel.Access.BusinessLogic.SessionHandling
{
    /// <summary>
    /// Enum containing the different configuration options for telephony
    /// </summary>
    public enum TelephonyConfig
    {
        /// <summary>
        /// Option to filter echo sounds in a voip telephone call
        /// </summary>
        EchoCancellation,

        /// <summary>
        /// Voice detection solution in order to save traffic by applying silence suppression.
        /// </summary>
        VoiceDetection,

        /// <summary>
        /// Option to generate any other sounds except a voice.
        /// </summary>
        ComfortNoise,

        /// <summary>
        /// Signal amplification of Input and Output device.
        /// </summary>
        AutomaticGain,

        /// <summary>
        /// Cancellation of any noices captured by the input device.
        /// </summary>
        NoiseSuppression,

        /// <summary>
        /// Allow to use udp port ranges
        /// </summary>
        PortRange,

        // Names the telephony settings page uses.
        EnableEchoCancellation = EchoCancellation,
        EnableVoiceDetection = VoiceDetection,
        EnableComfortNoise = ComfortNoise,
        EnableAutomaticGain = AutomaticGain,
        EnableNoiseSupression = NoiseSuppression,
    }
}
