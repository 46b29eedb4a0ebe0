/*
 * Lists the selectable items of the camera settings page and of the ring tone settings page.
 */
namespace Tallavel.Access.Client.ViewModels.Settings
{
    public enum CameraSettingsWorkPageItem
    {
        ClientCameraSettings,
        CustomObservationList,
    }

    public enum ClientRingToneSettingsWorkPageItem
    {
        RingToneSettings,
        RingToneAssignment,
    }

}
