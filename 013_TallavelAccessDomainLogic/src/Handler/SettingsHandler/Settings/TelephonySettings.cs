using System;
using Tallavel.Access.DomainLogic.Services.PlaybackService;

namespace Tallavel.Access.DomainLogic.Handler.SettingsHandler.Settings
{
    /// <summary>
    ///     Telephony (SIP stack) devices, volumes and voice processing.
    /// </summary>
    public class TelephonySettings
    {
        /// <summary>
        /// Off: the SIP stack runs with simulated devices.
        /// </summary>
        public bool EnableTelephonyDevices { get; set; } = true;

        public bool EnableEchoCancellation { get; set; }

        public bool EnableVoiceDetection { get; set; }

        public bool EnableComfortNoise { get; set; }

        public bool EnableAutomaticGain { get; set; }

        public bool EnableNoiseSuppression { get; set; }

        /// <summary>
        /// SIP stack devices (Index is the stack's device id); null until one is chosen.
        /// </summary>
        public AudioDevice CaptureDevice { get; set; }

        public AudioDevice RenderDevice { get; set; }

        public int CaptureVolume { get; set; } = 50;

        public int RenderVolume { get; set; } = 50;

        /// <summary>
        /// Takes the old telephony file over; its devices are SIP stack devices with their id.
        /// </summary>
        internal void Update(LegacySettings.LegacyTelephonySettings value)
        {
            EnableTelephonyDevices = value.EnableTelephonyDevices;
            EnableEchoCancellation = value.EnableEchoCancellation;
            EnableVoiceDetection = value.EnableVoiceDetection;
            EnableComfortNoise = value.EnableComfortNoise;
            EnableAutomaticGain = value.EnableAutomaticGain;
            EnableNoiseSuppression = value.EnableNoiseSuppression;
            CaptureVolume = value.CaptureVolume;
            RenderVolume = value.RenderVolume;

            CaptureDevice = ToSipDevice(value.CaptureDevice, AudioDeviceType.Recording);
            RenderDevice = ToSipDevice(value.RenderDevice, AudioDeviceType.Playback);
        }

        private static AudioDevice ToSipDevice(LegacySettings.LegacyTelephonyDevice device, AudioDeviceType deviceType)
        {
            if (device == null)
            {
                return null;
            }

            return new AudioDevice(Guid.NewGuid(), device.Name, deviceType)
            {
                Index = device.Id,
                DeviceSource = DeviceSource.SipStack
            };
        }
    }
}
