/*
 * Holds the single process-wide Ninject kernel, which is built once in the static constructor. The
 * kernel loads the AutoMapper, Func and core modules and binds a logger factory. LogFactory and
 * Get only forward to the kernel, so touching any member first runs the whole setup.
 */
using Ninject;
using Ninject.Modules;
using Ninject.Parameters;
using System;
using ValteTo.Other;
using Ninject.Extensions.Factory;

namespace ValteTo
{
    /// <summary>
    /// This object manages the lifetime of all central services and kernel.
    /// </summary>
    public static class MasterKernelProvider
    {
        #region Public Ctor

        static MasterKernelProvider()
        {
            NinjectSettings settings = new NinjectSettings();
            settings.LoadExtensions = true;
            settings.UseReflectionBasedInjection = true;
            // With extension loading on, Ninject also loads modules from assemblies in the
            // application folder whose file names match these patterns.
            settings.ExtensionSearchPatterns = new[] { "Ninject.Extensions.Logging.NLog4.dll", "Tallavel.*.dll" };

            Kernel = new StandardKernel(settings);

            Kernel.Load<AutoMapperModule>();
            Kernel.Load<FuncModule>();
            Kernel.Load<AshtCoreModule>();

            Kernel.Bind<Func<NLog.ILogger>>().ToConstant<Func<NLog.ILogger>>(NLog.LogManager.GetCurrentClassLogger);
        }

        #endregion Public Ctor

        #region Public Properties

        /// <summary>
        /// Because of the internal setter, code in this assembly can replace the kernel, and
        /// LogFactory and Get then use the new one.
        /// </summary>
        public static IKernel Kernel { get; internal set; }
        
        public static Func<NLog.ILogger> LogFactory { get { return Kernel.Get<Func<NLog.ILogger>>(); } }

        #endregion Public Properties

        #region Public Methods

        public static T Get<T>(params IParameter[] parameter)
        {
            return Kernel.Get<T>(parameter);
        }

        #endregion Public Methods
    }
}
