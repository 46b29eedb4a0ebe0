/*
 * Registers nine concierge view models with Ninject so that each resolves to its own concrete
 * type, with a new instance on every request. It also binds IAscViewModelFactory to a factory that
 * the Ninject factory extension generates.
 */
namespace Tallavel.Access.Concierge;

using Communication.ViewModels;
using Contacts.ViewModels;
using DirectDial.ViewModels;
using TallavelConnect.ViewModels;
using SystemFunctions.ViewModels;
using Ninject.Extensions.Factory;
using Ninject.Modules;

public class ConciergeNinjectModule : NinjectModule
{
    public override void Load()
    {
        this.Bind<TallavelConciergeViewModel>().ToSelf();
        this.Bind<SystemFunctionsForwardingViewModel>().ToSelf();
        this.Bind<SystemFunctionsPageViewModel>().ToSelf();
        this.Bind<CommunicationPageViewModel>().ToSelf();
        this.Bind<DirectDialViewModel>().ToSelf();
        this.Bind<ContactsOverviewModeViewModel>().ToSelf();
        this.Bind<TallavelConnectContentViewModel>().ToSelf();
        this.Bind<ContactsPageViewModel>().ToSelf();
        this.Bind<ContactsEditModeViewModel>().ToSelf();

        // ToFactory needs FuncModule loaded in the same kernel, and MasterKernelProvider loads it
        // before this module.
        this.Bind<IAscViewModelFactory>().ToFactory();
    }
}
