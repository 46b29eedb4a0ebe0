namespace Tallavel.Access.SipPlugin.Entities
{
    /// <summary>
    /// Direction of an <see cref="AudioDevice"/>: the SDK lists render (playout) and capture
    /// (recording) devices; the settings name the same directions output and input.
    /// </summary>
    public enum DirectionType
    {
        Render,
        Capture,
        Input,
        Output
    }
}
