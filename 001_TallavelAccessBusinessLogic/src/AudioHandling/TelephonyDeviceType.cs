/*
 * Tells an audio device's role: Render for output, Capture for input.
 */
namespace Tallavel.Access.BusinessLogic.AudioHandling
{
    public enum TelephonyDeviceType
    {
        Render,

        Capture,
    }
}
