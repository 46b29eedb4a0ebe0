namespace Tallavel.SIP.Client.PortSip
{
    /// <summary>
    /// The audio settings of one agent. The agent applies them to its SDK instance at registration,
    /// the devices again before each placed or accepted call; the config service changes them.
    /// </summary>
    public class PortSipAudioConfig
    {
        /// <summary>
        /// The SDK's index of the playout device.
        /// </summary>
        public int SelectedRenderDeviceId { get; set; }

        /// <summary>
        /// The SDK's index of the recording device.
        /// </summary>
        public int SelectedCaptureDeviceId { get; set; }

        /// <summary>
        /// With simulated devices the SDK uses its virtual devices and the selected ids are not
        /// applied.
        /// </summary>
        public bool UseSimulatedDevices { get; set; }

        /// <summary>
        /// Volume of the playout device, 0 to 255.
        /// </summary>
        public byte RenderVolume { get; set; } = 128;

        /// <summary>
        /// Volume of the recording device, 0 to 255.
        /// </summary>
        public byte CaptureVolume { get; set; } = 128;

        public bool UseAec { get; set; }
        public bool UseAgc { get; set; }
        public bool UseAns { get; set; }
        public bool UseCng { get; set; }
        public bool UseVad { get; set; }
    }
}
