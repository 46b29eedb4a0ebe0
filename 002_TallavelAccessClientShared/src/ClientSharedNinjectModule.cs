/*
 * Registers the shared client bindings by loading four sub-modules into the Ninject kernel, each
 * one only when HasModule reports no module under the name given here.
 */
using System.Diagnostics.CodeAnalysis;
using Ninject.Modules;
using Tallavel.Access.ClientShared.Controller;
using Tallavel.Access.ClientShared.Miscellaneous;
using Tallavel.Access.ClientShared.Services;
using Tallavel.Access.ClientShared.ViewModels;

namespace Tallavel.Access.ClientShared;

[SuppressMessage("StyleCop.Analyzers", "SA1649:File name should match first type name", Justification = "Ninject")]
public class ClientSharedNinjectModule : NinjectModule
{
    #region Overrides of NinjectModule

    public override void Load()
    {
        // A module that is not attached to a kernel has nothing to load into, so it returns
        // without doing anything.
        if (Kernel is null)
            return;

        if (!Kernel.HasModule(nameof(CommonsControllerModule)))
            Kernel.Load<CommonsControllerModule>();
        if (!Kernel.HasModule(nameof(ClientSharedMiscellaneousModule)))
            Kernel.Load<ClientSharedMiscellaneousModule>();
        if (!Kernel.HasModule(nameof(CommonServicesModule)))
            Kernel.Load<CommonServicesModule>();
        if (!Kernel.HasModule(nameof(ClientSharedViewModelsModule)))
            Kernel.Load<ClientSharedViewModelsModule>();
    }
    #endregion
}
