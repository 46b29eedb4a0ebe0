namespace Tallavel.SIP.Client.Services.Configuration
{
    /// <summary>
    /// The audio settings of one agent: devices, volumes in percent and audio processing.
    /// </summary>
    public interface IConfigService
    {
        int SelectedRenderDeviceId { get; set; }
        int SelectedCaptureDeviceId { get; set; }
        bool EnableAec { get; set; }
        bool EnableAgc { get; set; }
        bool EnableAns { get; set; }
        bool EnableCng { get; set; }
        bool EnableVad { get; set; }
        int CaptureVolume { get; set; }
        int RenderVolume { get; set; }
    }
}
