/*
 * Contract for the audio settings shared by all SIP accounts: the devices to pick from, the chosen
 * ones, processing switches and volumes.
 */
using Tallavel.Access.SipPlugin.Entities;

namespace Tallavel.Access.SipPlugin.Services.ConfigService
{
    /// <summary>
    /// Audio settings of all SIP accounts.
    /// </summary>
    public interface IConfigService
    {
        AudioDevice[] AvailableCaptureDevices { get; }

        AudioDevice[] AvailableRenderDevices { get; }

        AudioDevice SelectedRenderDevice { get; set; }

        AudioDevice SelectedCaptureDevice { get; set; }

        bool EnableAec { get; set; }

        bool EnableAgc { get; set; }

        bool EnableAns { get; set; }

        bool EnableCng { get; set; }

        bool EnableVad { get; set; }

        /// <summary>
        /// Volumes are bytes, so each lies in 0 to 255.
        /// </summary>
        byte CaptureVolume { get; set; }

        byte RenderVolume { get; set; }
    }
}
