namespace Tallavel.SIP.Client.Services.Configuration
{
    /// <summary>
    /// Whether a <see cref="SipAudioDevice"/> plays sound (render) or records it (capture).
    /// </summary>
    public enum DirectionType
    {
        Render,
        Capture
    }
}
