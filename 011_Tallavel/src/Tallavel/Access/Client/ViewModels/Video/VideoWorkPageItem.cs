/*
 * Items of the video work page. Observation is zero, so it is the default.
 */
namespace Tallavel.Access.Client.ViewModels.Video
{
    public enum VideoWorkPageItem
    {
        Observation = 0,
        ImageMemory,
    }
}
