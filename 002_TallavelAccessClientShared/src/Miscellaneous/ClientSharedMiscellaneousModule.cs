using Ninject.Modules;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;

namespace Tallavel.Access.ClientShared.Miscellaneous;

/// <summary>
/// The context menu factory the work item pages build their menus with.
/// </summary>
internal class ClientSharedMiscellaneousModule : NinjectModule
{
    public override void Load()
    {
        Bind<IContextMenuFactory>().To<ContextMenuFactoryImplementation>().InSingletonScope();
    }
}
