/*
 * Builds the Ninject kernel that supplies the client's dependencies, with NLog logging, the
 * factory, view model, view and handler modules, the shared modules, and the WPF dispatcher.
 */
using System.Windows;
using Ninject;
using Ninject.Extensions.Factory;
using Ninject.Extensions.Logging.NLog4;
using Ninject.Modules;
using Tallavel.Access.Client.Handler;
using Tallavel.Access.Client.ViewModels;
using Tallavel.Access.Client.Views;
using Tallavel.Access.ClientShared;
using Tallavel.Access.DomainLogic;
using Tallavel.Access.VideoReceiverModule;
using Tallavel.Access.WebSocketModule;
using Tallavel.SIP.Client;

namespace Tallavel.Access.Client.Misc
{
    internal class ClientHelper
    {
        internal static IKernel InitKernel()
        {
            // With LoadExtensions off, extension assemblies are not scanned automatically, so the
            // factory extension's FuncModule is loaded by hand below.
            var kernel = new StandardKernel(new NinjectSettings() {LoadExtensions = false, UseReflectionBasedInjection = true}, new NLogModule());

            kernel.Load<FuncModule>();
            kernel.Load<AshtViewModelNinjectModule>();
            kernel.Load<AshtViewNinjectModule>();
            kernel.Load<ClientHandlerNinjectModule>();

            // Each shared module is checked by name first, so a module already in the kernel is
            // not loaded a second time.
            if (!kernel.HasModule("VideoReceiverNinjectModule"))
            {
                kernel.Load<VideoReceiverNinjectModule>();
            }

            if (!kernel.HasModule("WebSocketNInjectModule"))
            {
                kernel.Load<WebSocketNInjectModule>();
            }

            if (!kernel.HasModule("SipClientNinjectModule"))
            {
                kernel.Load<SipClientNinjectModule>();
            }

            if (!kernel.HasModule("ClientSharedNinjectModule"))
            {
                kernel.Load<ClientSharedNinjectModule>();
            }

            if (!kernel.HasModule("DomainLogicNinjectModule"))
            {
                kernel.Load<DomainLogicNinjectModule>();
            }

            // Application.Current must already exist when this runs, and every request for a
            // Dispatcher receives this same instance.
            kernel.Bind<System.Windows.Threading.Dispatcher>()
                .ToConstant(Application.Current.Dispatcher);

            return kernel;
        }
    }
}
