/*
 * Three camera kinds: system, porter's desk and custom.
 */
namespace Tallavel.Access.BusinessLogic.VideoHandling
{
    public enum CameraType
    {
        System = 0,

        PortersDesk = 1,

        Custom = 2,
    }
}
