/*
 * Builds the application's dependency injection kernel, and provides a helper that flushes NLog's
 * buffered log output. InitKernel creates the kernel with NLog logging and loads the client's own
 * modules every time. It loads each shared module only when no module of that name is present yet,
 * and binds the WPF dispatcher last.
 */
using Ninject;
using Ninject.Extensions.Factory;
using Ninject.Extensions.Logging.NLog4;
using Tallavel.Access.Client.Handler;
using Tallavel.Access.Client.ViewModels;
using Tallavel.Access.Client.Views;
using Tallavel.Access.ClientShared;
using Tallavel.Access.ClientShared.Miscellaneous;
using Tallavel.Access.DomainLogic;
using Tallavel.Access.VideoReceiverModule;
using Tallavel.Access.WebSocketModule;
using Tallavel.SIP.Client;
using System.Windows;
using System.Windows.Threading;

namespace Tallavel.Access.Client.Miscellaneous
{
    internal sealed class LogManagerHelperImplementation : ILogManagerHelper
    {
        public void FlushLogs()
        {
            NLog.LogManager.Flush();
        }
    }

    internal class ClientHelper
    {
        internal static IKernel InitKernel() {

            // With LoadExtensions off, Ninject does not scan for extension assemblies, so the
            // factory extension's FuncModule has to be loaded by hand below.
            var kernel = new StandardKernel(new NinjectSettings()
            {
                LoadExtensions = false,
                UseReflectionBasedInjection = false
            },
            new NLogModule());

            // The ToFactory binding in ClientHandlerNinjectModule needs this module before it can
            // be resolved.
            kernel.Load(new FuncModule());
            kernel.Load(new AshtViewModelNinjectModule());
            kernel.Load(new AshtViewNinjectModule());
            kernel.Load(new ClientHandlerNinjectModule());

            kernel.Bind<ILogManagerHelper>().To<LogManagerHelperImplementation>();

            // The name check keeps a module that is already in the kernel from being loaded a
            // second time.
            if (!kernel.HasModule("VideoReceiverNinjectModule"))
            {
                kernel.Load(new VideoReceiverNinjectModule()); ;
            }
            if (!kernel.HasModule("WebSocketNInjectModule"))
            {
                kernel.Load(new WebSocketNInjectModule());
            }
            if (!kernel.HasModule("SipClientNinjectModule"))
            {
                kernel.Load(new SipClientNinjectModule());
            }
            if (!kernel.HasModule("ClientSharedNinjectModule"))
            {
                kernel.Load(new ClientSharedNinjectModule());
            }
            if (!kernel.HasModule("DomainLogicNinjectModule"))
            {
                kernel.Load(new DomainLogicNinjectModule());
            }
            // Application.Current must be set, so this has to run after the WPF application object
            // exists. Handlers then receive the UI dispatcher as a constant.
            kernel.Bind<Dispatcher>().ToConstant(Application.Current.Dispatcher);

            return kernel;
        }
    }
}
