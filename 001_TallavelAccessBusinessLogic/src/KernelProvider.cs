using Ninject;
using Ninject.Parameters;
using System;


namespace Tallavel.Access.BusinessLogic
{
    /// <summary>
    /// Singelton KernelProvider class.
    /// </summary>
    sealed internal class KernelProvider
    {
        /// <summary>
        /// Lazy defaults to thread-safe single creation, so concurrent first accesses share one
        /// provider.
        /// </summary>
        private static readonly Lazy<KernelProvider> instance = new Lazy<KernelProvider>(() => new KernelProvider());

        /// <summary>
        /// The active instance. This is not a new instance every time.
        /// This reference is unchangeable.
        /// </summary>
        public static KernelProvider Instance
        {
            get
            {
                return instance.Value;
            }
        }

        /// <summary>
        /// Die Kernel instance.
        /// </summary>
        public IKernel Kernel { get; internal set; }

        /// <summary>
        /// Called from AccessBusinessLogicCoreModule.Load; a later call replaces the kernel for all
        /// subsequent Get calls.
        /// </summary>
        public void Init(IKernel kernel)
        {
            Kernel = kernel;
        }

        /// <summary>
        /// Throws NullReferenceException if Init has not run yet.
        /// </summary>
        public T Get<T>(params IParameter[] parameter)
        {
            return Kernel.Get<T>(parameter);
        }
    }
}
