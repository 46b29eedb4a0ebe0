/*
 * Suspends and restores the screen saver; the master page controller calls it at log-on and
 * log-off when SuspendScreenSaver is set.
 */
namespace Tallavel.Access.ClientShared.Controller.ScreenSaverController
{
  public interface IScreenSaverController  
  {
    void DisableScreenSaver();
    void EnableScreenSaver();
  }
}
