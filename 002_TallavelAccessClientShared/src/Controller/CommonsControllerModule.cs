using Ninject.Extensions.Factory;
using Ninject.Modules;
using Tallavel.Access.ClientShared.Controller.MasterPageViewController;
using Tallavel.Access.ClientShared.Controller.RingToneController;
using Tallavel.Access.ClientShared.Controller.ScreenSaverController;
using Tallavel.Access.ClientShared.Controller.WorkPageViewController;

namespace Tallavel.Access.ClientShared.Controller;

/// <summary>
/// The controllers of the client pages. Each is one per application: the master page controller
/// drives every main window (its Start works once), and the content page, status bar and shortcut
/// bar must see the same work page controller.
/// </summary>
internal class CommonsControllerModule : NinjectModule
{
    public override void Load()
    {
        Bind<ICommonsControllerFactory>().ToFactory();

        Bind<IMasterPageViewController>().To<MasterPageViewController.MasterPageViewController>().InSingletonScope();
        Bind<IWorkPageViewController>().To<WorkPageViewControllerImplementation>().InSingletonScope();
        Bind<IScreenSaverController>().To<ScreenSaverControllerImplementation>().InSingletonScope();
        Bind<IRingToneController>().To<RingToneControllerImplementation>().InSingletonScope();
    }
}
