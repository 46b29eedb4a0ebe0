namespace Tallavel.Access.DomainLogic.Services.PlaybackService;

/// <summary>
/// Kind of audio device.
/// </summary>
public enum AudioDeviceType {

    /// <summary>
    /// Playback device(s)
    /// </summary>
    Playback,

    /// <summary>
    /// Recording device(s)
    /// </summary>
    Recording
}

/// <summary>
/// Member order fixes the numeric values; NAudio is zero and therefore the default.
/// </summary>
public enum DeviceSource {
    NAudio,
    SipStack,
    Wasapi
}
