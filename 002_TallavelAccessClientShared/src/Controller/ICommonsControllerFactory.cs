/*
 * Factory contract for the shared controllers: master page, work page, screen saver and ring tone.
 * MasterPageViewController gets its screen saver controller from it in its constructor.
 */
using Tallavel.Access.ClientShared.Controller.MasterPageViewController;
using Tallavel.Access.ClientShared.Controller.RingToneController;
using Tallavel.Access.ClientShared.Controller.ScreenSaverController;
using Tallavel.Access.ClientShared.Controller.WorkPageViewController;

namespace Tallavel.Access.ClientShared.Controller
{
  public interface ICommonsControllerFactory  
  {
    IMasterPageViewController   CreateMasterPageViewController();
    IWorkPageViewController     CreateWorkPageViewController();
    IScreenSaverController      CreateScreenSaverController();
    IRingToneController         CreateRingToneController();
  }
}
