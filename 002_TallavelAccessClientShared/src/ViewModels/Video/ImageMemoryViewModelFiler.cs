/*
 * Three image memory filter values; All is zero and the default.
 */
namespace Tallavel.Access.ClientShared.ViewModels.Video
{
  public enum ImageMemoryViewModelFiler
  {
    All,
    DateTime,
    DisplayName,
  }
}
