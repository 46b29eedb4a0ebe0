/*
 * Origin of a camera entry, kept only locally on CameraDto.
 */
namespace Tallavel.Access.DataPlugin.Entities.Video
{
    public enum CameraType
    {
        System = 0,
        PortersDesk = 1,
        Custom = 2,
    }
}
