using Ninject;
using Ninject.Extensions.Factory;
using Ninject.Extensions.Logging.NLog4;
using Tallavel.Access.ClientShared;
using Tallavel.Access.ClientShared.Miscellaneous;
using Tallavel.Access.Concierge.Handler;
using Tallavel.Access.Concierge.ViewModels;
using Tallavel.Access.Concierge.Views;
using Tallavel.Access.DomainLogic;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.VideoReceiverModule;
using Tallavel.Access.WebSocketModule;
using Tallavel.SIP.Client;
using System.Windows;
using System.Windows.Threading;

namespace Tallavel.Access.Concierge.Miscellaneous
{
    /// <summary>
    /// Builds the Concierge's kernel, as the desk client's ClientHelper does for the client.
    /// </summary>
    internal static class ConciergeHelper
    {
        internal static IKernel InitKernel()
        {
            var kernel = CreateKernel();

            // The views derive from WPF windows and controls, so they are bound with the running
            // application only.
            kernel.Load(new AscViewNinjectModule());

            // Requires a running WPF Application; Application.Current is null before one exists.
            kernel.Bind<Dispatcher>().ToConstant(Application.Current.Dispatcher);

            return kernel;
        }

        /// <summary>
        /// The kernel without the views and the Dispatcher: the Concierge's modules, the shared ones
        /// and the application type.
        /// </summary>
        internal static IKernel CreateKernel()
        {
            // Extensions are not auto-loaded, so every module the Concierge needs is loaded below.
            var kernel = new StandardKernel(new NinjectSettings()
            {
                LoadExtensions = false,
                UseReflectionBasedInjection = false
            },
            new NLogModule());

            // Needed for the ToFactory bindings, such as IAscViewModelFactory.
            kernel.Load(new FuncModule());
            kernel.Load(new AscViewModelNinjectModule());
            kernel.Load(new AscHandlerNinjectModule());

            kernel.Bind<ILogManagerHelper>().To<LogManagerHelperImplementation>();

            // The shared modules: none of the modules above loads them, so each is loaded once here.
            kernel.Load(new VideoReceiverNinjectModule());
            kernel.Load(new WebSocketNInjectModule());
            kernel.Load(new SipClientNinjectModule());
            kernel.Load(new ClientSharedNinjectModule());
            kernel.Load(new DomainLogicNinjectModule());

            // The session container creates the porter's function handler only for this type, and
            // the settings and local data live in the ASC folder.
            kernel.Get<AppCommons>().AppType = AppType.Porter;

            return kernel;
        }
    }
}
