/*
 * Registers the phone view models and helper objects with the Ninject kernel when the module is
 * loaded. Each view model binding is transient, so every request builds a new instance. The widget
 * view handler, client mode handler and active call area provider are singletons shared by every
 * consumer.
 */
using Ninject.Modules;
using ValteTo.Other;
using ValteTo.Root;
using ValteTo.Root.ViewModels;
using ValteTo.Widget.ViewModels;
using ValteTo.ActiveCallArea.ViewModels;
using ValteTo.Communication.ViewModels;
using ValteTo.SystemFunctions.ViewModels;
using Ninject.Extensions.Factory;

namespace ValteTo
{
    public class AshtCoreModule : NinjectModule
    {        
        public override void Load()
        {
            Bind<ValteToRootViewModel>().ToSelf();
            Bind<ValteToContentViewModel>().ToSelf();
            Bind<ValteToWidgetViewModel>().ToSelf();
            Bind<ValteToCallListViewModel>().ToSelf();
            Bind<InternalPhoneActiveCallAreaViewModel>().ToSelf();
            Bind<ValteToStatusBarViewModel>().ToSelf();
            Bind<AshtAlarmViewModel>().ToSelf();
            Bind<CommunicationPageViewModel>().ToSelf();
            Bind<SystemFunctionsPageViewModel>().ToSelf();
            Bind<SystemFunctionsForwardingViewModel>().ToSelf();

            Bind<WidgetViewHandler>().ToSelf().InSingletonScope();
            Bind<IClientModeHandler>().To<ClientModeHandler>().InSingletonScope();

            Bind<InternalPhoneActiveCallAreaProvider>().ToSelf().InSingletonScope();

            // The factory extension generates the implementation of this interface at runtime, and
            // it resolves view models through this same kernel.
            Bind<IAshtViewModelFactory>().ToFactory();
        }
    }
}
