/*
 * Holds one Ninject kernel for the whole process. The static constructor builds it the first time
 * the class is used: it applies the settings, loads the modules in order and binds the logger
 * factory. Get and LogFactory only resolve from that kernel, so no resolution can run before this
 * setup has finished.
 */
namespace Tallavel.Access.Concierge;

using Ninject;
using Ninject.Extensions.Factory;
using Ninject.Modules;
using Ninject.Parameters;
using NLog;
using System;

public static class MasterKernelProvider
{
    static MasterKernelProvider()
    {
        var settings = new NinjectSettings();
        settings.LoadExtensions = true;
        settings.UseReflectionBasedInjection = true;
        settings.ExtensionSearchPatterns = new[] { "Ninject.Extensions.Logging.NLog4.dll", "Tallavel.*.dll" };

        Kernel = new StandardKernel(settings, new INinjectModule[] { });

        Kernel.Load<AutoMapperModule>();
        Kernel.Load<FuncModule>();
        Kernel.Load<ConciergeNinjectModule>();

        Kernel.Bind<Func<ILogger>>().ToConstant<Func<ILogger>>(LogManager.GetCurrentClassLogger);
    }

    public static IKernel Kernel { get; internal set; }

    /// <summary>
    /// Each read resolves the bound delegate again. Invoking it calls NLog's GetCurrentClassLogger.
    /// </summary>
    public static Func<ILogger> LogFactory => Kernel.Get<Func<ILogger>>();

    public static T Get<T>(params IParameter[] parameter)
    {
        return Kernel.Get<T>(parameter);
    }
}
